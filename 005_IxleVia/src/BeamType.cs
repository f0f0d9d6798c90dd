namespace IxleVia {
    /// <summary>Profile family of a beam, from its PROFILE_TYPE report property (Export.GetBeamType).</summary>
    public enum BeamType {
        /// <summary>
        /// Implicit values run 0 (I) to 7 (Unknown). Reordering changes any cast value.
        /// </summary>
        I,
        C,
        T,
        L,
        HSS,
        Round,
        Plate,
        Unknown
    }
}
