/*
 * Exports the selected Tekla Structures parts and their Velnoto connection data to a JSON file in
 * the temp folder. ExportTeklaModel first gathers parts from the current selection through
 * checkRevisedConn, checkAllConn and checkBeam. It then requires at least two parts and a profile
 * catalog that matches CompanyJobDetails.selectedEnvironment, and hands each Beam or ContourPlate
 * to CreateTPartForBeam or CreateTPartForContourPlate, whose TPart is written once per GUID. Beam
 * end points are moved onto a line shifted from the part's coordinate origin, and OrigBeam inserts
 * and then deletes a temporary copy of the beam to measure per-end offsets against. The work plane
 * is set to global for the run and restored on every exit path. Callers read the outcome
 * afterwards through ExportSuccessful, ErrorMessage, ExportedFilePath, PerObjectErrors,
 * ExportWarnings and the confirmation properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Velnoto;
using Tekla.Structures;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.History;
using Tekla.Structures.Model.UI;

namespace IxleVia
{
    /// <summary>
    /// Holds the inputs for one export run (job, company, server, export mode) and its results. The
    /// result properties are only meaningful after ExportTeklaModel has run, and each run resets
    /// the connection sets, the warning list and the confirmation state.
    /// </summary>
    public class Export
    {
        public Model model = new Model();
        public bool isExportSuccessful;
        string errorMessage = string.Empty;
        public string sCompanyId = string.Empty;
        public string sJobId = string.Empty;
        public string sVelnotoServer = string.Empty;
        public string exportedFilePath = string.Empty;
        public string modalName = string.Empty;
        /// <summary>
        /// Read once when the instance is created and written into the SessionData block of every
        /// file this instance produces.
        /// </summary>
        public string TeklaVersion = TeklaStructuresInfo.GetCurrentProgramVersion();
        /// <summary>
        /// Selects how parts are gathered: 1 takes only revised or re-engineer Velnoto connections,
        /// 0 takes everything selected plus connection parts, and any other value makes
        /// ExportTeklaModel return before writing anything, without setting an error message.
        /// </summary>
        public int whatExport;
        /// <summary>
        /// Uppercase GUID strings of Velnoto connections flagged VelnotoRevised. When a connection
        /// is also found to need re-engineering, its GUID moves to reEngineerConn and is removed
        /// here, so in the code shown a GUID ends up in at most one of the two sets.
        /// </summary>
        internal HashSet<string> revisedConn = new HashSet<string>();
        /// <summary>
        /// Uppercase GUID strings of Velnoto connections where a secondary part has
        /// VelnotoReengineer1 or VelnotoReengineer2 set to 1 at the end that points to that
        /// connection.
        /// </summary>
        internal HashSet<string> reEngineerConn = new HashSet<string>();

        /// <summary>
        /// Both stamps come from ModelHistory.GetCurrentModificationStamp and are only refreshed
        /// when the run reaches the end of the part loop.
        /// </summary>
        public int localStamp;
        public int serverStamp;
        /// <summary>
        /// Copied from the model info at the end of a completed run, together with the model name.
        /// </summary>
        public double northDirection;

        /// <summary>
        /// Replaced with a fresh list at the start of each run. On the normal path it is swapped
        /// for the list of per-part failures; on an aborted run it holds the exception text
        /// instead.
        /// </summary>
        public List<string> PerObjectErrors { get; private set; }
        public List<string> ExportWarnings { get; private set; }
        /// <summary>
        /// Set when at least one exported beam has an end job override that the user may run;
        /// ConfirmationMessage then holds the question to show before continuing.
        /// </summary>
        public bool RequiresUserConfirmation { get; private set; }
        public string ConfirmationMessage { get; private set; }

        public bool ExportSuccessful
        {
            get
            {
                return isExportSuccessful;
            }
        }

        public string ExportedFilePath
        {
            get
            {
                return exportedFilePath;
            }
        }

        public string ModelName
        {
            get
            {
                return modalName;
            }
        }

        public int LocalStamp
        {
            get
            {
                return localStamp;
            }
        }

        public int ServerStamp
        {
            get
            {
                return serverStamp;
            }
        }

        public double NorthDirection
        {
            get
            {
                return northDirection;
            }
        }


        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
        }

        /// <summary>
        /// Reset at the start of each export and set by CreateTPartForBeam when a beam end names a
        /// job id missing from CompanyJobDetails.jobs. It is read only after every part has been
        /// written, to choose which warning to raise.
        /// </summary>
        bool JobNotAllowed = false;


        /// <summary>
        /// Runs one full export. The order matters: gather parts, validate the count and the
        /// catalog, open the JSON file, write the parts, then record model info and warnings.
        /// backgroundWorkerUpload may be null, in which case no progress is reported.
        /// </summary>
        public void ExportTeklaModel(BackgroundWorker backgroundWorkerUpload)
        {
            // Cleared so that the connection sets describe only the selection handled in this run.
            revisedConn.Clear();
            reEngineerConn.Clear();
            PerObjectErrors = new List<string>();
            ExportWarnings = new List<string>();
            RequiresUserConfirmation = false;
            ConfirmationMessage = string.Empty;

            // GUIDs of beams with an allowed job override on at least one end. It is a set, so a
            // beam with overrides on both ends counts once.
            HashSet<string> BeamsjobOverride = new HashSet<string>();
            JsonFile theFile = null;
            Model M = new Model();
            // With no live Tekla connection the method returns with a message before the work
            // plane is touched, so there is nothing to restore.
            if (!M.GetConnectionStatus())
            {
                errorMessage = "Please open the model in Tekla.";
                return;
            }
            // Saved so that the early returns, the normal path and the finally block can all put
            // the user's plane back.
            TransformationPlane tempCutPlane = M.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            try
            {
                JobNotAllowed = false;
                // A default-constructed TransformationPlane is the global plane in the Tekla API,
                // so every coordinate read below is global.
                TransformationPlane transformationPlane = new TransformationPlane();
                M.GetWorkPlaneHandler().SetCurrentTransformationPlane(transformationPlane);

                // The selection is read once and iterated several times; each pass calls Reset
                // first so it starts from the first object again.
                ModelObjectEnumerator selectedItems = new Tekla.Structures.Model.UI.ModelObjectSelector().GetSelectedObjects();
                Dictionary<int, ModelObject> selectedParts = new Dictionary<int, ModelObject>();

                // Build selectedParts based on whatExport
                if (whatExport == 1) // Reengineer
                {
                    // Re-engineer mode looks only at selected Velnoto connections, so directly
                    // selected beams or plates are not added unless one of these connections pulls
                    // them in.
                    selectedItems.Reset();
                    foreach (ModelObject MO in selectedItems)
                    {
                        if (MO is Tekla.Structures.Model.Connection con)
                        {
                            if (con.Name == "VelnotoConnection")
                            {
                                checkRevisedConn(con, ref selectedParts);
                            }
                        }
                    }
                }
                else if (whatExport == 0) // Send All
                {
                    // First pass of Send All: Velnoto connections add their parts through
                    // checkAllConn, and selected beams and contour plates are added directly,
                    // keyed by ID so duplicates are skipped.
                    selectedItems.Reset();
                    foreach (ModelObject MO in selectedItems)
                    {
                        if (MO is Tekla.Structures.Model.Connection con)
                        {
                            if (con.Name == "VelnotoConnection")
                            {
                                checkAllConn(con, ref selectedParts);
                            }
                        }
                        else if (MO is Beam || MO is ContourPlate)
                        {
                            if (!selectedParts.ContainsKey(MO.Identifier.ID))
                                selectedParts.Add(MO.Identifier.ID, MO);
                        }
                    }
                    // The second pass must follow the first, because checkBeam only adds a
                    // connection's secondaries when that connection's primary part is already in
                    // selectedParts. It walks only the original selection, not parts added during
                    // this pass.
                    selectedItems.Reset();
                    foreach (ModelObject MO in selectedItems)
                    {
                        if (MO is Beam b)
                        {
                            checkBeam(b, M, ref selectedParts);
                        }
                    }
                }
                else
                {
                    // Unexpected value => revert
                    M.GetWorkPlaneHandler().SetCurrentTransformationPlane(tempCutPlane);
                    return;
                }

                //-----------------------------
                // Prepare to write JSON
                //-----------------------------
                string ms = DateTime.Now.ToString("yyMMddHHmmss");
                string fileName = string.Format("export_{0}_{1}.json",
                    sJobId.PadLeft(8, '_'),
                    ms);

                exportedFilePath = Path.Combine(Path.GetTempPath(), fileName);

                // Must have at least 2 Beam/ContourPlate
                int ns = 0;
                foreach (KeyValuePair<int, ModelObject> selected in selectedParts)
                {
                    if (selected.Value is Beam || selected.Value is ContourPlate)
                    {
                        ns++;
                    }

                    if (ns >= 2) break;
                }

                if (ns < 2)
                {
                    // Fewer than two exportable parts ends the run with a resource message; no
                    // file has been created yet.
                    errorMessage = Properties.Resources.NotEnoughPartsSelected;
                    // Restore transform
                    M.GetWorkPlaneHandler().SetCurrentTransformationPlane(tempCutPlane);
                    return;
                }

                // Determine environment 
                string environment = string.Empty;
                // The environment comes first from the model's TeklaStructuresModel.xml, and then
                // from the XS_AD_ENVIRONMENT advanced option if the file is missing or gives an
                // empty value.
                string profdb = string.Empty;
                string modelPathFile = M.GetInfo().ModelPath + "\\TeklaStructuresModel.xml";

                if (File.Exists(modelPathFile))
                {
                    XmlDocument xmlDocStructuresModel = new XmlDocument();
                    xmlDocStructuresModel.Load(modelPathFile);
                    XmlNodeList envNodes = xmlDocStructuresModel.GetElementsByTagName("Environment");
                    if (envNodes.Count > 0)
                    {
                        // Takes the text of the first child node of the first Environment element.
                        environment = envNodes[0].ChildNodes.Item(0).InnerText.Trim();
                    }
                }
                if (string.IsNullOrEmpty(environment))
                {
                    TeklaStructuresSettings.GetAdvancedOption("XS_AD_ENVIRONMENT", ref environment);
                }
                // XS_PROFDB is read for every environment but is only consulted in the usa branch.
                TeklaStructuresSettings.GetAdvancedOption("XS_PROFDB", ref profdb);

                // Lowercased so the comparisons below match regardless of how the setting is
                // cased.
                environment = environment.ToLower();
                // Despite its name, this flag means "catalog matches the chosen preference" for
                // every environment. It starts true and any mismatch sets it false; environments
                // not listed below leave it true.
                bool IsOnImperial = true;
                // Only read when XS_PROFDB names neither an Imperial nor a Metric catalog.
                bool bImperial = false;

                if (environment == "usa")
                {
                    // e.g. "...Imperial..." or "...Metric..."
                    if (!string.IsNullOrEmpty(profdb) && (profdb.Contains("Imperial") || profdb.Contains("Metric")))
                    {
                        if (profdb.Contains("Imperial") && CompanyJobDetails.selectedEnvironment != "ASTM Imperial")
                        {
                            IsOnImperial = false;
                        }
                        else if (profdb.Contains("Metric")
                            && CompanyJobDetails.selectedEnvironment != "ASTM Metric"
                            && CompanyJobDetails.selectedEnvironment != "CISC")
                        {
                            IsOnImperial = false;
                        }
                    }
                    else
                    {
                        // Fallback when the catalog name gives no hint: the XS_IMPERIAL advanced
                        // option decides whether "ASTM Imperial" or "ASTM Metric" is required.
                        TeklaStructuresSettings.GetAdvancedOption("XS_IMPERIAL", ref bImperial);
                        if (bImperial)
                        {
                            if (CompanyJobDetails.selectedEnvironment != "ASTM Imperial")
                                IsOnImperial = false;
                        }
                        else
                        {
                            if (CompanyJobDetails.selectedEnvironment != "ASTM Metric")
                                IsOnImperial = false;
                        }
                    }
                }
                else if (environment == "canada")
                {
                    // In the canada environment each selected beam's profile is looked up in the
                    // catalog. A profile carrying a user parameter named "CISC" requires the
                    // "CISC" or "ASTM Metric" preference, and profiles without that parameter do
                    // not affect the result.
                    LibraryProfileItem xsLibraryProfileItem = new LibraryProfileItem();
                    foreach (KeyValuePair<int, ModelObject> selected in selectedParts)
                    {
                        if (selected.Value is Beam xsBeam)
                        {
                            if (xsLibraryProfileItem.Select(xsBeam.Profile.ProfileString))
                            {
                                foreach (ProfileItemParameter userDefined in xsLibraryProfileItem.aProfileItemUserParameters)
                                {
                                    if (userDefined.Property == "CISC")
                                    {
                                        if (CompanyJobDetails.selectedEnvironment != "CISC"
                                            && CompanyJobDetails.selectedEnvironment != "ASTM Metric")
                                        {
                                            IsOnImperial = false;
                                        }
                                        // Only the first CISC parameter of a profile is examined.
                                        // The outer loop still continues, so any one mismatching
                                        // beam keeps the flag false.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (environment == "spain" || environment == "germany" || environment == "europe"
                         || environment == "italy" || environment == "construsofteuropean" || environment == "middle_east")
                {
                    if (CompanyJobDetails.selectedEnvironment != "European Standard")
                    {
                        IsOnImperial = false;
                    }
                }
                else if (environment == "uk")
                {
                    if (CompanyJobDetails.selectedEnvironment != "European Standard")
                    {
                        IsOnImperial = false;
                    }
                }

                // A mismatch aborts before any JSON is written and names the chosen preference in
                // the message.
                if (!IsOnImperial)
                {
                    errorMessage = string.Format(
                        "{0} preference on Basic Information page does not match profile catalog in Tekla model. Please update Profile Catalog preference to match and try again.",
                        CompanyJobDetails.selectedEnvironment
                    );
                    M.GetWorkPlaneHandler().SetCurrentTransformationPlane(tempCutPlane);
                    return;
                }

                //  -----------------------------
                //  Write the JSON data
                //  -----------------------------
                int nTotalObjectCount = selectedParts.Count;
                // GUIDs of Boolean children created by Velnoto connections on the selected parts.
                // They are passed to the create methods as connBool, so cuts made by those
                // connections do not mark a part as having its own cuts.
                List<string> allBooleanGuids = new List<string>();
                // IDs of the selected beams and plates. The create methods use this list to skip
                // secondary parts that are exported anyway when collecting listConnectedIds.
                List<int> selectedIds = new List<int>();

                foreach (KeyValuePair<int, ModelObject> kvp in selectedParts)
                {
                    if (kvp.Value is Beam || kvp.Value is ContourPlate)
                    {
                        Part part = (Part)kvp.Value;
                        selectedIds.Add(part.Identifier.ID);

                        int hasConnections = -1;
                        // Components are only enumerated when the HAS_CONNECTIONS report property
                        // can be read and is positive.
                        if (part.GetReportProperty("HAS_CONNECTIONS", ref hasConnections)
                            && hasConnections > 0)
                        {
                            foreach (object objComp in part.GetComponents())
                            {
                                if (objComp is Tekla.Structures.Model.Connection con)
                                {
                                    if (con.Name == "GarleRix")
                                    {
                                        nTotalObjectCount++;
                                    }
                                    else if (con.Name == "VelnotoConnection")
                                    {
                                        ModelObjectEnumerator moEnum = con.GetChildren();
                                        while (moEnum.MoveNext())
                                        {
                                            if (moEnum.Current is Tekla.Structures.Model.Boolean)
                                            {
                                                allBooleanGuids.Add(moEnum.Current.Identifier.GUID.ToString().ToUpper());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The file is opened and the SessionData block written before any part. Because of
                // the two-part check above, selectedParts is non-empty at this point.
                if (!selectedParts.Count.Equals(0))
                {
                    theFile = new JsonFile(exportedFilePath);
                    theFile.StartFileObject();
                    theFile.StartObject("SessionData");
                    theFile.WriteValue("JobId", sJobId);
                    theFile.WriteValue("CompanyId", sCompanyId);
                    theFile.WriteValue("VelnotoServer", sVelnotoServer);
                    theFile.WriteValue("TeklaVersion", TeklaVersion);
                    theFile.WriteValue("ModelName", M.GetInfo().ModelName);
                    theFile.EndObject();

                    // The Parts array is left open here. Every TPart writes into it, and the
                    // finally block calls EndJson and Close on the file.
                    theFile.StartArray("Parts");
                }

                // GUIDs already written, so that a part reached twice is emitted only once.
                List<string> Guids = new List<string>();
                List<string> perObjectErrors = new List<string>();

                // Keep only parts we can actually export
                List<ModelObject> exportables = selectedParts.Values
                    .Where(v => v is Beam || v is ContourPlate)
                    .ToList();

                int totalExportables = exportables.Count;
                int processed = 0;

                foreach (ModelObject v in exportables)
                {
                    processed++;

                    // Percent complete (guard against div-by-zero)
                    int pct = totalExportables > 0 ? (processed * 100) / totalExportables : 100;

                    try
                    {
                        // UI progress (safe to ignore if backgroundWorkerUpload is null)
                        if (backgroundWorkerUpload != null)
                        {
                            // Progress is reported before each part is processed, and exceptions
                            // from the worker are swallowed so that UI trouble cannot stop the
                            // export.
                            try { backgroundWorkerUpload.ReportProgress(pct, processed); }
                            catch { /* ignore UI errors */ }
                        }

                        CoordinateSystem coordinateSystem = v.GetCoordinateSystem();
                        // Phase 1 is only the starting value; GetPhase replaces it through its out
                        // parameter.
                        Phase phase = new Phase(1);
                        v.GetPhase(out phase);

                        TPart part = null;
                        if (v is Beam beam)
                            part = CreateTPartForBeam(M, beam, coordinateSystem, phase, allBooleanGuids, selectedIds, BeamsjobOverride);
                        else if (v is ContourPlate cp)
                            part = CreateTPartForContourPlate(M, cp, coordinateSystem, phase, allBooleanGuids, selectedIds);
                        else
                        {
                            // Defensive: should never hit because of the filter above
                            Console.WriteLine($"{v.Identifier} ({Properties.Resources.NotExportedMessage1}{M.GetGUIDByIdentifier(v.Identifier).ToUpperInvariant()}) {v.GetType()}");
                            continue;
                        }

                        // A null TPart or a GUID already written is skipped.
                        if (part != null && !Guids.Contains(part.GUID))
                        {
                            part.WriteJson(theFile);
                            Guids.Add(part.GUID);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Keep going – collect an error but don’t abort
                        string id = (v != null) ? v.Identifier.ID.ToString() : "Unknown";
                        string tname = (v != null) ? v.GetType().Name : "Unknown";
                        string msg = string.Format("Failed exporting part ID {0} ({1}): {2}", id, tname, ex.ToString());
                        perObjectErrors.Add(msg);
                    }
                }


                // Restored before reading model info; the finally block restores it again, which
                // is harmless.
                M.GetWorkPlaneHandler().SetCurrentTransformationPlane(tempCutPlane);

                // Keep track of the model
                modalName = M.GetInfo().ModelName;
                northDirection = M.GetInfo().NorthDirection;
                // Model name, north direction and modification stamps are captured only after
                // every part has been processed, so callers can tie the file to this model state.
                ModificationStamp modificationStamp = ModelHistory.GetCurrentModificationStamp();
                localStamp = modificationStamp.LocalStamp;
                serverStamp = modificationStamp.ServerStamp;

                // Set even if some parts failed; those failures are reported separately through
                // PerObjectErrors.
                isExportSuccessful = true;

                // Four outcomes. A disallowed override together with allowed overrides gives the
                // combined warning and asks for confirmation. A disallowed override alone gives a
                // warning without confirmation. Allowed overrides alone ask for confirmation.
                // Neither adds nothing.
                if (JobNotAllowed && BeamsjobOverride.Count > 0)
                {
                    string message = "There is a Job Override UDA set that you do not have permissions to run.\r\nVelnoto will not include that joint when engineering the selected joints.\n\nOne or more of the beams sent has at some end a Job Preference override that will be used in place of what you entered on button 1.\n\nContinue?";
                    RequiresUserConfirmation = true;
                    ConfirmationMessage = message;
                    ExportWarnings.Add(message);
                }
                else if (JobNotAllowed && BeamsjobOverride.Count == 0)
                {
                    string message = "There is a Job Override UDA set that you do not have permissions to run.\r\nVelnoto will not include that joint when engineering the selected joints.";
                    ExportWarnings.Add(message);
                }
                else if (!JobNotAllowed && BeamsjobOverride.Count > 0)
                {
                    string message = "One or more of the beams sent has at some end a Job Preference override that will be used in place of what you entered on button 1.\n\nContinue?";
                    RequiresUserConfirmation = true;
                    ConfirmationMessage = message;
                    ExportWarnings.Add(message);
                }

                // On the normal path, the per-part failures gathered above become the public list.
                PerObjectErrors = perObjectErrors;

                return;
            }
            catch (Exception ex)
            {
                // Any exception outside the per-part try aborts the run. isExportSuccessful is
                // left unchanged and the exception text goes into PerObjectErrors.
                errorMessage = ex.Message + ":\n" + ex.Source;
                PerObjectErrors.Add(ex.ToString());
                return;
            }
            finally
            {
                // Always revert
                try
                {
                    M.GetWorkPlaneHandler().SetCurrentTransformationPlane(tempCutPlane);
                }
                catch { }
                if (theFile != null)
                {
                    try
                    {
                        theFile.EndJson();
                        theFile.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Builds the TPart for one beam. It sets identity, a cut flag, a geometry frame with two
        /// end points, per-end offsets against OrigBeam's line, per-end UDA values and connection
        /// state, and the ids of connected parts outside the selection. It can also set
        /// JobNotAllowed and add to BeamsjobOverride.
        /// </summary>
        private TPart CreateTPartForBeam(
            Model M,
            Beam beam,
            CoordinateSystem coords,
            Phase phase,
            List<string> connBool,
            List<int> SelectedIDs,
            HashSet<string> BeamsjobOverride)
        {
            // A null beam yields null, and the caller then writes nothing for it.
            if (beam == null) return null;

            TPart tPart = new TPart("Beam");
            Tuple<Point, Point> origLine = null;

            beam.Identifier.ID = beam.Identifier.ID;
            // The uppercase GUID is the key the caller uses to avoid writing the same part twice.
            tPart.GUID = M.GetGUIDByIdentifier(beam.Identifier).ToUpperInvariant();
            tPart.Material = beam.Material != null ? beam.Material.MaterialString : string.Empty;
            tPart.Name = beam.Name ?? string.Empty;
            tPart.PartProfile = (beam.Profile != null) ? beam.Profile.ProfileString : string.Empty;
            tPart.PartID = beam.Identifier.ID;

            // Check for cuts
            {
                // The beam counts as having cuts when any Boolean child does not come from a
                // Velnoto connection. The first such child is enough to stop the scan.
                ModelObjectEnumerator bcEnum = beam.GetChildren();
                while (bcEnum.MoveNext())
                {
                    if (bcEnum.Current is Tekla.Structures.Model.Boolean)
                    {
                        if (!connBool.Contains(bcEnum.Current.Identifier.GUID.ToString().ToUpper()))
                        {
                            tPart.bPartHasCuts = true;
                            break;
                        }
                    }
                }
            }

            // Shear stud count
            int nShearStuds = 0;
            // When the USERDEFINED.SHEARSTUDS report property cannot be read, the stud count is
            // exported as 0.
            if (beam.GetReportProperty("USERDEFINED.SHEARSTUDS", ref nShearStuds))
            {
                tPart.iShearStuds = nShearStuds;
            }
            else
            {
                tPart.iShearStuds = 0;
            }

            // Beam-end objects
            tPart.cEnd1 = new TEnd();
            tPart.cEnd2 = new TEnd();
            TEnd sEnd = tPart.cEnd1;
            TEnd eEnd = tPart.cEnd2;

            bool flipped = false;

            // Special case: Column or Brace col flipping
            if ((IsColumnType(beam)) && coords.AxisX.Z < 0)
            {
                coords.Origin = coords.Origin + coords.AxisX;
                coords.AxisX = -1 * coords.AxisX;

                sEnd = tPart.cEnd2;
                eEnd = tPart.cEnd1;
                flipped = true;
            }

            // If it’s a column, embed, v-brace, or “plate column”, do the simpler approach
            if (IsColumnType(beam) || IsVBraceType(beam) || IsEmbedBeamType(beam) || IsPlateColumnType(beam))
            {
                tPart.PositionRotation = beam.Position.Rotation.ToString();
                tPart.CoordinateSystemOrigin.Set(coords.Origin);
                tPart.CoordinateSystemAxisX.Set(coords.AxisX);
                tPart.CoordinateSystemAxisY.Set(coords.AxisY);
                tPart.cEnd1.cPoint = tPart.CoordinateSystemOrigin;
                tPart.cEnd2.cPoint = tPart.CoordinateSystemOrigin + tPart.CoordinateSystemAxisX;
                tPart.PositionDepth = "MIDDLE";

                // Evaluate original endpoints offsets
                origLine = OrigBeam(beam, flipped, false);
            }
            else
            {
                // More complex logic for “origin” if the part is standard steel shapes
                BeamType beamType = GetBeamType(beam);
                if (beamType == BeamType.C)
                {
                    // A channel whose Y axis points down is turned over so that Y points up. X is
                    // reversed and the origin moved to the other end, and the part is marked as
                    // flipped.
                    if (coords.AxisY.Z < 0)
                    {
                        coords.AxisY = coords.AxisY * -1;
                        coords.Origin = coords.Origin + coords.AxisX;
                        coords.AxisX = coords.AxisX * -1;
                        tPart.bFlipped = true;
                    }
                    Vector normVec = coords.AxisY.Cross(coords.AxisX);
                    normVec.Normalize();
                    double beamFlangeThickness = 0.0;
                    beam.GetReportProperty("PROFILE.WIDTH", ref beamFlangeThickness);
                    double beamWebThickness = 0.0;
                    beam.GetReportProperty("PROFILE.WEB_THICKNESS", ref beamWebThickness);
                    // The origin moves half the difference between flange width and web thickness
                    // along the Y×X normal. For example, width 100 and web 10 give a shift of 45.
                    double nTotalThickness = (beamFlangeThickness - beamWebThickness) * 0.5;
                    coords.Origin = coords.Origin + (nTotalThickness * normVec);
                }

                tPart.CoordinateSystemOrigin.Set(coords.Origin);
                tPart.CoordinateSystemAxisX.Set(coords.AxisX);
                tPart.CoordinateSystemAxisY.Set(coords.AxisY);

                // Calculate vector from centerline to beam base
                double height = 0;
                beam.GetReportProperty("PROFILE.HEIGHT", ref height);

                Vector translationVector;
                // HSS shift rules. If Y is vertical, use half the height along Y. If Y is
                // horizontal, use half the width along X×Y. Otherwise apply the rotated-section
                // test below.
                if (beamType == BeamType.HSS)
                {
                    // Heuristics for HSS shapes
                    if (Math.Abs(coords.AxisY.X) == 0 && Math.Abs(coords.AxisY.Y) == 0)
                    {
                        translationVector = 0.5 * height * coords.AxisY.GetNormal();
                    }
                    else if (Math.Abs(coords.AxisY.Z) == 0)
                    {
                        double width = 0;
                        beam.GetReportProperty("PROFILE.WIDTH", ref width);
                        translationVector = 0.5 * width * coords.AxisX.Cross(coords.AxisY).GetNormal();
                    }
                    else
                    {
                        double width = 0;
                        beam.GetReportProperty("PROFILE.WIDTH", ref width);
                        // Rotated section: pick the side facing up
                        Vector normTest = coords.AxisX.Cross(coords.AxisY).GetNormal() * (width * 0.5);
                        Vector nextSafe = coords.AxisY.GetNormal() * (height * 0.5);
                        Vector leftSafe = new Vector(nextSafe + normTest);
                        Vector rightSafe = new Vector(nextSafe + (-1 * normTest));
                        Vector rightOrDown = coords.AxisX.Cross(new Vector(0, 0, 1));
                        // rightOrDown is horizontal and perpendicular to the beam axis. If the two
                        // candidate corners, half the height along Y plus or minus half the width
                        // across, lie on opposite sides of it, half the height along Y is used;
                        // otherwise half the width across is used.
                        if ((rightOrDown.Dot(leftSafe) * rightOrDown.Dot(rightSafe)) < 0)
                        {
                            translationVector = nextSafe;
                        }
                        else
                        {
                            translationVector = normTest;
                        }
                    }
                }
                else
                {
                    // Any non-HSS profile shifts by half the height along Y. For example, height
                    // 300 with AxisY (0,0,1) gives (0,0,150).
                    translationVector = 0.5 * height * coords.AxisY.GetNormal();
                }

                // The shift is forced to point up or level, so a section with Y pointing down
                // still moves upward by the same amount.
                if (translationVector.Z < 0)
                {
                    translationVector = -1 * translationVector;
                }

                // The end points are the shifted origin and the shifted origin plus AxisX, so the
                // line keeps the beam's length and direction.
                tPart.cEnd1.cPoint.Set(coords.Origin + translationVector);
                tPart.cEnd2.cPoint.Set(coords.Origin + translationVector + coords.AxisX);

                // OrigBeam repeats the same shift on a fresh copy of the beam, so both lines are
                // built by the same rules.
                origLine = OrigBeam(beam, false, true);
            }

            // If we have original endpoints, calculate offsets for each end
            if (origLine != null)
            {
                // Start end
                sEnd.dend_offset_dx = Math.Round(origLine.Item1.X - tPart.cEnd1.cPoint.X, 2);
                sEnd.dend_offset_dy = Math.Round(origLine.Item1.Y - tPart.cEnd1.cPoint.Y, 2);
                sEnd.dend_offset_dz = Math.Round(origLine.Item1.Z - tPart.cEnd1.cPoint.Z, 2);
            }

            // Start end UDAs
            beam.GetReportProperty("START_MOMENT_CONN", ref sEnd.sMomentConnected);
            beam.GetUserProperty("shear1", ref sEnd.dVShearLoad);
            beam.GetUserProperty("shearZ1", ref sEnd.dHShearLoad);
            beam.GetUserProperty("axial1", ref sEnd.dAxialTLoad);
            beam.GetUserProperty("axialcomp1", ref sEnd.dAxialCLoad);
            beam.GetUserProperty("moment1", ref sEnd.dMomentXXLoad);
            beam.GetUserProperty("momentY1", ref sEnd.dMomentYYLoad);
            beam.GetUserProperty("VelnotoLLMoment1", ref sEnd.dMomentLiveLoad);
            beam.GetUserProperty("VelnotoDLMoment1", ref sEnd.dMomentDeadLoad);
            beam.GetUserProperty("VelnotoColumnPrLoad1", ref sEnd.dColumnPrLoad);
            beam.GetUserProperty("VelnotoFatigueL1", ref sEnd.dFatigueLoad);
            beam.GetUserProperty("torsion1", ref sEnd.dTorsionLoad);
            beam.GetUserProperty("VelnotoJobId1", ref sEnd.sjobId);

            string jobName = string.Empty;
            beam.GetUserProperty("VelnotoJobName1", ref jobName);
            // The job id only counts when a job name is also stored for that end; otherwise it is
            // blanked, and the override checks further down ignore the end.
            if (string.IsNullOrEmpty(jobName))
            {
                sEnd.sjobId = string.Empty;
            }

            string udlCodeValue = string.Empty;
            // The UDL code is parsed with the invariant culture and becomes -1 when the text is
            // not a number. A missing or blank UDA leaves the field untouched.
            if (beam.GetUserProperty("UDL_CODE_VALUE1", ref udlCodeValue)
                && !string.IsNullOrWhiteSpace(udlCodeValue))
            {
                if (!double.TryParse(udlCodeValue, NumberStyles.Any, CultureInfo.InvariantCulture, out sEnd.udlcode))
                    sEnd.udlcode = -1;
            }

            int intValue = -1;
            // 0 maps to NEAR and 1 to FAR; any other value, or a failed read, leaves
            // sShearPlatePosition as it was.
            if (beam.GetUserProperty("VelnotoSPSide1", ref intValue))
            {
                if (intValue == 0)
                {
                    sEnd.sShearPlatePosition = "NEAR";
                }
                else if (intValue == 1)
                {
                    sEnd.sShearPlatePosition = "FAR";
                }
            }

            intValue = 0;
            // A non-zero Qconnect_end1 marks end 1 as not to be connected.
            if (beam.GetUserProperty("Qconnect_end1", ref intValue) && intValue != 0)
            {
                sEnd.bConnectEnd = false;
            }

            intValue = 0;
            // The top-of-column flag is set only when the UDA is read and equals 0.
            if (beam.GetUserProperty("qnecttopofcolumn1", ref intValue) && intValue == 0)
            {
                sEnd.bTopOfColumn = true;
            }

            intValue = -1;
            // 0, 1 and 2 map to both, near and far; any other value or a failed read gives an
            // empty string.
            if (beam.GetUserProperty("qnectdecksupport1", ref intValue))
            {
                switch (intValue)
                {
                    case 0:
                        sEnd.sDeckSupport = "both";
                        break;
                    case 1:
                        sEnd.sDeckSupport = "near";
                        break;
                    case 2:
                        sEnd.sDeckSupport = "far";
                        break;
                    default:
                        sEnd.sDeckSupport = string.Empty;
                        break;
                }
            }
            else
            {
                sEnd.sDeckSupport = string.Empty;
            }

            intValue = -1;
            // Codes 0 to 12 select a named connection type; other codes or a missing UDA give an
            // empty string.
            if (beam.GetUserProperty("ConnectionType1", ref intValue))
            {
                switch (intValue)
                {
                    case 0: sEnd.sConnectionType = "Shear Plate"; break;
                    case 1: sEnd.sConnectionType = "Extended Shear Plate"; break;
                    case 2: sEnd.sConnectionType = "Full Depth Shear Plate"; break;
                    case 3: sEnd.sConnectionType = "Double Angles Bolted Bolted"; break;
                    case 4: sEnd.sConnectionType = "Double Angles Welded Bolted"; break;
                    case 5: sEnd.sConnectionType = "Double Angles Bolted Welded"; break;
                    case 6: sEnd.sConnectionType = "Single Angle Bolted Bolted"; break;
                    case 7: sEnd.sConnectionType = "Single Angle Welded Bolted"; break;
                    case 8: sEnd.sConnectionType = "Single Angle Bolted Welded"; break;
                    case 9: sEnd.sConnectionType = "Extended Full Depth Shear Plate"; break;
                    case 10: sEnd.sConnectionType = "Full Depth Shear Plate with Backside Stiffener"; break;
                    case 11: sEnd.sConnectionType = "Extended Full Depth Shear Plate with Backside Stiffener"; break;
                    case 12: sEnd.sConnectionType = "End Plate"; break;
                    default: sEnd.sConnectionType = string.Empty; break;
                }
            }
            else
            {
                sEnd.sConnectionType = string.Empty;
            }

            // The current connection type is copied as stored, without mapping.
            beam.GetUserProperty("Velnoto1ConnType", ref sEnd.sCurrentConnectionType);

            intValue = -1;
            // The end skew cut and the cope skew cut use the same 0 to 2 code table; unknown codes
            // or missing UDAs give an empty string.
            if (beam.GetUserProperty("QEnd_skew_cut1", ref intValue))
            {
                switch (intValue)
                {
                    case 0: sEnd.sEndSkewCut = "SquareToFiller"; break;
                    case 1: sEnd.sEndSkewCut = "FollowMainBeforeWeb"; break;
                    case 2: sEnd.sEndSkewCut = "FollowMain"; break;
                    default: sEnd.sEndSkewCut = string.Empty; break;
                }
            }
            else
            {
                sEnd.sEndSkewCut = string.Empty;
            }

            intValue = -1;
            if (beam.GetUserProperty("QCope_skew_cut1", ref intValue))
            {
                switch (intValue)
                {
                    case 0: sEnd.sCopeSkewCut = "SquareToFiller"; break;
                    case 1: sEnd.sCopeSkewCut = "FollowMainBeforeWeb"; break;
                    case 2: sEnd.sCopeSkewCut = "FollowMain"; break;
                    default: sEnd.sCopeSkewCut = string.Empty; break;
                }
            }
            else
            {
                sEnd.sCopeSkewCut = string.Empty;
            }

            intValue = 0;
            string prevJobName = string.Empty;
            // When both previous-preference UDAs can be read and the previous job name is
            // non-empty, the end is marked to reuse the previous preference and its job id is
            // cleared, so it is not treated as an override.
            if (beam.GetUserProperty("VelnotoPrevPref1", ref intValue)
                && beam.GetUserProperty("VelnotoPrevJobName1", ref prevJobName)
                && !string.IsNullOrEmpty(prevJobName))
            {
                sEnd.bUsePreviousPref = 1;
                sEnd.sjobId = string.Empty;
            }

            // End 2 offsets are measured the same way, against the copy's second point and cEnd2.
            if (origLine != null)
            {
                // End end
                eEnd.dend_offset_dx = Math.Round(origLine.Item2.X - tPart.cEnd2.cPoint.X, 2);
                eEnd.dend_offset_dy = Math.Round(origLine.Item2.Y - tPart.cEnd2.cPoint.Y, 2);
                eEnd.dend_offset_dz = Math.Round(origLine.Item2.Z - tPart.cEnd2.cPoint.Z, 2);
            }

            // End 2 properties mirror the end 1 block above, using suffix 2.
            beam.GetReportProperty("END_MOMENT_CONN", ref eEnd.sMomentConnected);
            beam.GetUserProperty("shear2", ref eEnd.dVShearLoad);
            beam.GetUserProperty("shearZ2", ref eEnd.dHShearLoad);
            beam.GetUserProperty("axial2", ref eEnd.dAxialTLoad);
            beam.GetUserProperty("axialcomp2", ref eEnd.dAxialCLoad);
            beam.GetUserProperty("moment2", ref eEnd.dMomentXXLoad);
            beam.GetUserProperty("momentY2", ref eEnd.dMomentYYLoad);
            beam.GetUserProperty("VelnotoLLMoment2", ref eEnd.dMomentLiveLoad);
            beam.GetUserProperty("VelnotoDLMoment2", ref eEnd.dMomentDeadLoad);
            beam.GetUserProperty("VelnotoColumnPrLoad2", ref eEnd.dColumnPrLoad);
            beam.GetUserProperty("VelnotoFatigueL2", ref eEnd.dFatigueLoad);
            beam.GetUserProperty("torsion2", ref eEnd.dTorsionLoad);
            beam.GetUserProperty("VelnotoJobId2", ref eEnd.sjobId);

            string jobName2 = string.Empty;
            beam.GetUserProperty("VelnotoJobName2", ref jobName2);
            if (string.IsNullOrEmpty(jobName2))
            {
                eEnd.sjobId = string.Empty;
            }

            udlCodeValue = string.Empty;
            if (beam.GetUserProperty("UDL_CODE_VALUE2", ref udlCodeValue)
                && !string.IsNullOrWhiteSpace(udlCodeValue))
            {
                if (!double.TryParse(udlCodeValue, NumberStyles.Any, CultureInfo.InvariantCulture, out eEnd.udlcode))
                    eEnd.udlcode = -1;
            }

            intValue = -1;
            if (beam.GetUserProperty("VelnotoSPSide2", ref intValue))
            {
                if (intValue == 0)
                {
                    eEnd.sShearPlatePosition = "NEAR";
                }
                else if (intValue == 1)
                {
                    eEnd.sShearPlatePosition = "FAR";
                }
            }

            intValue = 0;
            if (beam.GetUserProperty("Qconnect_end2", ref intValue) && intValue != 0)
            {
                eEnd.bConnectEnd = false;
            }

            intValue = 0;
            if (beam.GetUserProperty("qnecttopofcolumn2", ref intValue) && intValue == 0)
            {
                eEnd.bTopOfColumn = true;
            }

            intValue = -1;
            if (beam.GetUserProperty("qnectdecksupport2", ref intValue))
            {
                switch (intValue)
                {
                    case 0: eEnd.sDeckSupport = "both"; break;
                    case 1: eEnd.sDeckSupport = "near"; break;
                    case 2: eEnd.sDeckSupport = "far"; break;
                    default: eEnd.sDeckSupport = string.Empty; break;
                }
            }
            else
            {
                eEnd.sDeckSupport = string.Empty;
            }

            intValue = -1;
            if (beam.GetUserProperty("ConnectionType2", ref intValue))
            {
                switch (intValue)
                {
                    case 0: eEnd.sConnectionType = "Shear Plate"; break;
                    case 1: eEnd.sConnectionType = "Extended Shear Plate"; break;
                    case 2: eEnd.sConnectionType = "Full Depth Shear Plate"; break;
                    case 3: eEnd.sConnectionType = "Double Angles Bolted Bolted"; break;
                    case 4: eEnd.sConnectionType = "Double Angles Welded Bolted"; break;
                    case 5: eEnd.sConnectionType = "Double Angles Bolted Welded"; break;
                    case 6: eEnd.sConnectionType = "Single Angle Bolted Bolted"; break;
                    case 7: eEnd.sConnectionType = "Single Angle Welded Bolted"; break;
                    case 8: eEnd.sConnectionType = "Single Angle Bolted Welded"; break;
                    case 9: eEnd.sConnectionType = "Extended Full Depth Shear Plate"; break;
                    case 10: eEnd.sConnectionType = "Full Depth Shear Plate with Backside Stiffener"; break;
                    case 11: eEnd.sConnectionType = "Extended Full Depth Shear Plate with Backside Stiffener"; break;
                    case 12: eEnd.sConnectionType = "End Plate"; break;
                    default: eEnd.sConnectionType = string.Empty; break;
                }
            }
            else
            {
                eEnd.sConnectionType = string.Empty;
            }

            beam.GetUserProperty("Velnoto2ConnType", ref eEnd.sCurrentConnectionType);

            intValue = -1;
            if (beam.GetUserProperty("QEnd_skew_cut2", ref intValue))
            {
                switch (intValue)
                {
                    case 0: eEnd.sEndSkewCut = "SquareToFiller"; break;
                    case 1: eEnd.sEndSkewCut = "FollowMainBeforeWeb"; break;
                    case 2: eEnd.sEndSkewCut = "FollowMain"; break;
                    default: eEnd.sEndSkewCut = string.Empty; break;
                }
            }
            else
            {
                eEnd.sEndSkewCut = string.Empty;
            }

            intValue = -1;
            if (beam.GetUserProperty("QCope_skew_cut2", ref intValue))
            {
                switch (intValue)
                {
                    case 0: eEnd.sCopeSkewCut = "SquareToFiller"; break;
                    case 1: eEnd.sCopeSkewCut = "FollowMainBeforeWeb"; break;
                    case 2: eEnd.sCopeSkewCut = "FollowMain"; break;
                    default: eEnd.sCopeSkewCut = string.Empty; break;
                }
            }
            else
            {
                eEnd.sCopeSkewCut = string.Empty;
            }

            intValue = 0;
            prevJobName = string.Empty;
            if (beam.GetUserProperty("VelnotoPrevPref2", ref intValue)
                && beam.GetUserProperty("VelnotoPrevJobName2", ref prevJobName)
                && !string.IsNullOrEmpty(prevJobName))
            {
                eEnd.bUsePreviousPref = 1;
                eEnd.sjobId = string.Empty;
            }

            // The stored component GUID is always copied into sConnetionGuidetoCheck, while
            // sConnetionGuide is copied only when EndConnected.GetConnType returns a positive
            // value for that end.
            beam.GetUserProperty("Velnoto1CompGUID", ref sEnd.sConnetionGuidetoCheck);
            beam.GetUserProperty("Velnoto2CompGUID", ref eEnd.sConnetionGuidetoCheck);

            // End connectivity
            sEnd.iConnected = EndConnected.GetConnType(M, beam, 1, this);
            if (sEnd.iConnected > 0)
            {
                beam.GetUserProperty("Velnoto1CompGUID", ref sEnd.sConnetionGuide);
            }

            eEnd.iConnected = EndConnected.GetConnType(M, beam, 2, this);
            if (eEnd.iConnected > 0)
            {
                beam.GetUserProperty("Velnoto2CompGUID", ref eEnd.sConnetionGuide);
            }

            tPart.iPhaseNum = phase.PhaseNumber;

            // Spandrel, topping, galvanized, existing
            int nSpan = -1;
            if (beam.GetUserProperty("VelnotoSpandrel", ref nSpan))
            {
                tPart.bSpandrel = (nSpan == 1);
            }

            int nConcTopping = -1;
            if (beam.GetUserProperty("VelnotoConcTopp", ref nConcTopping))
            {
                tPart.biswithconcretetopping = (nConcTopping == 1);
            }

            int nGalvan = -1;
            if (beam.GetUserProperty("VelnotoGalvanized", ref nGalvan))
            {
                tPart.bisgalvanized = (nGalvan == 1);
            }

            int nExist = -1;
            if (beam.GetUserProperty("EXISTING", ref nExist))
            {
                // bisexisting is true when the EXISTING UDA reads 0; ContourPlate uses the same
                // rule.
                tPart.bisexisting = (nExist == 0);
            }

            beam.GetReportProperty("RADIUS", ref tPart.dRadius);

            // If either end uses a job override, record it
            if (!string.IsNullOrEmpty(sEnd.sjobId) && sEnd.sjobId != CompanyJobDetails.selectedJobId)
            {
                if (!CompanyJobDetails.jobs.ContainsKey(sEnd.sjobId))
                {
                    JobNotAllowed = true;
                }
                else
                {
                    BeamsjobOverride.Add(beam.Identifier.GUID.ToString().ToUpper());
                }
            }

            if (!string.IsNullOrEmpty(eEnd.sjobId) && eEnd.sjobId != CompanyJobDetails.selectedJobId)
            {
                if (!CompanyJobDetails.jobs.ContainsKey(eEnd.sjobId))
                {
                    JobNotAllowed = true;
                }
                else
                {
                    BeamsjobOverride.Add(beam.Identifier.GUID.ToString().ToUpper());
                }
            }

            // Connection components
            ModelObjectEnumerator connEnum = beam.GetComponents();
            while (connEnum.MoveNext())
            {
                if (connEnum.Current is Tekla.Structures.Model.Connection con)
                {
                    if ((con.Name == "VelnotoConnection"))
                    {
                        string conGuid = con.Identifier.GUID.ToString().ToUpper();
                        ArrayList secondaryObjs = con.GetSecondaryObjects();
                        foreach (ModelObject mo in secondaryObjs)
                        {
                            if (!SelectedIDs.Contains(mo.Identifier.ID))
                            {
                                string compGUID = string.Empty;
                                mo.GetUserProperty("Velnoto1CompGUID", ref compGUID);
                                if (!string.IsNullOrEmpty(compGUID) && compGUID == conGuid)
                                {
                                    string connectionId = string.Empty;
                                    mo.GetUserProperty("VelnotoConnectionId1", ref connectionId);
                                    if (!string.IsNullOrEmpty(connectionId))
                                    {
                                        tPart.listConnectedIds.Add(connectionId);
                                    }
                                }
                                else
                                {
                                    compGUID = string.Empty;
                                    mo.GetUserProperty("Velnoto2CompGUID", ref compGUID);
                                    if (!string.IsNullOrEmpty(compGUID) && compGUID == conGuid)
                                    {
                                        string connectionId = string.Empty;
                                        mo.GetUserProperty("VelnotoConnectionId2", ref connectionId);
                                        if (!string.IsNullOrEmpty(connectionId))
                                        {
                                            tPart.listConnectedIds.Add(connectionId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return tPart;
        }


        /// <summary>
        /// Builds the TPart for one contour plate. It sets identity, the cut flag, studs, the
        /// existing flag, the contour moved onto the coordinate origin, a fixed MIDDLE depth, the
        /// frame, and the ids of connected parts outside the selection. Unlike the beam path it
        /// reads no per-end data.
        /// </summary>
        private TPart CreateTPartForContourPlate(
            Model M,
            ContourPlate ContourPlate,
            CoordinateSystem coords,
            Phase phase,
            List<string> connBool,
            List<int> SelectedIDs)
        {
            if (ContourPlate == null) return null;

            TPart tPart = new TPart("ContourPlate");

            ContourPlate.Identifier.ID = ContourPlate.Identifier.ID;
            tPart.GUID = M.GetGUIDByIdentifier(ContourPlate.Identifier).ToUpperInvariant();
            tPart.Material = (ContourPlate.Material != null) ? ContourPlate.Material.MaterialString : string.Empty;
            tPart.Name = ContourPlate.Name;
            tPart.PartID = ContourPlate.Identifier.ID;
            tPart.PartProfile = (ContourPlate.Profile != null) ? ContourPlate.Profile.ProfileString : string.Empty;

            // Check for cuts
            {
                // The cut test is the same as for beams: the first Boolean child not created by a
                // Velnoto connection sets bPartHasCuts.
                var baseCompEnum = ContourPlate.GetChildren();
                while (baseCompEnum.MoveNext())
                {
                    if (baseCompEnum.Current is Tekla.Structures.Model.Boolean)
                    {
                        if (!connBool.Contains(baseCompEnum.Current.Identifier.GUID.ToString().ToUpper()))
                        {
                            tPart.bPartHasCuts = true;
                            break;
                        }
                    }
                }
            }

            int nShearStuds = 0;
            if (ContourPlate.GetReportProperty("USERDEFINED.SHEARSTUDS", ref nShearStuds))
            {
                tPart.iShearStuds = nShearStuds;
            }
            else
            {
                tPart.iShearStuds = 0;
            }

            int nExist = -1;
            if (ContourPlate.GetUserProperty("EXISTING", ref nExist))
            {
                tPart.bisexisting = (nExist == 0);
            }

            // Map the outer contour
            Point newOrigin = coords.Origin;
            if (ContourPlate.Contour != null
                && ContourPlate.Contour.ContourPoints != null
                && ContourPlate.Contour.ContourPoints.Count > 0)
            {
                ContourPoint corner = (ContourPoint)ContourPlate.Contour.ContourPoints[0];
                Point cornerPt = new Point(corner.X, corner.Y, corner.Z);

                Vector outerVector = new Vector(newOrigin - cornerPt);
                System.Collections.IEnumerator cpEnum = ContourPlate.Contour.ContourPoints.GetEnumerator();
                while (cpEnum.MoveNext())
                {
                    ContourPoint castPoint = (ContourPoint)cpEnum.Current;
                    TPoint newContourPoint = new TPoint(
                        castPoint.X + outerVector.X,
                        castPoint.Y + outerVector.Y,
                        castPoint.Z + outerVector.Z
                    );
                    tPart.ContourPoints.Add(newContourPoint);
                }
            }
            else
            {
                // This exception is caught by the per-part handler in ExportTeklaModel, so the
                // plate is listed in PerObjectErrors and the export continues.
                throw new InvalidOperationException("ContourPlate has no contour points.");
            }

            tPart.PositionDepth = "MIDDLE";
            tPart.PositionRotation = ContourPlate.Position.Rotation.ToString();
            tPart.CoordinateSystemOrigin.Set(coords.Origin);
            tPart.CoordinateSystemAxisX.Set(coords.AxisX);
            tPart.CoordinateSystemAxisY.Set(coords.AxisY);
            tPart.iPhaseNum = phase.PhaseNumber;

            // Look for connection components
            ModelObjectEnumerator connEnum = ContourPlate.GetComponents();
            while (connEnum.MoveNext())
            {
                if (connEnum.Current is Tekla.Structures.Model.Connection con)
                {
                    if ((con.Name == "VelnotoConnection"))
                    {
                        string conGuid = con.Identifier.GUID.ToString().ToUpper();
                        ArrayList secondaryObjs = con.GetSecondaryObjects();
                        foreach (ModelObject mo in secondaryObjs)
                        {
                            if (!SelectedIDs.Contains(mo.Identifier.ID))
                            {
                                string compGUID = string.Empty;
                                mo.GetUserProperty("Velnoto1CompGUID", ref compGUID);
                                if (!string.IsNullOrEmpty(compGUID) && compGUID == conGuid)
                                {
                                    string connectionId = string.Empty;
                                    mo.GetUserProperty("VelnotoConnectionId1", ref connectionId);
                                    if (!string.IsNullOrEmpty(connectionId))
                                    {
                                        tPart.listConnectedIds.Add(connectionId);
                                    }
                                }
                                else
                                {
                                    compGUID = string.Empty;
                                    mo.GetUserProperty("Velnoto2CompGUID", ref compGUID);
                                    if (!string.IsNullOrEmpty(compGUID) && compGUID == conGuid)
                                    {
                                        string connectionId = string.Empty;
                                        mo.GetUserProperty("VelnotoConnectionId2", ref connectionId);
                                        if (!string.IsNullOrEmpty(connectionId))
                                        {
                                            tPart.listConnectedIds.Add(connectionId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return tPart;
        }



        /// <summary>
        /// Evaluate original beam line from a temporary copy of the beam.
        /// For 'isBeam', we do more complex geometry. 
        /// </summary>
        private Tuple<Point, Point> OrigBeam(Beam beam, bool invert, bool isBeam)
        {
            // Stays null when the temporary beam cannot be inserted; callers then leave the end
            // offsets unset.
            Tuple<Point, Point> retVal = null;

            // Cheap approach: create a temp beam, read geometry. 
            Beam tempBeam = new Beam
            {
                StartPoint = beam.StartPoint,
                EndPoint = beam.EndPoint,
                Profile = beam.Profile,
                Position = beam.Position
            };

            if (tempBeam.Insert())
            {
                CoordinateSystem newCoords = tempBeam.GetCoordinateSystem();

                // For columns and similar parts the raw X-axis line is returned with its lower end
                // first, swapping the points when AxisX points down.
                if (!isBeam)
                {
                    // Non-beam logic: the local X axis line, pointing upwards
                    retVal = new Tuple<Point, Point>(newCoords.Origin, newCoords.Origin + newCoords.AxisX);
                    if (newCoords.AxisX.Z < 0)
                    {
                        retVal = new Tuple<Point, Point>(newCoords.Origin + newCoords.AxisX, newCoords.Origin);
                    }
                }
                else
                {
                    // The channel flip, flange shift and HSS or height-based shift here repeat the
                    // rules in CreateTPartForBeam, so the offsets compare like with like.
                    BeamType beamType = GetBeamType(tempBeam);
                    if (beamType == BeamType.C)
                    {
                        if (newCoords.AxisY.Z < 0)
                        {
                            newCoords.AxisY = newCoords.AxisY * -1;
                            newCoords.Origin = newCoords.Origin + newCoords.AxisX;
                            newCoords.AxisX = newCoords.AxisX * -1;
                        }
                        Vector normVec = newCoords.AxisY.Cross(newCoords.AxisX);
                        normVec.Normalize();

                        double width = 0;
                        tempBeam.GetReportProperty("PROFILE.WIDTH", ref width);
                        double web = 0;
                        tempBeam.GetReportProperty("PROFILE.WEB_THICKNESS", ref web);
                        double nTotalThickness = (width - web) * 0.5;
                        newCoords.Origin = newCoords.Origin + (nTotalThickness * normVec);
                    }

                    double height = 0;
                    tempBeam.GetReportProperty("PROFILE.HEIGHT", ref height);

                    Vector translationVector;
                    if (beamType == BeamType.HSS)
                    {
                        if (Math.Abs(newCoords.AxisY.X) == 0 && Math.Abs(newCoords.AxisY.Y) == 0)
                        {
                            translationVector = 0.5 * height * newCoords.AxisY.GetNormal();
                        }
                        else if (Math.Abs(newCoords.AxisY.Z) == 0)
                        {
                            double width = 0;
                            tempBeam.GetReportProperty("PROFILE.WIDTH", ref width);
                            translationVector = 0.5 * width * newCoords.AxisX.Cross(newCoords.AxisY).GetNormal();
                        }
                        else
                        {
                            double width = 0;
                            tempBeam.GetReportProperty("PROFILE.WIDTH", ref width);
                            Vector normTest = newCoords.AxisX.Cross(newCoords.AxisY).GetNormal() * (width * 0.5);
                            Vector nextSafe = newCoords.AxisY.GetNormal() * (height * 0.5);
                            Vector leftSafe = new Vector(nextSafe + normTest);
                            Vector rightSafe = new Vector(nextSafe + (-1 * normTest));
                            Vector rightOrDown = newCoords.AxisX.Cross(new Vector(0, 0, 1));
                            if ((rightOrDown.Dot(leftSafe) * rightOrDown.Dot(rightSafe)) < 0)
                            {
                                translationVector = nextSafe;
                            }
                            else
                            {
                                translationVector = normTest;
                            }
                        }
                    }
                    else
                    {
                        translationVector = 0.5 * height * newCoords.AxisY.GetNormal();
                    }

                    if (translationVector.Z < 0)
                    {
                        translationVector = -1 * translationVector;
                    }

                    retVal = new Tuple<Point, Point>(newCoords.Origin + translationVector,
                                                     newCoords.Origin + translationVector + newCoords.AxisX);
                }

                // The copy is deleted once its geometry has been read, so only the original beam
                // stays in the model.
                tempBeam.Delete();
                return retVal;
            }
            return null;
        }


        /// <summary>
        /// Used in re-engineer mode. A connection flagged VelnotoRevised adds its GUID to
        /// revisedConn and its primary and secondary parts to selectedParts. If any secondary marks
        /// this connection for re-engineering, the GUID moves to reEngineerConn and the parts are
        /// added as well.
        /// </summary>
        void checkRevisedConn(Tekla.Structures.Model.Connection con, ref Dictionary<int, ModelObject> selectedParts)
        {
            string str = string.Empty;
            // Uppercase GUID string compared with each secondary's stored component GUIDs; the
            // comparison is case-sensitive.
            string guid = con.Identifier.GUID.ToString().ToUpper();
            ArrayList arrObj = con.GetSecondaryObjects();

            // Check if connection is marked revised
            if (con.GetUserProperty("VelnotoRevised", ref str) && str == "True")
            {
                revisedConn.Add(con.Identifier.GUID.ToString().ToUpper());
                ModelObject primaryPart = con.GetPrimaryObject();
                if (!selectedParts.ContainsKey(primaryPart.Identifier.ID))
                {
                    selectedParts.Add(primaryPart.Identifier.ID, primaryPart);
                }
                foreach (ModelObject mO in arrObj)
                {
                    if (!selectedParts.ContainsKey(mO.Identifier.ID))
                    {
                        selectedParts.Add(mO.Identifier.ID, mO);
                    }
                }
            }

            // Check if it has reengineering beams
            bool reengineer = false;
            // The scan stops at the first secondary whose end 1 or end 2 both points to this
            // connection and has its re-engineer UDA equal to 1.
            foreach (ModelObject beam in arrObj)
            {
                string compGUID = string.Empty;
                int reEngineer = 0;
                if (beam.GetUserProperty("Velnoto1CompGUID", ref compGUID) && compGUID == guid
                    && beam.GetUserProperty("VelnotoReengineer1", ref reEngineer) && reEngineer == 1)
                {
                    reengineer = true;
                    break;
                }

                compGUID = string.Empty;
                if (beam.GetUserProperty("Velnoto2CompGUID", ref compGUID) && compGUID == guid
                    && beam.GetUserProperty("VelnotoReengineer2", ref reEngineer) && reEngineer == 1)
                {
                    reengineer = true;
                    break;
                }
            }

            if (reengineer)
            {
                reEngineerConn.Add(con.Identifier.GUID.ToString().ToUpper());
                // Removing the GUID keeps a connection from being listed as both revised and
                // re-engineer.
                if (revisedConn.Contains(con.Identifier.GUID.ToString().ToUpper()))
                {
                    revisedConn.Remove(con.Identifier.GUID.ToString().ToUpper());
                }

                // The parts are added again in case the connection was not flagged revised;
                // ContainsKey keeps entries unique by ID.
                ModelObject primaryPart = con.GetPrimaryObject();
                if (!selectedParts.ContainsKey(primaryPart.Identifier.ID))
                {
                    selectedParts.Add(primaryPart.Identifier.ID, primaryPart);
                }
                foreach (ModelObject mO in arrObj)
                {
                    if (!selectedParts.ContainsKey(mO.Identifier.ID))
                    {
                        selectedParts.Add(mO.Identifier.ID, mO);
                    }
                }

                con.GetChildren();
            }
        }


        /// <summary>
        /// Used in Send All mode. A connection with status OK or WARNING adds its primary and
        /// secondary parts and returns at once, without entering either GUID set. Any other status
        /// falls back to the same revised and re-engineer rules as checkRevisedConn.
        /// </summary>
        void checkAllConn(Tekla.Structures.Model.Connection con, ref Dictionary<int, ModelObject> selectedParts)
        {
            string str = string.Empty;
            string guid = con.Identifier.GUID.ToString().ToUpper();
            ArrayList arrObj = con.GetSecondaryObjects();

            // If connection status is OK or warning, include those parts
            if (con.Status == ConnectionStatusEnum.STATUS_OK
                || con.Status == ConnectionStatusEnum.STATUS_WARNING)
            {
                ModelObject primaryPart = con.GetPrimaryObject();
                if (!selectedParts.ContainsKey(primaryPart.Identifier.ID))
                {
                    selectedParts.Add(primaryPart.Identifier.ID, primaryPart);
                }
                foreach (ModelObject mO in arrObj)
                {
                    if (!selectedParts.ContainsKey(mO.Identifier.ID))
                    {
                        selectedParts.Add(mO.Identifier.ID, mO);
                    }
                }
                return;
            }

            // Otherwise handle revised + reengineer
            if (con.GetUserProperty("VelnotoRevised", ref str) && str == "True")
            {
                revisedConn.Add(con.Identifier.GUID.ToString().ToUpper());
                ModelObject primaryPart = con.GetPrimaryObject();
                if (!selectedParts.ContainsKey(primaryPart.Identifier.ID))
                {
                    selectedParts.Add(primaryPart.Identifier.ID, primaryPart);
                }
                foreach (ModelObject mO in arrObj)
                {
                    if (!selectedParts.ContainsKey(mO.Identifier.ID))
                    {
                        selectedParts.Add(mO.Identifier.ID, mO);
                    }
                }
            }

            bool reengineer = false;
            foreach (ModelObject beam in arrObj)
            {
                string compGUID = string.Empty;
                int reEngineer = 0;
                if (beam.GetUserProperty("Velnoto1CompGUID", ref compGUID) && compGUID == guid
                    && beam.GetUserProperty("VelnotoReengineer1", ref reEngineer) && reEngineer == 1)
                {
                    reengineer = true;
                    break;
                }
                compGUID = string.Empty;
                if (beam.GetUserProperty("Velnoto2CompGUID", ref compGUID) && compGUID == guid
                    && beam.GetUserProperty("VelnotoReengineer2", ref reEngineer) && reEngineer == 1)
                {
                    reengineer = true;
                    break;
                }
            }

            if (reengineer)
            {
                reEngineerConn.Add(con.Identifier.GUID.ToString().ToUpper());
                if (revisedConn.Contains(con.Identifier.GUID.ToString().ToUpper()))
                {
                    revisedConn.Remove(con.Identifier.GUID.ToString().ToUpper());
                }

                ModelObject primaryPart = con.GetPrimaryObject();
                if (!selectedParts.ContainsKey(primaryPart.Identifier.ID))
                {
                    selectedParts.Add(primaryPart.Identifier.ID, primaryPart);
                }
                foreach (ModelObject mO in arrObj)
                {
                    if (!selectedParts.ContainsKey(mO.Identifier.ID))
                    {
                        selectedParts.Add(mO.Identifier.ID, mO);
                    }
                }
            }
        }


        /// <summary>
        /// For a selected beam, each stored component GUID is resolved to a model object. If that
        /// object is a VelnotoConnection whose primary part is already selected, all of its
        /// secondaries are added.
        /// </summary>
        void checkBeam(Beam beam, Model M, ref Dictionary<int, ModelObject> selectedParts)
        {
            string compGUID = string.Empty;

            // Check connection #1
            beam.GetUserProperty("Velnoto1CompGUID", ref compGUID);
            if (!string.IsNullOrEmpty(compGUID))
            {
                // Convert to GUID
                ModelObject connModelObj = M.SelectModelObject(M.GetIdentifierByGUID(compGUID));
                if (connModelObj != null)
                {
                    var con = connModelObj as Tekla.Structures.Model.Connection;
                    if (con != null && (con.Name == "VelnotoConnection"))
                    {
                        ModelObject primaryPart = con.GetPrimaryObject();
                        if (selectedParts.ContainsKey(primaryPart.Identifier.ID))
                        {
                            foreach (ModelObject mO in con.GetSecondaryObjects())
                            {
                                if (!selectedParts.ContainsKey(mO.Identifier.ID))
                                {
                                    selectedParts.Add(mO.Identifier.ID, mO);
                                }
                            }
                        }
                    }
                }
            }

            // Check connection #2
            beam.GetUserProperty("Velnoto2CompGUID", ref compGUID);
            if (!string.IsNullOrEmpty(compGUID))
            {
                ModelObject connModelObj = M.SelectModelObject(M.GetIdentifierByGUID(compGUID));
                if (connModelObj != null)
                {
                    var con = connModelObj as Tekla.Structures.Model.Connection;
                    if (con != null && (con.Name == "VelnotoConnection"))
                    {
                        ModelObject primaryPart = con.GetPrimaryObject();
                        if (selectedParts.ContainsKey(primaryPart.Identifier.ID))
                        {
                            foreach (ModelObject mO in con.GetSecondaryObjects())
                            {
                                if (!selectedParts.ContainsKey(mO.Identifier.ID))
                                {
                                    selectedParts.Add(mO.Identifier.ID, mO);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Heuristic to check if a beam is a "column" type by its name.
        /// </summary>
        public bool IsColumnType(Beam beam)
        {
            if (beam == null || string.IsNullOrEmpty(beam.Name))
                return false;

            string nameUpper = beam.Name.ToUpper().Trim();
            // The match is by substring on the trimmed, uppercased name, so for example "STUBBY
            // BEAM" counts as a column because it contains STUB.
            string[] colTypes = { "COLUMN", "POST", "HANGER", "STUB", "BRACE COL" };
            foreach (string t in colTypes)
            {
                if (nameUpper.Contains(t))
                    return true;
            }
            // Also some short forms:
            if (nameUpper == "VERTICAL" || nameUpper == "VERT")
                return true;

            return false;
        }

        /// <summary>
        /// Checks if beam is "plate column" type: name contains "PL" or "BAR"
        /// AND the local axes are mostly vertical.
        /// </summary>
        public bool IsPlateColumnType(Beam beam)
        {
            if (beam == null || string.IsNullOrEmpty(beam.Name))
                return false;

            string[] plateColumnPrefixes = { "PL", "BAR" };
            string nameUpper = beam.Name.ToUpper();
            foreach (var pre in plateColumnPrefixes)
            {
                if (nameUpper.Contains(pre))
                {
                    // Vertical test: the largest Z component of the X and Y axes must exceed every
                    // horizontal component of both axes. For example, AxisX (0,0,3000) with AxisY
                    // (0,1,0) gives 3000 against 1, so the beam counts.
                    CoordinateSystem lcs = beam.GetCoordinateSystem();
                    double tempZ = Math.Max(Math.Abs(lcs.AxisY.Z), Math.Abs(lcs.AxisX.Z));
                    double tempX = Math.Max(Math.Abs(lcs.AxisX.X), Math.Abs(lcs.AxisX.Y));
                    double tempY = Math.Max(Math.Abs(lcs.AxisY.X), Math.Abs(lcs.AxisY.Y));
                    if (tempZ > Math.Max(tempX, tempY))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check if beam is an embedded beam: a plate or bar shape named with "EMBED."
        /// </summary>
        public bool IsEmbedBeamType(Beam beam)
        {
            if (beam == null || beam.Profile == null || string.IsNullOrEmpty(beam.Profile.ProfileString))
                return false;

            // The profile must start with PL, PLATE or BAR and the name must contain EMBED; a
            // missing profile string or name gives false.
            string profile = beam.Profile.ProfileString.ToUpper();
            string[] plateBarTypes = { "PL", "PLATE", "BAR" };
            bool profileCondition = false;
            foreach (var t in plateBarTypes)
            {
                if (profile.StartsWith(t))
                {
                    profileCondition = true;
                    break;
                }
            }
            if (!profileCondition)
                return false;

            if (string.IsNullOrEmpty(beam.Name))
                return false;
            if (beam.Name.ToUpper().Contains("EMBED"))
                return true;

            return false;
        }

        /// <summary>
        /// Check if Beam is "V-Brace": 
        /// name contains something like "V" AND "BRACE" or "BRACING".
        /// </summary>
        public bool IsVBraceType(Beam beam)
        {
            if (beam == null || string.IsNullOrEmpty(beam.Name))
                return false;

            string nameUpper = beam.Name.ToUpper();
            // "VERTICAL BRACE" matches through V and BRACE, "BRACING" matches alone, and a plain
            // "BRACE" does not match.
            if ((nameUpper.Contains("V") && nameUpper.Contains("BRACE")) || nameUpper.Contains("BRACING"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Identify beam shape classification (HSS, I, C, T, etc.) from "PROFILE_TYPE".
        /// </summary>
        public BeamType GetBeamType(Beam beam)
        {
            string str = string.Empty;
            // Maps PROFILE_TYPE codes to BeamType, with U and C both giving C. An unread property
            // leaves the string empty, which falls to Unknown.
            beam.GetReportProperty("PROFILE_TYPE", ref str);
            switch (str)
            {
                case "I": return BeamType.I;
                case "U":
                case "C": return BeamType.C;
                case "T": return BeamType.T;
                case "L": return BeamType.L;
                case "M": return BeamType.HSS;
                case "RO": return BeamType.Round;
                case "B": return BeamType.Plate;
                default: return BeamType.Unknown;
            }
        }
    }
}
