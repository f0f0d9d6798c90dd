using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace Velnoto
{
    // What the main member is and which face the secondary member meets (Connection.StringToConnType).
    public enum ConnType
    {
        Unknown,
        ColumnWeb,
        ColumnFlange,
        Beam,
        Embed,
        BeamToBuiltUpColumnPlate,
        BeamToHSSColumn,
        BeamToHSSBeam,
        VBDiagonalBracingToGussetPlate,
        ColumnSplice,
        // Not produced by StringToConnType; kept apart, as their branches are not clearly the same as a produced type.
        Column,
        Undefined,
        BeamFlange,
        BeamSplice,
        Simple
    }

    // Which end of the secondary member meets the main member (VelnotoConnUtils.BeamsIntersect).
    public enum eIntersect { None, BeamStart, BeamEnd }

    /// <summary>
    /// Connection binds this to GetOuterSecondaryPlaneOrig or GetOuterMainPlaneOrig. The side text
    /// is matched exactly.
    /// </summary>
    public delegate GeometricPlane GetOuterPlaneDelegate(string side);

    public delegate GeometricPlane GetOuterAnyPlaneDelegate(bool bSecondary, string side);

    /// <summary>
    /// Each entry in Connection.lGetBoltedParts has this signature. All entries receive the same
    /// ref list.
    /// </summary>
    public delegate void GetBoltedPartsDelegate(ref List<BoltedPart> partsList, BeamBolts beambolts, QBolts qBolts, string partType, string beamType, bool isMainPart);
}
