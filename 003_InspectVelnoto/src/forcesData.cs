/*
 * Base class for connection records. It stores whether the record is for the member's start end,
 * and eight load components kept twice: as nullable doubles initialised to 0 and as plain doubles
 * defaulting to 0.
 */
using System;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Drawing;
using Tekla.Structures.Datatype;
using Tekla.Structures.Solid;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Catalogs;

namespace InspectVelnoto
{
    public class forcesData
    {
        public bool bConnStart;
        /// <summary>
        /// The nullable copies begin at 0, not null, so reading them needs no null check until
        /// something assigns null.
        /// </summary>
        public Nullable<double> sVerticalShear = 0;
        public Nullable<double> sHorizontalShear = 0;
        public Nullable<double> sAxialCompression = 0;
        public Nullable<double> sAxialTension = 0;
        public Nullable<double> sMomentxx = 0;
        public Nullable<double> sMomentyy = 0;
        public Nullable<double> sTorsion = 0;
        public Nullable<double> sFatigueLoad = 0;
        public double dVerticalShear;
        public double dHorizontalShear;
        public double dAxialCompression;
        public double dAxialTension;
        public double dMomentxx;
        public double dMomentyy;
        public double dTorsion;
        public double dFatigueLoad;

        public forcesData()
        {
        }
    }
}
