namespace Velnoto
{
    // Bolt hole types of the JSON (QBolts.ParseHoleType); UNKNOWN, the default, is treated as a standard hole.
    public enum HoleType { UNKNOWN, STD, OVS, SSL, LSL }

    /// <summary>
    /// Clip shapes; None is the default value.
    /// </summary>
    public enum ClipType { None, Square, Angled, Arc, Round }
}
