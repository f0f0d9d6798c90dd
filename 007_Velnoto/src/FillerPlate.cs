/*
 * Reads one filler plate's size, name and contour from JSON and later inserts it into the model as
 * a contour plate. Contour points are kept sorted by their index within their group, and that
 * order is used for the plate outline. Insert maps each point into the frame it is given, then
 * sets profile, material, name, numbering from the filler beam's phase, and a label.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
    public class FillerPlate
    {
        public int iId;                                                 // Unique Plate Id
        public double dLength;                                          // Length of Plate
        public double dWidth;                                           // Width of Plate
        public double dThickness;                                       // Thickness of Plate
        /// <summary>
        /// Keyed by the point id minus its group id. A point with id 12 in group 10 gets key 2. Two
        /// points with the same key make SortedList.Add throw.
        /// </summary>
        public SortedList<int, JsonContourPoint> lContourPoints;            // Contour Points
        public ContourPlate cPlate;                                   // Tekla ContourPlate Object
        /// <summary>
        /// Starts at 0 for each instance and goes up by one after each Insert, so the first insert
        /// labels the plate "SidePlate0".
        /// </summary>
        private int SideNumber;
        public string sPlateName;
        public FillerPlate(json.JsonNamedValue jFillerPlateObj)
        {
            this.iId = jFillerPlateObj.GetInt("id", 0, 1);
            this.dLength = jFillerPlateObj.GetDouble("length", 0d, 1);
            this.dWidth = jFillerPlateObj.GetDouble("width", 0d, 1);
            this.dThickness = jFillerPlateObj.GetDouble("thickness", 0d, 1);
            this.sPlateName = jFillerPlateObj.GetString("plate_name", sPlateName, 1);

            this.lContourPoints = new SortedList<int, JsonContourPoint>();
            List<json.JsonNamedValue> jCpList = jFillerPlateObj.GetList("contour", -1);

            if (jCpList != null && jCpList.Count > 0)
            {
                foreach (json.JsonNamedValue jContourPointObj in jCpList)
                {
                    JsonContourPoint cp = new JsonContourPoint(jContourPointObj);
                    this.lContourPoints.Add(cp.iId - cp.iGroupId, cp);
                }
            }
        }

        /// <summary>
        /// Creates a new ContourPlate on every call and replaces cPlate, so bolting code sees only
        /// the latest inserted plate.
        /// </summary>
        public void Insert(Connection conn, string material, Point cRefPoint, Vector cRefVectorX, Vector cRefVectorY, Vector cRefVectorZ)
        {
            this.cPlate = new ContourPlate();

            for (int i = 0; i < this.lContourPoints.Count; i++)
            {
                Tekla.Structures.Model.ContourPoint cp = lContourPoints.Values[i].GetTeklaContourPoint(cRefPoint, cRefVectorX, cRefVectorY, cRefVectorZ, lContourPoints.Values[i].oChamfer);
                this.cPlate.AddContourPoint(cp);
            }
            // Rounded to three decimals and formatted with the invariant culture, so a 6.35
            // thickness gives "PL6.35" with a dot on any locale, and 12 gives "PL12".
            this.cPlate.Profile.ProfileString = "PL" + Math.Round(this.dThickness, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.cPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
            this.cPlate.Position.Rotation = Position.RotationEnum.FRONT;
            this.cPlate.Position.Depth = Position.DepthEnum.MIDDLE;
            this.cPlate.Material.MaterialString = material;
            if(!string.IsNullOrEmpty(sPlateName)) 
            {
                cPlate.Name = sPlateName;
            }
            Phase phase = new Phase();
            // The filler beam's phase number selects the part prefix and start number used for
            // numbering.
            conn.fillerBeam.Part.GetPhase(out phase);
            int PhaseNumber = phase.PhaseNumber;
            cPlate.PartNumber.Prefix = conn.cInputVars.GetPartPrefix(PhaseNumber);
            cPlate.PartNumber.StartNumber = conn.cInputVars.GetPartStartNumber(PhaseNumber);
            cPlate.SetLabel("SidePlate" + this.SideNumber);
            this.SideNumber++;
            this.cPlate.Insert();
        }
    }
}
