/*
 * Holds the process-wide static state of the Velnoto class: the model, which is made on first
 * read, the server and user settings, the result lists and counters of a run, and the beams and
 * components it touched. Its methods write user-defined attributes. They link a component to the
 * masters it was designed from and clear those links, and they clear spent previous-preference
 * attributes on secondary beams. They also stamp bolt groups, welds and cuts with their current
 * properties so the listener can compare them later. StampBolt changes the model's work plane only
 * for its own reads and restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Tekla.Structures;
using Tekla.Structures.Model;

namespace Velnoto
{
    public delegate void ConnectDelegate(AsyncOperation async);

    // The state of Velnoto Connect and the members the other parts of the class use: settings the caller gives,
    // result lists of the last run, and the links and stamps written on the components and their objects.
    public partial class Velnoto
    {
        private static Model _model;
        private static string _filename;
        private static string _logFilename;
        private static string _logFilepath;
        private static bool _allowModified;
        private static string explodeSubMacroPath = string.Empty;

        /// <summary>
        /// Writes to Trace by default; the field is public, so a caller can put another logger in
        /// its place.
        /// </summary>
        public static ILogger logger = new TraceLogger();

        // The open model; a caller that opens another model sets it.
        public static Model model
        {
            // Made on first read. Assigning null makes the next read create a new Model.
            get => _model ?? (_model = new Model());
            set => _model = value;
        }

        // Base URL of the Velnoto server (ends with "/"), the logged-in user and the client version, stamped on components.
        public static string sServerUrl = string.Empty;
        public static string Username = string.Empty;
        public static string VelnotoVersion = string.Empty;

        // Results of the last run.
        public static List<string> VelnotoNoCon = new List<string>();
        public static List<string> VelnotoConnNew = new List<string>();
        public static List<string> VelnotoConnMod = new List<string>();
        public static List<string> VelnotoConnModAlias = new List<string>();
        public static List<string> VelnotoErrors = new List<string>();
        public static List<Tuple<int, string, string, string>> VelnotoUnidentifiedParts = new List<Tuple<int, string, string, string>>();

        public static HashSet<string> mainBeams = new HashSet<string>();
        public static HashSet<string> ModifiedBeams = new HashSet<string>();
        public static Dictionary<string, List<double>> initialOrigins = new Dictionary<string, List<double>>();
        public static HashSet<Connection> connToDelete = new HashSet<Connection>();

        public static bool Finished;
        public static int Progress;
        public static int TotalConnections;
        public static int CompletedConnections;
        public static int ListenerNumConn;

        /// <summary>
        /// The default logger: each message becomes one Trace line.
        /// </summary>
        private class TraceLogger : ILogger
        {
            public void Log(string message)
            {
                Trace.WriteLine(message);
            }
        }

        // Links a component to the components of previous sessions used in its design (its masters).
        public static void AsignChildToMaster(Model model, SortedSet<string> parents, string childGuid)
        {
            // For each master found as a Connection, the loop moves up VelnotoCompChild1, 2, …
            // until a read fails, a slot is empty or a slot already holds this child. The child is
            // written there, so a repeated call reuses its slot instead of adding a duplicate. For
            // example, slots 1 and 2 holding other GUIDs put the child in slot 3. The child's
            // VelnotoSharedParent is overwritten for each master, so with several masters the last
            // one stays.
            foreach (string parentGuid in parents)
            {
                Connection parent = model.SelectModelObject(model.GetIdentifierByGUID(parentGuid)) as Connection;
                if (parent == null)
                {
                    continue;
                }
                int i = 1;
                string guid = string.Empty;
                while (parent.GetUserProperty("VelnotoCompChild" + i, ref guid) && !string.IsNullOrEmpty(guid) && guid != childGuid)
                {
                    i++;
                }
                parent.SetUserProperty("VelnotoCompChild" + i, childGuid);
                string shared = string.Empty;
                parent.GetUserProperty("VelnotoSharedChild", ref shared);
                // The shared list is ";"-terminated GUIDs, and a GUID already present is not added
                // again.
                if (!shared.Contains(childGuid + ";"))
                {
                    parent.SetUserProperty("VelnotoSharedChild", shared + childGuid + ";");
                }
                Connection child = model.SelectModelObject(model.GetIdentifierByGUID(childGuid)) as Connection;
                child?.SetUserProperty("VelnotoSharedParent", parentGuid);
            }
        }

        // Clears the links of a component that is designed again to the components designed on it.
        public static void cleanChilds(Connection conn)
        {
            string guid = string.Empty;
            // Empties slots from 1 upward until the first slot whose read fails, then empties the
            // shared list.
            for (int i = 1; conn.GetUserProperty("VelnotoCompChild" + i, ref guid); i++)
            {
                conn.SetUserProperty("VelnotoCompChild" + i, string.Empty);
            }
            conn.SetUserProperty("VelnotoSharedChild", string.Empty);
        }

        // True when the model keeps dynamic string properties, where the component data goes (VelnotoDinData).
        public static bool isDynamicValid()
        {
            try
            {
                // The value is discarded; any exception thrown by the read is taken to mean the
                // model lacks dynamic string properties.
                string value = string.Empty;
                model.GetProjectInfo().GetDynamicStringProperty("VelnotoDinData", ref value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // A previous preference used by this session's components is spent: clear it on their secondary beams.
        public static void updatePref()
        {
            // Components that cannot be selected are skipped. For each remaining one, both end
            // GUIDs of every secondary object are checked. Only the stored value is upper-cased,
            // so this matches only when lComponentList holds upper-case GUIDs.
            foreach (string compGuid in lComponentList)
            {
                Connection comp = GetComponent(compGuid);
                if (comp == null)
                {
                    continue;
                }
                foreach (ModelObject secondary in comp.GetSecondaryObjects())
                {
                    for (int end = 1; end <= 2; end++)
                    {
                        string guid = string.Empty;
                        if (secondary.GetUserProperty("Velnoto" + end + "CompGUID", ref guid) && guid.ToUpperInvariant() == compGuid)
                        {
                            ClearIntUDA(secondary, "VelnotoPrevPref" + end);
                            ClearStringUDA(secondary, "VelnotoPrevJobName" + end);
                        }
                    }
                }
            }
        }

        // Baselines of a bolt group that the listener compares (TorroVel ModelHandler.BoltChanged).
        public static void StampBolt(BoltGroup bolts)
        {
            // Enum-like settings are stored either as their text or as int casts. Holes, nuts and
            // washers are stored as their ToString text, and numbers as themselves.
            bolts.SetUserProperty("VelnotoVer", 1);
            bolts.SetUserProperty("VelnotoBoltTrue", bolts.Bolt.ToString());
            bolts.SetUserProperty("VelnotoBoltSize", bolts.BoltSize);
            bolts.SetUserProperty("VelnotoBoltStandard", bolts.BoltStandard);
            bolts.SetUserProperty("VelnotoHoleTolerance", bolts.Tolerance);
            bolts.SetUserProperty("VelnotoSlottedHoleX", bolts.SlottedHoleX);
            bolts.SetUserProperty("VelnotoSlottedHoleY", bolts.SlottedHoleY);
            bolts.SetUserProperty("VelnotoRotateSlots", bolts.RotateSlots.ToString());
            bolts.SetUserProperty("VelnotoType", (int)bolts.BoltType);
            bolts.SetUserProperty("VelnotoHoleType", (int)bolts.HoleType);
            bolts.SetUserProperty("VelnotoThread", (int)bolts.ThreadInMaterial);
            bolts.SetUserProperty("VelnotoConnectAs", bolts.ConnectAssemblies.ToString());
            bolts.SetUserProperty("VelnotoCutL", bolts.CutLength);
            bolts.SetUserProperty("VelnotoExtraL", bolts.ExtraLength);
            bolts.SetUserProperty("VelnotoHole1", bolts.Hole1.ToString());
            bolts.SetUserProperty("VelnotoHole2", bolts.Hole2.ToString());
            bolts.SetUserProperty("VelnotoHole3", bolts.Hole3.ToString());
            bolts.SetUserProperty("VelnotoHole4", bolts.Hole4.ToString());
            bolts.SetUserProperty("VelnotoHole5", bolts.Hole5.ToString());
            bolts.SetUserProperty("VelnotoNut1", bolts.Nut1.ToString());
            bolts.SetUserProperty("VelnotoNut2", bolts.Nut2.ToString());
            bolts.SetUserProperty("VelnotoWasher1", bolts.Washer1.ToString());
            bolts.SetUserProperty("VelnotoWasher2", bolts.Washer2.ToString());
            bolts.SetUserProperty("VelnotoWasher3", bolts.Washer3.ToString());
            // Positions of the first and last bolt in the plane of the part bolted to
            WorkPlaneHandler wph = model.GetWorkPlaneHandler();
            TransformationPlane current = wph.GetCurrentTransformationPlane();
            try
            {
                // In the bolted part's coordinate system, BoltPositions comes back in that part's
                // local coordinates.
                wph.SetCurrentTransformationPlane(new TransformationPlane(bolts.PartToBoltTo.GetCoordinateSystem()));
                ArrayList positions = bolts.BoltPositions;
                // Only the first and last positions go into the string, back to back; a group with
                // one bolt stores that point twice.
                bolts.SetUserProperty("VelnotoPositions", positions[0].ToString() + positions[positions.Count - 1].ToString());
                bolts.SetUserProperty("VelnotoTotal", positions.Count);
            }
            finally
            {
                wph.SetCurrentTransformationPlane(current);
            }
        }

        // Baselines of a weld that the listener compares (TorroVel ModelHandler.WeldChanged).
        public static void StampWeld(BaseWeld weld)
        {
            weld.SetUserProperty("VelnotoVer", 1);
            weld.SetUserProperty("VelnotoAroundWeld", weld.AroundWeld.ToString());
            weld.SetUserProperty("VelnotoShape", weld.IntermittentType.ToString());
            weld.SetUserProperty("VelnotoConnectAs", weld.ConnectAssemblies.ToString());
            weld.SetUserProperty("VelnotoPlacement", weld.Placement.ToString());
            weld.SetUserProperty("VelnotoPreparation", weld.Preparation.ToString());
            weld.SetUserProperty("VelnotoPrefixAbove", weld.PrefixAboveLine);
            weld.SetUserProperty("VelnotoPrefixBelow", weld.PrefixBelowLine);
            weld.SetUserProperty("VelnotoTypeAbove", weld.TypeAbove.ToString());
            weld.SetUserProperty("VelnotoTypeBelow", weld.TypeBelow.ToString());
            weld.SetUserProperty("VelnotoSizeAbove", weld.SizeAbove);
            weld.SetUserProperty("VelnotoSizeBelow", weld.SizeBelow);
            weld.SetUserProperty("VelnotoAngleAbove", weld.AngleAbove);
            weld.SetUserProperty("VelnotoAngleBelow", weld.AngleBelow);
            weld.SetUserProperty("VelnotoContourAbove", weld.ContourAbove.ToString());
            weld.SetUserProperty("VelnotoContourBelow", weld.ContourBelow.ToString());
            weld.SetUserProperty("VelnotoRootFaceAbove", weld.RootFaceAbove);
            weld.SetUserProperty("VelnotoRootFaceBelow", weld.RootFaceBelow);
            weld.SetUserProperty("VelnotoEffThroatAbove", weld.EffectiveThroatAbove);
            weld.SetUserProperty("VelnotoEffThroatBelow", weld.EffectiveThroatBelow);
            weld.SetUserProperty("VelnotoRootSizeAbove", weld.RootOpeningAbove);
            weld.SetUserProperty("VelnotoRootSizeBelow", weld.RootOpeningBelow);
            weld.SetUserProperty("VelnotoIncrAbove", weld.IncrementAmountAbove);
            weld.SetUserProperty("VelnotoIncrBelow", weld.IncrementAmountBelow);
            weld.SetUserProperty("VelnotoLengthAbove", weld.LengthAbove);
            weld.SetUserProperty("VelnotoLengthBelow", weld.LengthBelow);
            weld.SetUserProperty("VelnotoPitchAbove", weld.PitchAbove);
            weld.SetUserProperty("VelnotoPitchBelow", weld.PitchBelow);
            weld.SetUserProperty("VelnotoElectClass", weld.ElectrodeClassification.ToString());
            weld.SetUserProperty("VelnotoElectStren", weld.ElectrodeStrength);
            weld.SetUserProperty("VelnotoElectCoef", weld.ElectrodeCoefficient);
            weld.SetUserProperty("VelnotoElectProc", weld.ProcessType.ToString());
            weld.SetUserProperty("VelnotoElectRefT", weld.ReferenceText);
            // The geometry baseline, built as ModelHandler.WeldChanged builds the string it compares.
            string geom = string.Empty;
            // Each polygon with at least two points adds its running index and its first, last and
            // second-to-last points. Shorter polygons are skipped and do not advance the index,
            // which restarts at 1 for each weld geometry. Example: polygons of 4 and 3 points give
            // "1"+p0+p3+p2 then "2"+q0+q2+q1, with a point total of 7.
            int points = 0;
            foreach (Tekla.Structures.Model.Welding.WeldGeometry weldGeometry in weld.GetWeldGeometries())
            {
                int index = 1;
                foreach (Polygon polygon in weldGeometry.Polygons)
                {
                    if (polygon != null && polygon.Points != null && polygon.Points.Count > 1)
                    {
                        geom += index + polygon.Points[0].ToString() + polygon.Points[polygon.Points.Count - 1].ToString() + polygon.Points[polygon.Points.Count - 2].ToString();
                        points += polygon.Points.Count;
                        index++;
                    }
                }
            }
            weld.SetUserProperty("VelnotoGeom", geom);
            weld.SetUserProperty("VelnotoGeomTotal", points);
        }

        // Baselines of a cut that the listener compares (TorroVel ModelHandler.BooleanPartChanged).
        public static void StampBooleanPart(BooleanPart boolPart)
        {
            // A cut without an operative part gets no stamp at all.
            Part operative = boolPart.OperativePart;
            if (operative == null)
            {
                return;
            }
            boolPart.SetUserProperty("VelnotoProfile", operative.Profile.ProfileString);
            boolPart.SetUserProperty("VelnotoMaterial", operative.Material.MaterialString);
            // Only contour plates get point stamps, numbered from 0 as VelnotoCPoint0X, Y and Z,
            // one triple per contour point. Other operative parts keep only profile and material.
            if (operative is ContourPlate plate)
            {
                for (int i = 0; i < plate.Contour.ContourPoints.Count; i++)
                {
                    ContourPoint cp = plate.Contour.ContourPoints[i] as ContourPoint;
                    boolPart.SetUserProperty("VelnotoCPoint" + i + "X", cp.X);
                    boolPart.SetUserProperty("VelnotoCPoint" + i + "Y", cp.Y);
                    boolPart.SetUserProperty("VelnotoCPoint" + i + "Z", cp.Z);
                }
            }
        }
    }
}
