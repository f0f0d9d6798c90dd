/*
 * Holds the connection data for one member end and writes it as one named JSON object through
 * JsonFile. WriteJson writes the end point, offsets, loads and connection settings. For three
 * connection type names it then calls checkRevision. checkRevision looks up a connection component
 * in the open Tekla model and compares its plates, L-profile angles, bolt arrays and welds with
 * values stored on them as Velnoto user properties. AnalyzeBoltArray and AnalyzeWeld do the
 * per-object comparisons and report only what changed. When anything changed, checkRevision writes
 * a revision object between the end's StartObject and EndObject calls, and the ConnectionTypeprov
 * field set by WriteJson chooses its name and keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using IxleVia;
using Tekla.Structures;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;

namespace IxleVia
{
    /// <summary>
    /// The state lives in public fields. The constructor sets each load to -1, each string to empty
    /// and each offset to 0, which are the same values WriteJson pairs with them as defaults.
    /// </summary>
    public class TEnd
    {
        /// <summary>
        /// End point of the member, written as the nested "EndPoint" object through its own
        /// WriteJson.
        /// </summary>
        public TPoint cPoint;
        /// <summary>
        /// Written as "Connected". checkRevision returns without writing anything unless this
        /// equals -2.
        /// </summary>
        public int iConnected;
        /// <summary>
        /// Written under "MomentConnected" on every call and starts as "No".
        /// </summary>
        public string sMomentConnected;
        public bool bConnectEnd = true;
        /// <summary>
        /// Load values from here through dTorsionLoad use -1 as the unset sentinel, both in the
        /// constructor and in WriteJson.
        /// </summary>
        public double dVShearLoad;
        public double dHShearLoad;
        public double dAxialTLoad;
        public double dAxialCLoad;
        public double dMomentXXLoad;
        public double dMomentYYLoad;
        public double dMomentLiveLoad;
        public double dMomentDeadLoad;
        public double dColumnPrLoad;
        public double dFatigueLoad;
        public double dTorsionLoad;
        /// <summary>
        /// Shares the -1 sentinel of the load fields and is written under the key "udlcode".
        /// </summary>
        public double udlcode;
        public string sShearPlatePosition;
        public bool bTopOfColumn;
        public string sDeckSupport = String.Empty;
        public string sEndSkewCut = String.Empty;
        public string sCopeSkewCut = String.Empty;
        /// <summary>
        /// Preferred connection type. When it is empty, sCurrentConnectionType decides whether
        /// checkRevision runs.
        /// </summary>
        public string sConnectionType = String.Empty;
        public string sCurrentConnectionType = String.Empty;
        /// <summary>
        /// An int despite its prefix, cast to double and written under "VelnotoJobHistoryId" with 0
        /// as its default.
        /// </summary>
        public int bUsePreviousPref;
        /// <summary>
        /// Scratch value that WriteJson clears and then fills from sConnectionType or
        /// sCurrentConnectionType. checkRevision reads it to choose which revision object to write.
        /// </summary>
        public string ConnectionTypeprov = String.Empty;
        public string sjobId = String.Empty;
        /// <summary>
        /// Written under "velnoto_end_component_guid" on every call, even when it is empty.
        /// </summary>
        public string sConnetionGuide = String.Empty;
        /// <summary>
        /// checkRevision looks up this GUID in the model, not sConnetionGuide.
        /// </summary>
        public string sConnetionGuidetoCheck = String.Empty;
        /// <summary>
        /// The three offsets default to 0 and are written with 0 as their default.
        /// </summary>
        public double dend_offset_dx;
        public double dend_offset_dy;
        public double dend_offset_dz;
        /// <summary>
        /// Each TEnd creates its own Model handle. AnalyzeBoltArray and checkRevision use it to
        /// resolve GUIDs against the model that is open.
        /// </summary>
        public Model model = new Model();

        /// <summary>
        /// Repeats the field initializers so every sentinel is set in one place: -1 for loads,
        /// empty for strings, 0 for offsets and counters, "No" for the moment flag and true for
        /// bConnectEnd.
        /// </summary>
        public TEnd()
        {
            cPoint = new TPoint();
            iConnected = 0;
            sMomentConnected = "No";

            dVShearLoad = -1;
            dHShearLoad = -1;
            dAxialTLoad = -1;
            dAxialCLoad = -1;
            dMomentXXLoad = -1;
            dMomentYYLoad = -1;
            dMomentLiveLoad = -1;
            dMomentDeadLoad = -1;
            dColumnPrLoad = -1;
            dFatigueLoad = -1;
            dTorsionLoad = -1;
            udlcode = -1;
            sShearPlatePosition = String.Empty;

            bConnectEnd = true;

            bUsePreviousPref = 0;

            bTopOfColumn = false;

            sDeckSupport = String.Empty;
            sEndSkewCut = String.Empty;
            sCopeSkewCut = String.Empty;
            sConnectionType = String.Empty;
            sCurrentConnectionType = String.Empty;
            ConnectionTypeprov = String.Empty;
            sjobId = String.Empty;
            sConnetionGuide = String.Empty;
            sConnetionGuidetoCheck = String.Empty;
            dend_offset_dx = 0;
            dend_offset_dy = 0;
            dend_offset_dz = 0;

        }

        /// <summary>
        /// Writes this end as the JSON object called name. GUID is compared with the GUIDs of the
        /// parts that each bolt array joins, to decide which bolts in the connection belong to this
        /// end.
        /// </summary>
        public void WriteJson(JsonFile file, string name, string GUID)
        {

            // Cleared first, so a type left over from an earlier call cannot choose the revision
            // branch.
            ConnectionTypeprov = String.Empty;
            file.StartObject(name);
            // The end point is written first, as an object nested inside this end's object.
            cPoint.WriteJson(file, "EndPoint");
            file.WriteIfNotDefault("end_offset_dx", dend_offset_dx, 0.0);
            file.WriteIfNotDefault("end_offset_dy", dend_offset_dy, 0.0);
            file.WriteIfNotDefault("end_offset_dz", dend_offset_dz, 0.0);
            // Each WriteIfNotDefault call passes the same default that the constructor assigns to
            // that field.
            file.WriteIfNotDefault("Qconnect_end", bConnectEnd, true);
            file.WriteIfNotDefault("VelnotoJobHistoryId", (double)bUsePreviousPref, 0);
            file.WriteIfNotDefault("Connected", (double)iConnected, 0.0);
            // These two keys go through WriteValue with no default paired with them.
            file.WriteValue("velnoto_end_component_guid", sConnetionGuide);
            file.WriteValue("MomentConnected", sMomentConnected);
            file.WriteIfNotDefault("VShearLoad", dVShearLoad, -1);
            file.WriteIfNotDefault("HShearLoad", dHShearLoad, -1);
            file.WriteIfNotDefault("AxialTLoad", dAxialTLoad, -1);
            file.WriteIfNotDefault("AxialCLoad", dAxialCLoad, -1);
            file.WriteIfNotDefault("MomentXXLoad", dMomentXXLoad, -1);
            file.WriteIfNotDefault("MomentYYLoad", dMomentYYLoad, -1);
            file.WriteIfNotDefault("MomentLiveLoad", dMomentLiveLoad, -1);
            file.WriteIfNotDefault("MomentDeadLoad", dMomentDeadLoad, -1);
            file.WriteIfNotDefault("SpecificColumnPrLoad", dColumnPrLoad, -1);
            file.WriteIfNotDefault("FatigueLoad", dFatigueLoad, -1);
            file.WriteIfNotDefault("TorsionLoad", dTorsionLoad, -1);
            file.WriteIfNotDefault("udlcode", udlcode, -1);
            file.WriteIfNotDefault("ShearPlatePosition", sShearPlatePosition, string.Empty);
            file.WriteIfNotDefault("TopOfColumn", bTopOfColumn, false);
            file.WriteIfNotDefault("DeckSupport", sDeckSupport, string.Empty);
            file.WriteIfNotDefault("SkewCut", sEndSkewCut, string.Empty);
            file.WriteIfNotDefault("CopeSkewed", sCopeSkewCut, string.Empty);
            file.WriteIfNotDefault("VelnotoJobId", sjobId, string.Empty);
            file.WriteIfNotDefault("ConnectionType", sConnectionType, string.Empty);
            // Falls back to the current type when no type was chosen. For example, an
            // sConnectionType of "" with an sCurrentConnectionType of "Shear Plate" still runs the
            // revision check.
            ConnectionTypeprov = sConnectionType;
            if (string.IsNullOrEmpty(ConnectionTypeprov))
            {
                ConnectionTypeprov = sCurrentConnectionType;
            }
            // Only these three exact, case-sensitive names trigger the check. Any other type, or
            // an empty one, writes no revision object.
            if (ConnectionTypeprov == "Shear Plate" || ConnectionTypeprov == "Double Angles Bolted Bolted" || ConnectionTypeprov == "Double Angles Welded Bolted")
            {
                // Called before EndObject, so any revision object is written inside this end's
                // object.
                checkRevision(file, sConnetionGuidetoCheck, GUID);
            }

            file.EndObject();

        }
        
        /// <summary>
        /// Builds a segment from the first and last points parsed from a position string and
        /// ignores the points between them. For example, points A, B and C give the segment A to C.
        /// Returns false with a null segment for null, empty or whitespace input, or when fewer
        /// than two points parse.
        /// </summary>
        private static bool TryGetSegmentFromVelnotoPositions(string velnotoPositions, out LineSegment segment)
        {
            segment = null;
            
            if (string.IsNullOrWhiteSpace(velnotoPositions))
                return false;
                
            var positions = TPoint.ParseVelnotoPositions(velnotoPositions);
            if (positions.Count >= 2)
            {
                var startPoint = new Point(positions[0].X, positions[0].Y, positions[0].Z);
                var endPoint = new Point(positions[positions.Count - 1].X, positions[positions.Count - 1].Y, positions[positions.Count - 1].Z);
                segment = new LineSegment(startPoint, endPoint);
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Result of comparing one bolt array. A nullable field stays null when the model matches
        /// the stored value, so callers read HasValue as "changed". DownDistance uses -10 to mean
        /// not measured. HasData is true only when at least one difference was recorded.
        /// </summary>
        private struct BoltAnalysisResult
        {
            public int? NumRows;
            public int? NumCols;
            public double? RowSpacing;
            public double? ColSpacing;
            public double? BoltSize;
            public string BoltStd;
            public double DownDistance;
            public bool HasData;
            public int VelnotoTotal;
        }
        
        /// <summary>
        /// Compares a bolt array's geometry in the model with the values stored on it as Velnoto
        /// user properties, and returns only the fields that differ by more than the tolerance.
        /// guidComponent names the connection component used to measure the down distance. An
        /// exception stops the analysis and returns the fields gathered so far, with HasData still
        /// false because it is set only in the last step.
        /// </summary>
        private BoltAnalysisResult AnalyzeBoltArray(BoltArray boltArray, string guidComponent)
        {
            // One tolerance serves both to treat a distance as zero and to decide whether two
            // numbers differ.
            const double tolerance = 0.1;
            
            var result = new BoltAnalysisResult
            {
                NumRows = null,
                NumCols = null,
                RowSpacing = null,
                ColSpacing = null,
                BoltSize = null,
                BoltStd = string.Empty,
                DownDistance = -10,
                HasData = false,
                VelnotoTotal = 0
            };
            
            // A null array returns the empty result, with HasData false.
            if (boltArray == null)
                return result;
                
            try
            {
                // Get Velnoto original data
                string velnotoPositions = string.Empty;
                boltArray.GetUserProperty("VelnotoPositions", ref velnotoPositions);
                
                int velnotoTotal = 0;
                // The stored total bolt count is used below to derive the expected number of
                // columns.
                boltArray.GetUserProperty("VelnotoTotal", ref velnotoTotal);
                result.VelnotoTotal = velnotoTotal;
                
                // If the stored positions parse to no points, the method returns with HasData
                // false. A single point takes the single-bolt branch below.
                var velnotoPointsList = TPoint.ParseVelnotoPositions(velnotoPositions);
                if (velnotoPointsList == null || velnotoPointsList.Count < 1)
                    return result;
                
                // Create LineSegment from bolt array for detection of rows/columns
                LineSegment boltArraySegment = null;
                // If the segment cannot be built from the array's two positions, it is left null
                // instead of ending the analysis here.
                try
                {
                    boltArraySegment = new LineSegment(boltArray.FirstPosition, boltArray.SecondPosition);
                }
                catch { boltArraySegment = null; }
                
                // Expected counts and gaps derived from the stored data, to be compared with what
                // the model holds now.
                int velnotoRows = 0, velnotoCols = 0;
                double velnotoRowSpacing = 0, velnotoColSpacing = 0;
                int boltArrayRows = 0;
                int boltArrayCols = 0;
                double extraColGap = 0;
                double extraRowGap = 0;
                
                // One stored point means one expected bolt: 1 by 1 with zero gaps. Any spacing
                // found in the model then counts as a change once it exceeds 0.1.
                if (velnotoPointsList.Count == 1)
                {
                    velnotoRows = 1;
                    velnotoCols = 1;
                    boltArrayRows = 1;
                    boltArrayCols = 1;
                    velnotoRowSpacing = 0;
                    velnotoColSpacing = 0;
                }
                else
                {
                    // Reads the stored row count, column count and spacings from the array's user
                    // properties.
                    boltArray.GetUserProperty("VelnotoRows", ref velnotoRows);
                    boltArray.GetUserProperty("VelnotoColumns", ref velnotoCols);
                    boltArray.GetUserProperty("VelnotoRowSpacing", ref velnotoRowSpacing);
                    boltArray.GetUserProperty("VelnotoColumnSpacing", ref velnotoColSpacing);
                
                    // Add 1 to Velnoto rows
                    var point1 = new Point(velnotoPointsList[0].X, velnotoPointsList[0].Y, velnotoPointsList[0].Z);
                    var point2 = new Point(velnotoPointsList[velnotoPointsList.Count - 1].X, velnotoPointsList[velnotoPointsList.Count - 1].Y, velnotoPointsList[velnotoPointsList.Count - 1].Z);
                    LineSegment velnotoArraySegment = new LineSegment(point1, point2);
                    // The first and last stored points are projected onto the bolt array's line,
                    // and then onto a line through the first projection along the array's local Y
                    // axis. This splits their separation into a part along the array and a part
                    // across it.
                    var arrayCoordSys = boltArray.GetCoordinateSystem();
                    Vector velnotoDirection = velnotoArraySegment.GetDirectionVector();
                    Vector boltArrayDirection = boltArraySegment.GetDirectionVector();
                    var pt1AlongBAS = Projection.PointToLine(point1, new Line(boltArraySegment));
                    var pt2AlongBAS = Projection.PointToLine(point2, new Line(boltArraySegment));
                    Vector arrayPerpVec = arrayCoordSys.AxisY;
                    var pt1AlongGaugeLine = Projection.PointToLine(point1, new Line(pt1AlongBAS, arrayPerpVec));
                    var pt2AlongGaugeLine = Projection.PointToLine(point2, new Line(pt1AlongBAS, arrayPerpVec));
                    // Worked example: 2 stored rows and a total of 6 give 3 expected rows and 6 /
                    // 3 = 2 expected columns. Integer division means a total of 7 also gives 2.
                    boltArrayRows = velnotoRows + 1;
                    boltArrayCols = velnotoTotal / boltArrayRows;
                    // Average gap along the array between the first and last stored points. For
                    // example, points 150 apart along the line with 2 stored rows give 75.
                    extraColGap = (Distance.PointToPoint(pt1AlongBAS, pt2AlongBAS)) / velnotoRows;
                    // With one expected column there is no gap across the array to split, and the
                    // divisor below would be zero.
                    if (boltArrayCols > 1)
                    {
                        // For example, points 90 apart across the gauge line with 2 columns give
                        // 90 / 1 = 90.
                        extraRowGap = (Distance.PointToPoint(pt1AlongGaugeLine, pt2AlongGaugeLine)) / (boltArrayCols - 1);
                    }
                    else
                    {
                        extraRowGap = 0;
                    }
                }
                
                // Check Tekla bolt array data - calculate rows and columns from bolt distances
                int numberOfDistancesX = boltArray.GetBoltDistXCount();
                // Tekla describes a bolt array as lists of distances, and these counts give the
                // model's row and column numbers.
                int numberOfDistancesY = boltArray.GetBoltDistYCount();
                
                double maxDistX = 0;
                double maxDistY = 0;
                int boltRows = 0;
                int boltCols = 0;
                
                // A single zero distance is treated as 1 bolt row/column
                // Bolt arrays: rows = distances + 1, columns = distances + 1
                if (numberOfDistancesX == 1 && Math.Abs(boltArray.GetBoltDistX(0)) < tolerance)
                {
                    // A single X distance within 0.1 of zero, such as {0}, means one row with no
                    // spacing.
                    boltRows = 1;
                    maxDistX = 0;
                }
                else
                {
                    // Otherwise rows are the number of distances plus one: {75} gives 2 rows and
                    // {75, 75} gives 3. Only the largest distance is kept, so {70, 80} compares as
                    // 80.
                    boltRows = numberOfDistancesX + 1;
                    for (int i = 0; i < numberOfDistancesX; i++)
                    {
                        double thisDist = boltArray.GetBoltDistX(i);
                        if (thisDist > maxDistX)
                            maxDistX = thisDist;
                    }
                }
                
                // Same rule for the Y distances, which gives the model's column count and largest
                // column distance.
                if (numberOfDistancesY == 1 && Math.Abs(boltArray.GetBoltDistY(0)) < tolerance)
                {
                    boltCols = 1;
                    maxDistY = 0;
                }
                else
                {
                    boltCols = numberOfDistancesY + 1;
                    for (int i = 0; i < numberOfDistancesY; i++)
                    {
                        double thisDist = boltArray.GetBoltDistY(i);
                        if (thisDist > maxDistY)
                            maxDistY = thisDist;
                    }
                }
                
                // Get bolt size and standard
                double boltSize = boltArray.BoltSize;
                // The stored size and standard are compared with the model's bolt size and
                // standard further down.
                double velnotoBoltSize = 0;
                boltArray.GetUserProperty("VelnotoBoltSize", ref velnotoBoltSize);
                
                string boltStandard = boltArray.BoltStandard;
                string velnotoBoltStandard = string.Empty;
                boltArray.GetUserProperty("VelnotoBoltStandard", ref velnotoBoltStandard);
                
                // Find the down distance of the top bolt from the secondary beam flange
                try
                {
                    // Down distance measurement. A failure anywhere in it is swallowed, so the
                    // count, spacing and size comparisons below still run.
                    Identifier componentGUID = null;

                    try
                    {
                        componentGUID = model.GetIdentifierByGUID(guidComponent);
                    }
                    catch { componentGUID = null; }

                    // An identifier with ID 0 is treated as not found, the same as null.
                    if (componentGUID == null || componentGUID.ID == 0)
                        componentGUID = null;

                    if (componentGUID != null)
                    {
                        ModelObject modelObject = null;
                        try
                        {
                            modelObject = model.SelectModelObject(componentGUID);
                        }
                        catch { modelObject = null; }

                        Connection connection = null;
                        // Only a Connection component produces a down distance. Any other object
                        // leaves DownDistance at -10.
                        if (modelObject is Connection)
                        {
                            connection = modelObject as Connection;
                            var componentCoordinateSys = connection.GetCoordinateSystem();

                            // Maps the component's Y axis to global coordinates by transforming
                            // the axis tip and the origin through the current work plane and
                            // subtracting them. When the result points downward (Z below zero),
                            // TensionDirection is reversed.
                            var twp = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                            Matrix transformation = twp.TransformationMatrixToGlobal;
                            var tpViewProjWorld = transformation.Transform((Point)componentCoordinateSys.AxisY) - transformation.Transform((Point)componentCoordinateSys.Origin);

                            Vector TensionDirection = new Vector((Point)componentCoordinateSys.AxisY).GetNormal();
                            if (tpViewProjWorld.Z < 0)
                            {
                                TensionDirection = -1.0 * TensionDirection;
                            }

                            ArrayList secondaryArray = null;
                            try
                            {
                                secondaryArray = connection.GetSecondaryObjects();
                            }
                            catch { secondaryArray = null; }

                            Beam secondaryBeam = null;
                            if (secondaryArray != null)
                            {
                                // The first secondary object is taken as the secondary beam. If it
                                // is not a Beam, the variable stays null and the measurement is
                                // skipped.
                                secondaryBeam = secondaryArray[0] as Beam;
                            }

                            if (secondaryBeam != null)
                            {
                                var secondaryCoordinateSys = secondaryBeam.GetCoordinateSystem();

                                // A failed HEIGHT lookup falls back to 0, which puts the plane
                                // through the component origin.
                                double beamHeight = 0;
                                try
                                {
                                    secondaryBeam.GetReportProperty("HEIGHT", ref beamHeight);
                                }
                                catch { beamHeight = 0.0; }

                                // Plane through the component origin, shifted half the beam height
                                // along the secondary beam's Y axis and using that axis as its
                                // normal. For example, a HEIGHT of 300 shifts it by 150.
                                GeometricPlane flangeOutsideMid = new GeometricPlane(componentCoordinateSys.Origin + (Point)(secondaryCoordinateSys.AxisY.GetNormal() * beamHeight * 0.5), secondaryCoordinateSys.AxisY);

                                // Skipped when the model reports no bolt positions.
                                if (boltArray.BoltPositions != null && boltArray.BoltPositions.Count > 0)
                                {
                                    try
                                    {
                                        double distanceFromTopBolt = 0.0;
                                        double distanceFromBottomBolt = 0.0;
                                        // The last model bolt position is converted to a string
                                        // and parsed back into points. The first of those points
                                        // is used as the top bolt.
                                        var lastBoltPoistions = TPoint.ParseVelnotoPositions(boltArray.BoltPositions[boltArray.BoltPositions.Count - 1].ToString());
                                        if (lastBoltPoistions != null && lastBoltPoistions.Count > 0 && velnotoPointsList.Count > 0)
                                        {
                                            var topBoltPt = lastBoltPoistions[0] as TPoint;
                                            Point endPoint = new Point(topBoltPt.X, topBoltPt.Y, topBoltPt.Z);

                                            var toLeg = Projection.PointToPlane(endPoint, flangeOutsideMid);
                                            // Distance from the top bolt to the plane, rounded to
                                            // two decimals.
                                            distanceFromTopBolt = Math.Round(Distance.PointToPoint(toLeg, endPoint), 2);

                                            // The bottom reference is the last stored Velnoto
                                            // point, not a bolt from the model.
                                            var bottomBoltPt = velnotoPointsList[velnotoPointsList.Count - 1];
                                            Point startPoint = new Point(bottomBoltPt.X, bottomBoltPt.Y, bottomBoltPt.Z);

                                            toLeg = Projection.PointToPlane(startPoint, flangeOutsideMid);
                                            distanceFromBottomBolt = Math.Round(Distance.PointToPoint(toLeg, startPoint), 2);
                                            // Recorded only when the two distances differ by more
                                            // than 0.1. For example, 38.1 and 38.15 leave
                                            // DownDistance at -10, while 76.2 and 38.1 record
                                            // 76.2.
                                            if (Math.Abs(distanceFromTopBolt - distanceFromBottomBolt) > 0.1)
                                            {
                                                result.DownDistance = distanceFromTopBolt;
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                catch { }
                // Compare with Velnoto data using tolerance
                bool hasDifferences = false;
                
                // Each field is set only when the model and the stored data disagree, so an
                // unchanged array returns nulls and an empty standard.
                if (boltRows != boltArrayRows)
                {
                    result.NumRows = boltRows;
                    hasDifferences = true;
                }
                
                if (boltCols != boltArrayCols)
                {
                    result.NumCols = boltCols;
                    hasDifferences = true;
                }
                
                // Largest X distance against the average gap along the array. For example, 75
                // against 75.05 is within tolerance, while 80 against 75 records 80 as RowSpacing.
                if (Math.Abs(maxDistX - extraColGap) > tolerance)
                {
                    result.RowSpacing = maxDistX;
                    hasDifferences = true;

                }
                
                // Largest Y distance against the gap across the array, recorded as ColSpacing.
                if (Math.Abs(maxDistY - extraRowGap) > tolerance)
                {
                    result.ColSpacing = maxDistY;
                    hasDifferences = true;
                }
                
                if (Math.Abs(boltSize - velnotoBoltSize) > tolerance)
                {
                    result.BoltSize = boltSize;
                    hasDifferences = true;
                }
                
                // Case is ignored, and an empty standard in the model never counts as a change.
                if (!string.Equals(boltStandard, velnotoBoltStandard, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(boltStandard))
                {
                    result.BoltStd = boltStandard ?? string.Empty;
                    hasDifferences = true;
                }

                // DownDistance can be non-negative only if it was set above, because it starts at
                // -10.
                if (result.DownDistance >= 0)
                {
                    hasDifferences = true;
                }

                // Reached only when nothing above threw an exception.
                result.HasData = hasDifferences;
            }
            catch
            {
                // Return the result gathered so far on error
            }

            return result;
        }
        
        /// <summary>
        /// Compares a weld's current sizes below and above with its stored Velnoto sizes. The
        /// caller shares fillet1 and fillet2 across all welds it passes in. Each is filled only
        /// while it is still negative, so the first weld that differs decides the value and later
        /// welds cannot overwrite it. Sets continues whenever it records a size. Errors are
        /// swallowed, and the refs keep whatever they held when the error occurred.
        /// </summary>
        private void AnalyzeWeld(BaseWeld weld, ref double fillet1, ref double fillet2, ref bool continues)
        {
            if (weld == null)
                return;
                
            try
            {
                // Get Velnoto original data
                double velnotoSizeBelow = 0;
                weld.GetUserProperty("VelnotoSizeBelow", ref velnotoSizeBelow);
                
                double sizeBelow = weld.SizeBelow;
                
                // Check for differences arising from editing in Tekla 
                if (Math.Abs(velnotoSizeBelow - sizeBelow) > 0.1)  // Use small tolerance for comparison
                {
                    // Worked example: stored 6 and model 8 set fillet1 to 8 if no earlier weld set
                    // it. A later weld that differs with 10 is then ignored.
                    if (fillet1 < 0)
                    {
                        fillet1 = sizeBelow;
                        continues = true;
                    }
                }

                double velnotoSizeAbove = 0;
                weld.GetUserProperty("VelnotoSizeAbove", ref velnotoSizeAbove);
                double sizeAbove = weld.SizeAbove;
                
                // Same first-difference rule for the size above, which goes into fillet2.
                if (Math.Abs(velnotoSizeAbove - sizeAbove) > 0.1)  // Use small tolerance for comparison
                {
                    if (fillet2 < 0)
                    {
                        fillet2 = sizeAbove;
                        continues = true;
                    }
                }
            }
            catch
            {
                // Handle any errors silently
            }
        }

        /// <summary>
        /// Resolves the component named by guide. When iConnected is -2, it walks the component's
        /// contour plates and L-profile angles and compares their profiles, relevant bolt arrays
        /// and welds with the stored Velnoto values. If anything changed, it writes one revision
        /// object chosen by ConnectionTypeprov. A failed lookup or an exception ends it without
        /// further output.
        /// </summary>
        private void checkRevision(JsonFile file, string guide, string GUID)
        {

            // Totals merged over all analyzed bolt arrays and welds. A value of -10 means "not
            // recorded". Counts and down distance start at 0, so only positive values are recorded
            // and written for them.
            var connectionName = string.Empty;
            int shearPlateColumns = 0;
            int shearPlateRows = 0;
            double shearPlateHorizontalSpacing = -10;
            double shearPlateVerticalSpacing = -10;
            string shearPlateStandard = string.Empty;
            double shearPlateBoltSize = -10;
            double shearPlateDownDistance = 0;
            double shearPlateFillet1Size = -10;
            double shearPlateFillet2Size = -10;
            double shearPlateThickness = -10;
            string sjointName = string.Empty;
            string connectionData = string.Empty;
            // Set by any difference found. Nothing is written unless it ends true.
            bool continues = false;

            try
            {
                Identifier componentGUID = null;

                try
                {
                    componentGUID = model.GetIdentifierByGUID(guide);
                }
                catch { componentGUID = null; }

                // An unknown GUID or an ID of 0 ends the check here without writing.
                if (componentGUID == null || componentGUID.ID == 0)
                    return;

                Connection connection = new Connection { Identifier = componentGUID };


               // Select loads the connection from the model. If the select fails, the check ends.
               if (!connection.Select())
                    return;

                // The check continues only for ends whose connected state is -2. The model lookups
                // above happen either way.
                if (iConnected != -2)
                    return;

                // The primary object is used to filter plate welds and, in the angle pass, to
                // widen which bolt arrays count.
                ModelObject primaryObj = connection.GetPrimaryObject();

                try
                {
                    // Written as connection_id in the revision object.
                    connection.GetUserProperty("Name", ref connectionName);
                }
                catch { connectionName = string.Empty; }

                string velnotoData = string.Empty;
                try
                {
                    connection.GetUserProperty("VelnotoData", ref velnotoData);
                }
                catch { velnotoData = string.Empty; }

                // First pass, over contour plates. Errors in one plate are swallowed, so the
                // remaining children are still visited.
                ModelObjectEnumerator childEnum = connection.GetChildren();
                foreach (var child in childEnum)
                {
                    // Parts in connection
                    try
                    {
                        if (child is ContourPlate)
                        {
                            var part = child as ContourPlate;

                            string originalProfile = string.Empty;
                            part.GetUserProperty("VelnotoProfile", ref originalProfile);
                            // A profile that changed since it was stored (case ignored) marks a
                            // revision even when nothing else differs.
                            if (!string.Equals(part.Profile.ProfileString, originalProfile, StringComparison.InvariantCultureIgnoreCase))
                            {
                                continues = true;
                            } 

                            // The plate's WIDTH report property is used as its thickness. With
                            // several plates, the last one read wins.
                            part.GetReportProperty("WIDTH", ref shearPlateThickness);

                            // Analyze relevant bolt arrays
                            ModelObjectEnumerator boltEnum = part.GetBolts();
                            // Only BoltArray objects attached to the plate are analyzed. Any other
                            // bolt group type is passed over.
                            while (boltEnum.MoveNext())
                            {
                                var boltObj = boltEnum.Current;
                                if (boltObj is BoltArray)
                                {
                                    var boltArray = boltObj as BoltArray;
                                    Part partToBoltTo = null;
                                    Part partToBeBolted = null;
                                    try
                                    {
                                        partToBoltTo = boltArray.PartToBoltTo;
                                    }
                                    catch { partToBoltTo = null; }
                                    try
                                    {
                                        partToBeBolted = boltArray.PartToBeBolted;
                                    }
                                    catch { partToBeBolted = null; }
                                    // A bolt array counts only when one of the two parts it joins
                                    // has the GUID passed to WriteJson, compared
                                    // case-insensitively.
                                    bool isRelevant = false;
                                    try
                                    {
                                        // Check if bolt array is relevant to this connection
                                        if (partToBoltTo != null)
                                        {
                                            var partGUID = partToBoltTo.Identifier.GUID;
                                            if (string.Equals(partGUID.ToString(), GUID, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                isRelevant = true;
                                            }
                                        }
                                        if (partToBeBolted != null)
                                        {
                                            var partGUID = partToBeBolted.Identifier.GUID;
                                            if (string.Equals(partGUID.ToString(), GUID, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                isRelevant = true;
                                            }
                                        }
                                    }
                                    catch { }
                                    if (isRelevant)
                                    {
                                        // Merges this array's changes. Counts, spacings and size
                                        // keep the largest value seen. The standard takes the
                                        // latest non-empty value that differs from the one held.
                                        // Down distance keeps the largest positive value. For
                                        // example, arrays reporting 3 and then 4 rows leave 4.
                                        var analysisResult = AnalyzeBoltArray(boltArray, guide);
                                        if (analysisResult.HasData)
                                        {
                                            if (analysisResult.NumCols.HasValue && analysisResult.NumCols > shearPlateColumns)
                                            {
                                                shearPlateColumns = analysisResult.NumCols.Value;
                                                continues = true;
                                            }
                                            if (analysisResult.NumRows.HasValue && analysisResult.NumRows > shearPlateRows)
                                            {
                                                shearPlateRows = analysisResult.NumRows.Value;
                                                continues = true;
                                            }
                                            // RowSpacing feeds the vertical spacing and ColSpacing
                                            // feeds the horizontal one. The -10 start lets any
                                            // recorded spacing, including 0, replace it.
                                            if (analysisResult.RowSpacing.HasValue && analysisResult.RowSpacing > shearPlateVerticalSpacing)
                                            {
                                                shearPlateVerticalSpacing = (double)analysisResult.RowSpacing;
                                                continues = true;
                                            }
                                            if (analysisResult.ColSpacing.HasValue && analysisResult.ColSpacing > shearPlateHorizontalSpacing)
                                            {
                                                shearPlateHorizontalSpacing = (double)analysisResult.ColSpacing;
                                                continues = true;
                                            }
                                            if (analysisResult.BoltSize.HasValue && analysisResult.BoltSize > shearPlateBoltSize)
                                            {
                                                shearPlateBoltSize = (double)analysisResult.BoltSize;
                                                continues = true;
                                            }
                                            if (!string.IsNullOrEmpty(analysisResult.BoltStd) && analysisResult.BoltStd != shearPlateStandard)
                                            {
                                                shearPlateStandard = analysisResult.BoltStd;
                                                continues = true;
                                            }
                                            if (analysisResult.DownDistance > shearPlateDownDistance && analysisResult.DownDistance > 0.0)
                                            {
                                                shearPlateDownDistance = analysisResult.DownDistance;
                                                continues = true;
                                            }
                                        }
                                    }
                                }
                            }

                            // Welds
                            ModelObjectEnumerator weldEnum = part.GetWelds();
                            while (weldEnum.MoveNext())
                            {
                                var weldObj = weldEnum.Current;
                                if (weldObj is BaseWeld)
                                {
                                    var weld = weldObj as BaseWeld;
                                    ModelObject primaryWeldObject = null;
                                    try
                                    {
                                        primaryWeldObject = weld.MainObject;
                                    }
                                    catch { primaryWeldObject = null; }
                                        
                                        
                                    ModelObject secondaryWeldObject = null;
                                    try
                                    {
                                        secondaryWeldObject = weld.SecondaryObject;
                                    }
                                    catch { secondaryWeldObject = null; }

                                    // A plate weld counts only if the connection's primary object
                                    // is the weld's main or secondary object. With no primary
                                    // object, every plate weld is skipped.
                                    if( primaryObj != null)
                                    {
                                        if (!(primaryObj.Identifier.Equals(primaryWeldObject?.Identifier)))
                                        {
                                            if (!(primaryObj.Identifier.Equals(secondaryWeldObject?.Identifier)))
                                                continue;
                                        }
                                        // The fillet sizes are shared with the angle pass below,
                                        // so a size set by a plate weld cannot be replaced later
                                        // by an angle weld.
                                        AnalyzeWeld(weld, ref shearPlateFillet1Size, ref shearPlateFillet2Size, ref continues);

                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                // Collect angles in connection
                List<Beam> beams = new List<Beam>();

                // Rewinds the child enumerator so the second pass starts again at the first child.
                childEnum.Reset();
                foreach (var child in childEnum)
                {
                    // Part in connection
                    try
                    {
                        if (child is Beam)
                        {
                            var part = child as Beam;

                            string sProfileType = string.Empty;
                            part.GetReportProperty("PROFILE_TYPE", ref sProfileType);
                            // Only beams whose PROFILE_TYPE report property is exactly "L" are
                            // collected as angles.
                            if (sProfileType == "L")
                            {
                                beams.Add(part);
                            }
                        }
                    }
                    catch { }
                }
                // Each angle gets the same bolt merge as the plates, followed by weld analysis.
                if (beams.Count >= 1)
                {
                    for (int i = 0; i < beams.Count; i++)
                    {
                        var part = beams[i] as Beam;
                        try
                        {
                            // Preform analysis on bolts and weld for angles
                            ModelObjectEnumerator boltEnum = part.GetBolts();
                            while (boltEnum.MoveNext())
                            {
                                var boltObj = boltEnum.Current;
                                if (boltObj is BoltArray)
                                {
                                    var boltArray = boltObj as BoltArray;
                                    Part partToBoltTo = null;
                                    Part partToBeBolted = null;
                                    try
                                    {
                                        partToBoltTo = boltArray.PartToBoltTo;
                                    }
                                    catch { partToBoltTo = null; }
                                    try
                                    {
                                        partToBeBolted = boltArray.PartToBeBolted;
                                    }
                                    catch { partToBeBolted = null; }
                                    bool isRelevant = false;
                                    try
                                    {
                                        // Check if bolt array is relevant to this connection
                                        if (partToBoltTo != null)
                                        {
                                            var partGUID = partToBoltTo.Identifier.GUID;
                                            // Unlike the plate pass, an array here also counts
                                            // when either bolted part is the connection's primary
                                            // object.
                                            if (string.Equals(partGUID.ToString(), GUID, StringComparison.InvariantCultureIgnoreCase) || primaryObj.Identifier.Equals(partToBoltTo.Identifier))
                                            {
                                                isRelevant = true;
                                            }
                                        }
                                        if (partToBeBolted != null)
                                        {
                                            var partGUID = partToBeBolted.Identifier.GUID;
                                            if (string.Equals(partGUID.ToString(), GUID, StringComparison.InvariantCultureIgnoreCase) || primaryObj.Identifier.Equals(partToBeBolted.Identifier))
                                            {
                                                isRelevant = true;
                                            }
                                        }
                                    }
                                    catch { }
                                    if (isRelevant)
                                    {
                                        var analysisResult = AnalyzeBoltArray(boltArray, guide);
                                        if (analysisResult.HasData)
                                        {
                                            if (analysisResult.NumCols.HasValue && analysisResult.NumCols > shearPlateColumns)
                                            {
                                                shearPlateColumns = analysisResult.NumCols.Value;
                                                continues = true;
                                            }
                                            if (analysisResult.NumRows.HasValue && analysisResult.NumRows > shearPlateRows)
                                            {
                                                shearPlateRows = analysisResult.NumRows.Value;
                                                continues = true;
                                            }
                                            if (analysisResult.RowSpacing.HasValue && analysisResult.RowSpacing > shearPlateVerticalSpacing)
                                            {
                                                shearPlateVerticalSpacing = (double)analysisResult.RowSpacing;
                                                continues = true;
                                            }
                                            if (analysisResult.ColSpacing.HasValue && analysisResult.ColSpacing > shearPlateHorizontalSpacing)
                                            {
                                                shearPlateHorizontalSpacing = (double)analysisResult.ColSpacing;
                                                continues = true;
                                            }
                                            if (analysisResult.BoltSize.HasValue && analysisResult.BoltSize > shearPlateBoltSize)
                                            {
                                                shearPlateBoltSize = (double)analysisResult.BoltSize;
                                                continues = true;
                                            }
                                            if (!string.IsNullOrEmpty(analysisResult.BoltStd) && analysisResult.BoltStd != shearPlateStandard)
                                            {
                                                shearPlateStandard = analysisResult.BoltStd;
                                                continues = true;
                                            }
                                            if (analysisResult.DownDistance > shearPlateDownDistance && analysisResult.DownDistance > 0.0)
                                            {
                                                shearPlateDownDistance = analysisResult.DownDistance;
                                                continues = true;
                                            }
                                        }
                                    }
                                }
                            }

                            ModelObjectEnumerator weldEnum = part.GetWelds();
                            while (weldEnum.MoveNext())
                            {
                                var weldObj = weldEnum.Current;
                                if (weldObj is BaseWeld)
                                {
                                    var weld = weldObj as BaseWeld;
                                    // Angle welds are not filtered by the primary object; every
                                    // BaseWeld on an angle is analyzed.
                                    AnalyzeWeld(weld, ref shearPlateFillet1Size, ref shearPlateFillet2Size, ref continues);
                                }
                            }

                        }
                        catch { }
                    }
                }

                // The profiles of the first two angles are written as angle1_profile and
                // angle2_profile, and a profile that differs from its stored value marks a
                // revision. With only one angle, neither profile is read.
                if (beams.Count >= 2)
                {
                    try
                    {
                        sjointName = beams[0].Profile.ProfileString;
                        string originalProfile = string.Empty;
                        beams[0].GetUserProperty("VelnotoProfile", ref originalProfile);
                        if (!string.Equals(sjointName, originalProfile, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continues = true;
                        } 
                    }
                    catch { }
                    try
                    {
                        connectionData = beams[1].Profile.ProfileString;
                        string originalProfile = string.Empty;
                        beams[1].GetUserProperty("VelnotoProfile", ref originalProfile);
                        if (!string.Equals(connectionData, originalProfile, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continues = true;
                        } 
                    }
                    catch { }
                }

                // Nothing is written when no difference was found.
                if (continues)
                {
                    // The three revision objects share the bolt keys. Shear Plate adds the fillet
                    // sizes and plate thickness, Double Angles Bolted Bolted adds the two angle
                    // profiles, and Double Angles Welded Bolted adds both profiles and the fillet
                    // sizes.
                    if (ConnectionTypeprov == "Shear Plate")
                    {
                        file.StartObject("ShearPlateRevisionData");
                        file.WriteIfNotDefault("connection_id", connectionName, string.Empty);
                        // Counts, bolt size and down distance are written only when positive.
                        // Spacings and fillet sizes are written when not negative, which leaves
                        // out their -10 start values.
                        if (shearPlateColumns > 0)
                        {
                            file.WriteValue("bolt_columns", shearPlateColumns);
                        }
                        if (shearPlateRows > 0)
                        {
                            file.WriteValue("bolt_rows", shearPlateRows);
                        }
                        if (shearPlateBoltSize > 0)
                        {
                            file.WriteValue("bolt_diameter", shearPlateBoltSize);
                        }
                        if (!string.IsNullOrEmpty(shearPlateStandard))
                        {
                            file.WriteIfNotDefault("bolt_std", shearPlateStandard, string.Empty);
                        }
                        if (shearPlateDownDistance > 0)
                        {
                            file.WriteValue("down_distance", shearPlateDownDistance);
                        }
                        if (shearPlateHorizontalSpacing >= 0)
                        {
                            file.WriteValue("horizontal_bolt_spacing", shearPlateHorizontalSpacing);
                        }
                        if (shearPlateVerticalSpacing >= 0)
                        {
                            file.WriteValue("vertical_bolt_spacing", shearPlateVerticalSpacing);
                        }
                        if (shearPlateFillet1Size >= 0)
                        {
                            file.WriteValue("fillet_weld_size_1", shearPlateFillet1Size);
                        }
                        if (shearPlateFillet2Size >= 0)
                        {
                            file.WriteValue("fillet_weld_size_2", shearPlateFillet2Size);
                        }

                        // Written unconditionally. It stays -10 when no contour plate reported a
                        // WIDTH.
                        file.WriteValue("plate_thickness", shearPlateThickness);

                        file.EndObject();
                    }
                    else if (ConnectionTypeprov == "Double Angles Bolted Bolted")
                    {
                        file.StartObject("DoubleAnglesBoltedBoltedRevisionData");
                        file.WriteIfNotDefault("connection_id", connectionName, string.Empty);
                        if (shearPlateColumns > 0)
                        {
                            file.WriteValue("bolt_columns", shearPlateColumns);
                        }
                        if (shearPlateRows > 0)
                        {
                            file.WriteValue("bolt_rows", shearPlateRows);
                        }
                        if (shearPlateBoltSize > 0)
                        {
                            file.WriteValue("bolt_diameter", shearPlateBoltSize);
                        }
                        if (!string.IsNullOrEmpty(shearPlateStandard))
                        {
                            file.WriteIfNotDefault("bolt_std", shearPlateStandard, string.Empty);
                        }
                        if (shearPlateDownDistance > 0)
                        {
                            file.WriteValue("down_distance", shearPlateDownDistance);
                        }
                        if (shearPlateHorizontalSpacing >= 0)
                        {
                            file.WriteValue("horizontal_bolt_spacing", shearPlateHorizontalSpacing);
                        }
                        if (shearPlateVerticalSpacing >= 0)
                        {
                            file.WriteValue("vertical_bolt_spacing", shearPlateVerticalSpacing);
                        }

                        // The profiles are paired with an empty default, the same as
                        // connection_id.
                        file.WriteIfNotDefault("angle1_profile", sjointName, string.Empty);
                        file.WriteIfNotDefault("angle2_profile", connectionData, string.Empty);
                        file.EndObject();
                    }
                    else if (ConnectionTypeprov == "Double Angles Welded Bolted")
                    {
                        file.StartObject("DoubleAnglesWeldedBoltedRevisionData");
                        file.WriteIfNotDefault("connection_id", connectionName, string.Empty);
                        if (shearPlateColumns > 0)
                        {
                            file.WriteValue("bolt_columns", shearPlateColumns);
                        }
                        if (shearPlateRows > 0)
                        {
                            file.WriteValue("bolt_rows", shearPlateRows);
                        }
                        if (shearPlateBoltSize > 0)
                        {
                            file.WriteValue("bolt_diameter", shearPlateBoltSize);
                        }
                        if (!string.IsNullOrEmpty(shearPlateStandard))
                        {
                            file.WriteIfNotDefault("bolt_std", shearPlateStandard, string.Empty);
                        }
                        if (shearPlateDownDistance > 0)
                        {
                            file.WriteValue("down_distance", shearPlateDownDistance);
                        }
                        if (shearPlateHorizontalSpacing >= 0)
                        {
                            file.WriteValue("horizontal_bolt_spacing", shearPlateHorizontalSpacing);
                        }
                        if (shearPlateVerticalSpacing >= 0)
                        {
                            file.WriteValue("vertical_bolt_spacing", shearPlateVerticalSpacing);
                        }

                        file.WriteIfNotDefault("angle1_profile", sjointName, string.Empty);
                        file.WriteIfNotDefault("angle2_profile", connectionData, string.Empty);

                        if (shearPlateFillet1Size >= 0)
                        {
                            file.WriteValue("fillet_weld_size_1", shearPlateFillet1Size);
                        }
                        if (shearPlateFillet2Size >= 0)
                        {
                            file.WriteValue("fillet_weld_size_2", shearPlateFillet2Size);
                        }

                        file.EndObject();
                    }
                }
            }
            catch
            {
                
            }
        }

    }
}
