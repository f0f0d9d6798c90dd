/*
 * Walks the beams of the open Tekla model, either all of them or the current selection, and sorts
 * each beam end into shared static collections. An end can land as a green or red component end, a
 * flagged no-connection end, an end with some other component, or a free end. GetConnectionData
 * resets that state and then calls GetMoData once for the start and once for the end of each beam.
 * For "VelnotoConnection" components, GetMoData relies on GetVelnotoConnData, which reads user
 * properties or JSON to tally framing conditions, connection types, result types and extra parts.
 * ManageForces, called from both paths, reads the end forces and bumps one force-combination
 * counter. The collections stay filled after the run for other code to read, and are emptied only
 * by the next call to GetConnectionData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using System.Globalization;
using Tekla.Structures.ModelInternal;
using Tekla.Structures.Geometry3d;

namespace InspectVelnoto
{
    /// <summary>
    /// Static holder for the scan results. Every member is static, so a single scan's results exist
    /// at a time and each new run of GetConnectionData overwrites them.
    /// </summary>
    public static class ModelData
    {
        /// <summary>
        /// Master index of processed beam ends, keyed by the beam GUID plus "_1" for the start or
        /// "_2" for the end. Green and red component ends store their ConnectionData here.
        /// Other-connection and no-connection ends store null. Free ends are never added. GetMoData
        /// skips any key already present.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, ConnectionData> connData = new System.Collections.Generic.Dictionary<string, ConnectionData>();
        /// <summary>
        /// Counters and per-end data for components whose status is OK or warning. A new instance
        /// is made at the start of every GetConnectionData run.
        /// </summary>
        public static ConnDataClass greendata = new ConnDataClass();
        /// <summary>
        /// Counters and per-end data for components whose status is neither OK nor warning. A new
        /// instance is made for each run, as with greendata.
        /// </summary>
        public static ConnDataClass reddata = new ConnDataClass();
        /// <summary>
        /// Per-end data and force counters for ends flagged through the
        /// "VelnotoNoConnect1"/"VelnotoNoConnect2" user properties.
        /// </summary>
        public static ConnDataClass noConndata = new ConnDataClass();
        /// <summary>
        /// NoConnectionData for the same flagged ends, under the same "&lt;GUID&gt;_&lt;1|2&gt;"
        /// keys as noConndata.connData.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, NoConnectionData> QnoConnData = new System.Collections.Generic.Dictionary<string, NoConnectionData>();

        /// <summary>
        /// Ends where GetOtherConn found a component of another name near that end, keyed like
        /// connData.
        /// </summary>
        public static Dictionary<string, OtherConnectionData> OtherConnData = new Dictionary<string, OtherConnectionData>(); 
        /// <summary>
        /// Ends with nothing recorded, held as (beam GUID, isStart) pairs. Tuple equality is by
        /// value, so the Contains checks in GetMoData keep each pair from being listed twice.
        /// </summary>
        public static System.Collections.Generic.List<System.Tuple<string, bool>> FreeEndsData = new List<Tuple<string, bool>>();
        /// <summary>
        /// Tally of no-connection ends per reason code, together with the first non-empty category
        /// and reason text seen for that code.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, noconnection> noConnReasons = new Dictionary<int, noconnection>();
        public static System.Collections.Generic.List<string> QNoConnSessions = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Upper-case GUIDs of secondary parts whose component had no usable parts version and no
        /// JSON data, either from the file or from the dynamic property.
        /// </summary>
        public static System.Collections.Generic.List<string> BeamsNotStored = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The single model handle used for all GUID and identifier lookups in this class.
        /// </summary>
        public static Tekla.Structures.Model.Model model = new Tekla.Structures.Model.Model();
        /// <summary>
        /// When true, GetConnectionData reads beams from the UI selection instead of the whole
        /// model.
        /// </summary>
        public static bool UseSelectedBeams = false;

        /// <summary>
        /// Runs one full scan. It returns false only when the token is cancelled mid-loop, which
        /// leaves partial results in place. It returns true on completion, and also when the model
        /// is not reachable.
        /// </summary>
        public static bool GetConnectionData(System.Threading.CancellationToken token)
        {
            // Progress counts processed beams, not beam ends, even though each beam yields two
            // GetMoData calls.
            int iProgress = 0;
            Program.UpdateProgress(iProgress);
            System.Collections.Generic.List<Beam> beams = new System.Collections.Generic.List<Beam>();
            // Without a live connection to Tekla the method stops before clearing anything, so
            // results from a previous run remain visible.
            if (!model.GetConnectionStatus())
            {
                return true;
            }

            // A null selector also ends the run early with true, again before any state is
            // cleared.
            Tekla.Structures.Model.ModelObjectSelector mos = model.GetModelObjectSelector();
            if (mos == null)
                return true;

            // Everything is cleared before beams are read. Otherwise counts from an earlier run
            // would keep accumulating into the same dictionaries.
            connData.Clear();
            // Creating fresh instances also resets each instance's force counters and part
            // tallies, which the Clear calls below do not reach.
            greendata = new ConnDataClass(); reddata = new ConnDataClass(); noConndata = new ConnDataClass();
            greendata.connData.Clear();
            reddata.connData.Clear();
            noConndata.connData.Clear();
            QnoConnData.Clear();
            OtherConnData.Clear();
            FreeEndsData.Clear();
            
            greendata.QConnSessions.Clear();
            greendata.QFramingCond.Clear();
            greendata.QConnTypes.Clear();
            greendata.QParts.Clear();
            greendata.QResultTypes.Clear();
            noConnReasons.Clear();
            BeamsNotStored.Clear();

            // The selection path uses the UI selector. The whole-model path asks the model
            // selector for objects of type Beam. Both pass through the Cast extension and
            // OfType<Beam>, so anything that is not a Beam is dropped.
            if (UseSelectedBeams)
            {
                var mosSel = new Tekla.Structures.Model.UI.ModelObjectSelector();
                beams = mosSel.GetSelectedObjects().Cast().OfType<Beam>().ToList();
            }
            else
            {
                beams = mos.GetAllObjectsWithType(new Type[] { typeof(Beam) }).Cast().OfType<Beam>().ToList();
            }

           // With zero beams the loop body never runs, so the percentage division below never
           // divides by zero.
           int iNum = beams.Count;
           int iCurr = 0;
           int iPrev = 0; 
            foreach (ModelObject mo in beams)
            {
                // Cancellation is tested once per beam, before either end is handled, so a beam is
                // never left half processed.
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Start and end are classified independently. A beam can therefore have one green
                // end and one free end.
                GetMoData(mo, true);
                GetMoData(mo, false);

                {
                    iProgress++;
                    // Integer percentage. For example, after 3 of 8 beams it is 300 / 8 = 37, and
                    // after 8 of 8 it is 100.
                    iCurr = (iProgress * 100) / iNum;
                    // The UI is only updated when the whole-number percentage changes, which
                    // limits calls on large models.
                    if (iCurr != iPrev)
                    {
                        Program.UpdateProgress(iCurr);
                        iPrev = iCurr;
                    }
                }
            }

            // Forces a final 100, which matters for an empty list where the loop never reported
            // anything.
            Program.UpdateProgress(100);
            return true;
        }

        /// <summary>
        /// Classifies one end of one beam and stores it in at most one of the category collections.
        /// Ends that are already keyed in connData are left alone.
        /// </summary>
        public static void GetMoData(ModelObject mo, bool start)
        {
            // The digit 1 or 2 both builds the connData key and selects the per-end property
            // names, such as "END1_CODE" and "Velnoto1CompGUID".
            int iType = start == true ? 1 : 2;
            int iTyp = 0;
            // Check if structure has connection at this end
            string guid = model.GetGUIDByIdentifier(mo.Identifier);
            string guidpid = guid + "_" + iType;
            // A repeated call for an end that was already recorded does nothing. Free ends are not
            // keyed here and rely on the FreeEndsData Contains checks instead.
            if (!connData.ContainsKey(guidpid))
            {
                // The report property must be read successfully and be greater than zero to take
                // this branch. Any other result goes to the no-connection handling in the else
                // branch.
                if (mo.GetReportProperty("END" + iType + "_CODE", ref iTyp) && iTyp > 0)
                {
                    string sGUID = string.Empty;
                    // The beam stores the GUID of its component for this end in a user property.
                    // If that property is empty, the search for other components below is used
                    // instead.
                    mo.GetUserProperty("Velnoto" + iType + "CompGUID", ref sGUID);
                    if (!string.IsNullOrEmpty(sGUID))
                    {
                        Tekla.Structures.Model.Connection conn = GetConnection(model, sGUID);
                        // If a GUID is stored but the component cannot be found, or has another
                        // name, the end is recorded nowhere, not even as a free end.
                        if (conn != null && conn.Name == "VelnotoConnection")
                        {
                            // The ConnectionData built here is filled by GetVelnotoConnData and
                            // then added to exactly one of greendata or reddata, and to connData.
                            ConnectionData cd = new ConnectionData(guidpid, sGUID, guid, start);

                            
                            // Status alone decides green versus red. It also decides which
                            // dataclass receives the force and part tallies inside
                            // GetVelnotoConnData.
                            if (conn.Status == Tekla.Structures.ConnectionStatusEnum.STATUS_OK || conn.Status == Tekla.Structures.ConnectionStatusEnum.STATUS_WARNING)
                            {
                                GetVelnotoConnData(model, mo as Part, cd, true);
                                // GetVelnotoConnData empties sId when the component cannot be
                                // selected or does not list this beam. The end is then dropped
                                // without being stored anywhere.
                                if (string.IsNullOrEmpty(cd.sId))
                                    return;
                                string sCId = "";
                                mo.GetUserProperty("VelnotoConnectionId" + iType, ref sCId);
                                int iCId = -1;
                                // Only a positive integer is taken as the connection id. Empty,
                                // non-numeric, zero or negative values leave cd.iConnectionId as
                                // the constructor set it.
                                if (int.TryParse(sCId, out iCId) && iCId > 0)
                                {
                                    cd.iConnectionId = iCId;
                                }
                                    // A duplicate key cannot reach this Add within one run,
                                    // because connData is checked above and is updated with the
                                    // same key at the end of this branch.
                                    greendata.connData.Add(guidpid, cd);
                               
                                // Per-session counter: the first end of a session adds the key
                                // with 1, and each later end increments it. The same
                                // add-or-increment pattern follows for framing condition and
                                // connection type.
                                if (!greendata.QConnSessions.ContainsKey(cd.sSessionName))
                                {
                                    greendata.QConnSessions.Add(cd.sSessionName, 1);
                                }
                                else
                                {
                                    greendata.QConnSessions[cd.sSessionName]++;
                                }

                                // Connection framing condition
                                if (!greendata.QFramingCond.ContainsKey(cd.eFramingCondition))
                                {
                                    greendata.QFramingCond.Add(cd.eFramingCondition, 1);
                                }
                                else
                                {
                                    greendata.QFramingCond[cd.eFramingCondition]++;
                                }
                                // sConnectionBas is the connection-type label chosen in
                                // GetVelnotoConnData, or "Other Types" when the type id has fewer
                                // than two dot-separated parts.
                                if (!greendata.QConnTypes.ContainsKey(cd.sConnectionBas))
                                {
                                    greendata.QConnTypes.Add(cd.sConnectionBas, 1);
                                }
                                else
                                {
                                    greendata.QConnTypes[cd.sConnectionBas]++;
                                }
                            }
                            else
                            {
                                // Same extraction as the green path, but forces and part counts go
                                // into reddata.
                                GetVelnotoConnData(model, mo as Part, cd, false);
                                if (string.IsNullOrEmpty(cd.sId))
                                    return;
                                string sCId = "";
                                mo.GetUserProperty("VelnotoConnectionId" + iType, ref sCId);
                                int iCId = -1;
                                if (int.TryParse(sCId, out iCId) && iCId > 0)
                                {
                                    cd.iConnectionId = iCId;
                                }
                                // For red ends the component is re-selected through
                                // InspectVelnotoForm.model so that its "VelnotoWrongRequest"
                                // dynamic string can be copied into wrongCause.
                                Tekla.Structures.Model.Connection qconn = InspectVelnotoForm.model.SelectModelObject(InspectVelnotoForm.model.GetIdentifierByGUID(sGUID)) as Tekla.Structures.Model.Connection;
                                qconn.GetDynamicStringProperty("VelnotoWrongRequest", ref cd.wrongCause);

                                reddata.connData.Add(guidpid, cd);
                                if (!reddata.QConnSessions.ContainsKey(cd.sSessionName))
                                {
                                    reddata.QConnSessions.Add(cd.sSessionName, 1);
                                }
                                else
                                {
                                    reddata.QConnSessions[cd.sSessionName]++;
                                }

                                // Connection framing condition
                                if (!reddata.QFramingCond.ContainsKey(cd.eFramingCondition))
                                {
                                    reddata.QFramingCond.Add(cd.eFramingCondition, 1);
                                }
                                else
                                {
                                    reddata.QFramingCond[cd.eFramingCondition]++;
                                }
                                if (!reddata.QConnTypes.ContainsKey(cd.sConnectionBas))
                                {
                                    reddata.QConnTypes.Add(cd.sConnectionBas, 1);
                                }
                                else
                                {
                                    reddata.QConnTypes[cd.sConnectionBas]++;
                                }
                            }
                            // Green and red ends are both indexed here, after their
                            // category-specific Add, with the full ConnectionData as the value.
                            connData.Add(guidpid, cd);
                        }
                    }
                    else
                    {
                        // No stored component GUID: any other component lying closer to this end
                        // of the beam is taken as its connection.
                        Tekla.Structures.Model.Connection otherConn = GetOtherConn(mo as Part, start);
                        if (otherConn != null)
                        {
                            // The GUID of the found component is kept in OtherConnectionData so
                            // the end can be traced back to it.
                            string otherConnGUID = model.GetGUIDByIdentifier(otherConn.Identifier);
                            OtherConnectionData cd = new OtherConnectionData(guidpid,otherConnGUID,guid, start);

                            OtherConnData.Add(guidpid, cd);
                            // A null entry marks the end as handled without giving it green or red
                            // data.
                            connData.Add(guidpid, null);
                        }
                        else if (!FreeEndsData.Contains(new Tuple<string, bool>(guid, start)))
                        {
                            FreeEndsData.Add(new Tuple<string, bool>(guid, start));
                        }
                    }
                }
                else // Not a structure
                {
                    // bAdd becomes true only when the end is stored as a no-connection end. If
                    // not, the end falls through to FreeEndsData at the bottom.
                    bool bAdd = false;
                    string sGUIDid = string.Empty; // dummy
                    string sTmp = string.Empty;
                    // The flag property's value itself, read into sTmp, becomes the component id
                    // of the no-connection record.
                    if (mo.GetUserProperty("VelnotoNoConnect" + iType, ref sTmp) == true)
                    {
                        ConnectionData cd = new ConnectionData(guidpid, sGUIDid, guid, start);
                        NoConnectionData ncd = new NoConnectionData(guidpid, guid, start);
                        // The end is recorded only when the new NoConnectionData carries a
                        // non-empty sComponentGUID. Without it, the end is treated as free.
                        if (!string.IsNullOrEmpty(ncd.sComponentGUID))
                        {
                            bAdd = true;
                            noConndata.connData.Add(guidpid, cd); 
                            // Forces for flagged ends are tallied into noConndata, kept apart from
                            // the green and red counts.
                            ManageForces(mo, ncd, noConndata);

                            ncd.sVelnotoComponentId = sTmp;
                            QnoConnData.Add(guidpid, ncd);

                            // The first end with a given reason code creates the entry. Later ends
                            // only fill a category or reason text that is still blank, so the
                            // first non-empty value wins.
                            if (!noConnReasons.ContainsKey(ncd.sNoConnReason))
                            {
                                noConnReasons.Add(ncd.sNoConnReason, new noconnection() { category = ncd.sNoConnCategory, reason = ncd.sNoConnReasonTxt });
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(noConnReasons[ncd.sNoConnReason].category) && !string.IsNullOrEmpty(ncd.sNoConnCategory))
                                {
                                    noConnReasons[ncd.sNoConnReason].category = ncd.sNoConnCategory;
                                }
                                if (string.IsNullOrEmpty(noConnReasons[ncd.sNoConnReason].reason) && !string.IsNullOrEmpty(ncd.sNoConnReasonTxt))
                                {
                                    noConnReasons[ncd.sNoConnReason].reason = ncd.sNoConnReasonTxt;
                                }
                            }
                            // Runs after either path above, so every recorded end with this reason
                            // code adds one to its count.
                            noConnReasons[ncd.sNoConnReason].number++;

                            // A null entry in connData, as for other-connection ends, marks the
                            // end as handled.
                            connData.Add(guidpid, null);
                        }
                    }
                    // Covers both the case with no flag property and the case where the flag was
                    // present but produced no component GUID.
                    if (!bAdd && !FreeEndsData.Contains(new Tuple<string, bool>(guid, start)))
                    {
                        FreeEndsData.Add(new Tuple<string, bool>(guid, start));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the objects currently selected in the Tekla UI as a list, using the Cast
        /// extension below.
        /// </summary>
        internal static List<ModelObject> GetSelectedObjects()
        {
            return new Tekla.Structures.Model.UI.ModelObjectSelector().GetSelectedObjects().Cast();
        }

        // Extension methought for a ModelObjectEnumerator class, this allows to loop though model objects
        internal static List<ModelObject> Cast(this ModelObjectEnumerator modelObjectEnumerator)
        {
            List<ModelObject> objectsListX = new List<ModelObject>();
            // Copies the objects in the order the enumerator yields them. An empty enumerator
            // gives an empty list, not null.
            foreach (ModelObject modelObjectX in modelObjectEnumerator)
            {
                objectsListX.Add(modelObjectX);
            }
            return objectsListX;
        }

        /// <summary>
        /// Resolves a component GUID to a selected Connection object. It returns null when the GUID
        /// gives no identifier, the identifier's ID is 0, or Select fails.
        /// </summary>
        public static Tekla.Structures.Model.Connection GetConnection(Tekla.Structures.Model.Model model, string guid)
        {
            Tekla.Structures.Identifier nid = model.GetIdentifierByGUID(guid);

            // An ID of 0 is treated as "not found in this model", so no Select is attempted.
            if (nid == null || nid.ID == 0)
                return null;

            Tekla.Structures.Model.Connection oSC = new Tekla.Structures.Model.Connection
            {
                Identifier = nid
            };

            // Select loads the component's current properties from the model into oSC. Status and
            // Name are read only after this call succeeds.
            if (oSC.Select())
            {
                return oSC;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fills connData for one green or red end from its component and the beam's own user
        /// properties, adding to the tallies of greendata or reddata as isGreen decides. On failure
        /// it empties connData.sId and returns, which tells GetMoData to drop the end.
        /// </summary>
        public static void GetVelnotoConnData(Tekla.Structures.Model.Model model, Tekla.Structures.Model.ModelObject part, ConnectionData connData, bool isGreen)
        {
            ConnDataClass dataclass = null;
            if (isGreen)
            {
                dataclass = greendata;
            }
            else
            {
                dataclass = reddata;
            }

            string sTmp;
            // The component is looked up again by the GUID held in connData, separately from the
            // lookup in GetMoData.
            Tekla.Structures.Model.Connection conn = GetConnection(model, connData.sComponentGUID);
            if (conn == null)
            {
                connData.sId = string.Empty;
                return;
            }

            int idx = -1;
            bool bisColFlangeLoc = false;
            string sColLoc = string.Empty;
            // The component keeps up to ten numbered slots, 0 to 9, each holding a framing
            // condition and a beam GUID. All ten are read even after a match is found.
            for (int i = 0; i < 10; i++)
            {
                string sFType = string.Empty;
                conn.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}FramingCond", i), ref sFType);
                // bisColFlangeLoc is set if any slot's framing text mentions "Column Flange",
                // whether or not that slot belongs to this beam.
                if (!bisColFlangeLoc && (sFType.Contains("Column Flange")))
                {
                    bisColFlangeLoc = true;
                }
            
                string connGUID = string.Empty;
                conn.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}GUID", i), ref connGUID);

                // Slot GUIDs are compared against the upper-cased secondary beam GUID with
                // ordinary case-sensitive equality. If several slots match, the last one sets idx
                // and sColLoc.
                if (connGUID == connData.sSecBeamGUID.ToUpper())
                {
                    conn.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}FramingCond", i), ref connData.sVelnotoFramingCondition);
                    idx = i;

                    //If the selected framing condition is vertical brace, note the primary beam type
                    if (sFType.Contains("HSS Vertical Brace"))
                    {
                        sColLoc = "HSS";
                    }
                    else if (sFType.Contains("Wide Flange Vertical Brace"))
                    {
                        sColLoc = "WF";
                    }
                    else
                    {
                        sColLoc = "ANGLE";
                    }
                }
            }

            // No slot names this beam, so the end cannot be described. The empty sId makes
            // GetMoData discard it.
            if (idx < 0)
            {
                connData.sId = string.Empty;
                return;
            }

            // The component's primary object is taken as the main member. Its Name is used later
            // in the framing-condition mapping.
            Part p = conn.GetPrimaryObject() as Part;
            connData.sMainBeamGUID = model.GetGUIDByIdentifier(p.Identifier);

            // Connection type id
            sTmp = string.Empty;
            // The connection type id is read from the slot that matched this beam, for example
            // "ConnId_3" when idx is 3.
            conn.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "ConnId_{0}", idx), ref sTmp);
            connData.sVelnotoConnTypeId = sTmp;

            // Velnoto Component ID
            sTmp = string.Empty;
            conn.GetUserProperty("Name", ref sTmp);
            connData.sVelnotoComponentId = sTmp;

            // Connection Session
            sTmp = string.Empty;
            conn.GetUserProperty("SessionId", ref sTmp);
            // The session id is parsed with invariant culture. If the text is not a number,
            // TryParse stores 0.
            int.TryParse(sTmp, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out connData.iSessionId);
           
            sTmp = string.Empty;
            conn.GetUserProperty("VelnotoSessionName", ref sTmp);
            connData.sSessionName = sTmp;
            // Per-end beam properties use "1" for the start and "2" for the end, as in
            // "Velnoto1ConnType".
            string iLoc = connData.bConnStart ? "1" : "2";

            // Forces are tallied into the same dataclass, green or red, that receives this end's
            // part counts below.
            ManageForces(part, connData, dataclass);
        
            connData.bNoconnectFlag = false;

            // Framing Form
            sTmp = string.Empty;
            conn.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}FramingForm", idx), ref sTmp);

            sTmp = string.Empty;
            // The raw connection type text is kept as read, and a mapped label is kept alongside
            // it for grouping.
            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}ConnType", iLoc), ref sTmp);
            connData.sConnectionType = sTmp;
            connData.sVelnotoConnType = ConnectionData.StringToConnectionTypes(sTmp);

            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}ConnTypeId", iLoc), ref connData.sConnectionTypeId);

            // The type id is split on dots. For "A.B" the first segment drives the framing
            // condition and the second the connection type. For "A.B.C" only the first two are
            // used.
            String[] ids = connData.sConnectionTypeId.Split(new char[] { '.' });
            if (ids.Length >= 2)
            {
                // A first segment containing "VB", in any letter case, takes the brace path. The
                // framing comes from the matched slot's text and the type from the already mapped
                // sVelnotoConnType, not from the second segment.
                if (ids[0].ToUpper().Contains("VB"))
                {
                    connData.eFramingCondition = ConnectionData.StringToFramingCondition(connData.sVelnotoFramingCondition, p.Name, bisColFlangeLoc, sColLoc);
                    connData.sConnectionBas = connData.sVelnotoConnType;
                }
                else
                {
                    connData.eFramingCondition = ConnectionData.StringToFramingCondition(ids[0], p.Name, bisColFlangeLoc, sColLoc);
                    connData.sConnectionBas = ConnectionData.StringToConnectionTypes(ids[1]);
                }
            }
            else
            {
                // With no dot, or an empty id, both labels fall back to the catch-all values. The
                // JSON path below may still replace them.
                connData.eFramingCondition = "Other Conditions";
                connData.sConnectionBas = "Other Types";
            }

            // Time Stamp
            string sTimeStamp = string.Empty;
            conn.GetUserProperty("VelnotoTimeStamp", ref sTimeStamp);
            int iVer = -1;
            // iVer starts at -1, so unless the component reports a parts version of 1 or more, the
            // JSON branch handles the parts.
            conn.GetUserProperty("VelnotoPartsVer", ref iVer);
            
            // Property-based parts are used only when both the parts version is at least 1 and the
            // type id has two segments. Otherwise the JSON data is read.
            if (iVer >= 1 && ids.Length >= 2) {
                // Version 1 stores only an estimating-detail flag. When it is true the result type
                // is set; otherwise the end is counted under "UnKnown" and sResultType is left
                // unchanged.
                if (iVer == 1)
                {
                    sTmp = string.Empty;
                    part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}EstimatDet", iLoc), ref sTmp);
                    // Any letter case of "true" counts. Every other value, including empty, is
                    // false.
                    connData.bEstimateDetail = sTmp.ToUpper() == "TRUE" ? true : false;
                    if (connData.bEstimateDetail)
                    {
                        connData.sResultType = "Estimating-only Detail";
                        if (!dataclass.QResultTypes.ContainsKey("Estimating-only Detail"))
                        {
                            dataclass.QResultTypes.Add("Estimating-only Detail", 1);
                        }
                        else
                        {
                            dataclass.QResultTypes["Estimating-only Detail"]++;
                        }
                    }
                    else {
                        if (!dataclass.QResultTypes.ContainsKey("UnKnown"))
                        {
                            dataclass.QResultTypes.Add("UnKnown", 1);
                        }
                        else
                        {
                            dataclass.QResultTypes["UnKnown"]++;
                        }
                    }
                }
                else
                {
                    sTmp = string.Empty;
                    part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}ResultType", iLoc), ref sTmp);
                    // Maps the stored lower-case keyword to a display label, with case-sensitive
                    // matching. For example, "mandated" becomes "Mandated", while "Mandated" or an
                    // empty value becomes "UnKnown".
                    sTmp = sTmp == "iterated" ? "Iterated" : (sTmp == "mandated" ? "Mandated" : (sTmp == "estimating_only" ? "Estimating-only Detail" : "UnKnown"));
                    connData.sResultType = sTmp;
                    if (!dataclass.QResultTypes.ContainsKey(connData.sResultType))
                    {
                        dataclass.QResultTypes.Add(connData.sResultType, 1);
                    }
                    else
                    {
                        dataclass.QResultTypes[connData.sResultType]++;
                    }
                }

                // In this branch the timestamp comes from the component property. The JSON branch
                // takes it from the Session object instead.
                connData.sTimeStamp = sTimeStamp;

                // Main Column Stabilizer Plate
                iVer = -1;
                // iVer is reset to -1 before each part read so that, if a read leaves it unset,
                // the flag comes out false instead of repeating the previous property's value. A
                // part counts only when the value is exactly 1.
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}MCStabilizer", iLoc), ref iVer);
                connData.bMainColumnStabilizer = (iVer == 1);
                if (connData.bMainColumnStabilizer)
                {
                    // Each part type adds at most one to its QParts label per end in this branch,
                    // because its flag is read once.
                    if (!dataclass.QParts.ContainsKey("Main Column Stabilizer Plate"))
                    {
                        dataclass.QParts.Add("Main Column Stabilizer Plate", 1);
                    }
                    else
                    {
                        dataclass.QParts["Main Column Stabilizer Plate"]++;
                    }
                }

                // Main Column Moment Plate
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}MCMoment", iLoc), ref iVer);
                connData.bMainColumnMoment = (iVer == 1);
                if (connData.bMainColumnMoment)
                {
                    if (!dataclass.QParts.ContainsKey("Main Column Moment Plate"))
                    {
                        dataclass.QParts.Add("Main Column Moment Plate", 1);
                    }
                    else
                    {
                        dataclass.QParts["Main Column Moment Plate"]++;
                    }
                }

                // Main Column Stiffener Plate
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}MCStiffener", iLoc), ref iVer);
                connData.bMainColumnStiffener = (iVer == 1);
                if (connData.bMainColumnStiffener)
                {
                    if (!dataclass.QParts.ContainsKey("Main Column Stiffener Plate"))
                    {
                        dataclass.QParts.Add("Main Column Stiffener Plate", 1);
                    }
                    else
                    {
                        dataclass.QParts["Main Column Stiffener Plate"]++;
                    }
                }

                // Main Girder Stiffener Plate
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}MGStiffener", iLoc), ref iVer);
                connData.bMainGirderStiffener = (iVer == 1);
                if (connData.bMainGirderStiffener)
                {
                    if (!dataclass.QParts.ContainsKey("Main Girder Stiffener Plate"))
                    {
                        dataclass.QParts.Add("Main Girder Stiffener Plate", 1);
                    }
                    else
                    {
                        dataclass.QParts["Main Girder Stiffener Plate"]++;
                    }
                }

                // Main Column Doubler Plate
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}MainDoubler", iLoc), ref iVer);
                connData.bMainDoubler = (iVer == 1);
                if (connData.bMainDoubler)
                {
                    if (!dataclass.QParts.ContainsKey("Main Column Doubler Plate"))
                    {
                        dataclass.QParts.Add("Main Column Doubler Plate", 1);
                    }
                    else
                    {
                        dataclass.QParts["Main Column Doubler Plate"]++;
                    }
                }

                // Secondary Beam Doubler Plate
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}SecDoubler", iLoc), ref iVer);
                connData.bSecondaryDoubler = (iVer == 1);
                if (connData.bSecondaryDoubler)
                {
                    if (!dataclass.QParts.ContainsKey("Secondary Beam Doubler Plate"))
                    {
                        dataclass.QParts.Add("Secondary Beam Doubler Plate", 1);
                    }
                    else
                    {
                        dataclass.QParts["Secondary Beam Doubler Plate"]++;
                    }
                }

                // Deck Support Plates
                iVer = -1;
                // Deck support, filler, washer, field weld and gusset flags follow the same
                // read-then-count rule as the plates above.
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}decksupport", iLoc), ref iVer);
                connData.bDeckSupport = (iVer == 1);
                if (connData.bDeckSupport)
                {
                    if (!dataclass.QParts.ContainsKey("Deck Support Plates"))
                    {
                        dataclass.QParts.Add("Deck Support Plates", 1);
                    }
                    else
                    {
                        dataclass.QParts["Deck Support Plates"]++;
                    }
                }

                // Shim/Filler Plates
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}QFiller", iLoc), ref iVer);
                connData.bFiller = (iVer == 1);
                if (connData.bFiller)
                {
                    if (!dataclass.QParts.ContainsKey("Shim/Filler Plates"))
                    {
                        dataclass.QParts.Add("Shim/Filler Plates", 1);
                    }
                    else
                    {
                        dataclass.QParts["Shim/Filler Plates"]++;
                    }
                }

                // Plate Washers
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}PlateWasher", iLoc), ref iVer);
                connData.bPlateWasher = (iVer == 1);
                if (connData.bPlateWasher)
                {
                    if (!dataclass.QParts.ContainsKey("Plate Washers"))
                    {
                        dataclass.QParts.Add("Plate Washers", 1);
                    }
                    else
                    {
                        dataclass.QParts["Plate Washers"]++;
                    }
                }

                // Field Weld Component
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}FieldWeld", iLoc), ref iVer);
                connData.bFieldWelds = (iVer == 1);
                if (connData.bFieldWelds)
                {
                    if (!dataclass.QParts.ContainsKey("Field Welds"))
                    {
                        dataclass.QParts.Add("Field Welds", 1);
                    }
                    else
                    {
                        dataclass.QParts["Field Welds"]++;
                    }
                }

                // Gusset Plate
                iVer = -1;
                part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "Velnoto{0}GussetPlate", iLoc), ref iVer);
                connData.bGussetPlate = (iVer == 1);
                if (connData.bGussetPlate)
                {
                    if (!dataclass.QParts.ContainsKey("Gusset Plates"))
                    {
                        dataclass.QParts.Add("Gusset Plates", 1);
                    }
                    else
                    {
                        dataclass.QParts["Gusset Plates"]++;
                    }
                }
            } else { // No parts data in user properties

                // Read json data from file
                string data = string.Empty;
                string filename = string.Empty;
                // The JSON file is looked for in a "Velnoto" folder under the model directory,
                // under the name stored in the component's "VelnotoData" property.
                string folderName = model.GetInfo().ModelPath + "\\Velnoto\\";


                conn.GetUserProperty("VelnotoData", ref filename);
                // If the stored name is empty, Combine yields the folder itself. File.Exists is
                // false for a folder, so the dynamic property fallback is used.
                if (System.IO.File.Exists(System.IO.Path.Combine(folderName, filename)))
                {
                    data = System.IO.File.ReadAllText(System.IO.Path.Combine(folderName, filename));
                }

                // Read from dynamic string property if file not found
                if (string.IsNullOrEmpty(data))
                {
                    // Fallback source: the same JSON text stored directly on the component as a
                    // dynamic string.
                    conn.GetDynamicStringProperty("VelnotoDinData", ref data);
                }
                if (!string.IsNullOrEmpty(data))
                {
                    // Parses the text with the project's json reader into one root object that
                    // holds Session, PlateWashers and Connections.
                    System.IO.TextReader reader = new System.IO.StringReader(data);
                    json.JsonObject data_obj = json.JsonObject.ReadObject(ref reader);

                    json.JsonNamedValue session = data_obj.GetNamedValue("Session", -1);
                    // Replaces any timestamp on connData with the session's date_time_stamp, or an
                    // empty string when the key is absent.
                    connData.sTimeStamp = session.GetString("date_time_stamp", "", -1);

                    // Plate washers are optional. When absent, plate_washers stays null and the
                    // washer check below is skipped.
                    json.JsonNamedValue pws = data_obj.GetNamedValue("PlateWashers", -1);
                    List<json.JsonNamedValue> plate_washers = null;
                    if (pws != null)
                    {
                        plate_washers = pws.GetObjectList();
                    }

                    // Each named entry under "Connections" describes one connection. Its name is
                    // parsed as an integer id, which stays 0 when not numeric, and is used for
                    // plate washer matching.
                    foreach (json.JsonNamedValue connection in data_obj.GetNamedValue("Connections", -1).GetObjectList())
                    {
                        Int32 iConnId = 0;
                        Int32.TryParse(connection.sName, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out iConnId);
                        // Only the connection whose secondary_guid equals this part's GUID,
                        // ignoring case, is examined. The break at its end stops the loop after
                        // the first such entry.
                        if (connection.GetString("secondary_guid", string.Empty, 1).ToUpperInvariant() == part.Identifier.GUID.ToString().ToUpper())
                        {
                            string framing_type = connection.GetString("type", string.Empty, 1);
                            string connection_type = connection.GetString("connection_type", string.Empty, 1);

                            //Framing Condition
                            if (connData.eFramingCondition == "Other Conditions")
                            {
                                String[] ids_1 = connection.GetString("conn_type_group_ident", string.Empty, 1).Split(new char[] { '.' });
                                if (ids_1.Length >= 2)
                                {
                                    if (ids_1[0].ToUpper().Contains("VB"))
                                    {
                                        connData.eFramingCondition = ConnectionData.StringToFramingCondition(connData.sVelnotoFramingCondition, p.Name, bisColFlangeLoc, sColLoc);
                                        connData.sConnectionBas = connData.sVelnotoConnType;
                                    }
                                    else
                                    {
                                        connData.eFramingCondition = ConnectionData.StringToFramingCondition(ids_1[0], p.Name, bisColFlangeLoc, sColLoc);
                                        connData.sConnectionBas = ConnectionData.StringToConnectionTypes(ids_1[1]);
                                    }
                                }
                                else
                                {
                                    connData.eFramingCondition = "Other Conditions";
                                    connData.sConnectionBas = "Other Types";
                                }

                            }

                            // Each part group is looked up by name. A null result means the
                            // connection has no such group, and the matching part check below is
                            // skipped.
                            json.JsonNamedValue angle = connection.GetNamedValue("angle_group_id", 1);
                            json.JsonNamedValue shear = connection.GetNamedValue("shear_plate_id", 1);
                            json.JsonNamedValue stiffeners = connection.GetNamedValue("stiffener_group_id", 1);
                            json.JsonNamedValue doubler = connection.GetNamedValue("doubler_id", 1);
                            json.JsonNamedValue flange_plates = connection.GetNamedValue("flange_plate_id", 1);
                            json.JsonNamedValue hss_preps = connection.GetNamedValue("hss_beam_preps_id", 1);
                            json.JsonNamedValue preps = connection.GetNamedValue("beam_preps_id", 1);
                            json.JsonNamedValue gusset = connection.GetNamedValue("gusset_id", 1);
                            json.JsonNamedValue weld = null;
                            // Direct welds sit inside the beam preparation group, so weld stays
                            // null when there are no preps.
                            if (preps != null)
                            {
                                weld = preps.GetNamedValue("direct_weld_id_", 1);
                            }

                            //Main Column Stabilizer 
                            if (stiffeners != null)
                            {
                                // Check if we are in a column, or a girder
                                string sep = "to";
                                // Splits the framing label on "to" to get the supported member.
                                // For a label such as "Beam to Column Web" the pieces are "Beam "
                                // and " Column Web", so cond[1] names a column. A label without
                                // "to" gives one piece and no stiffener-type part is counted.
                                string[] cond = connData.eFramingCondition.Split(new string[] { sep }, StringSplitOptions.None);
                                if (cond.Length > 1)
                                {
                                    if (cond[1].Contains("Column"))
                                    {
                                        // With stiffeners at a column: an extended shear plate to
                                        // the column web, or a brace gusset to the web, counts as
                                        // a stabilizer plate.
                                        if (connection_type == "Extended Shear Plate")
                                        {
                                            if ((framing_type == "Beam to Column Web") || (framing_type == "VB - Gusset Plate to Column Web"))
                                            {
                                                connData.bMainColumnStabilizer = true;
                                                if (!dataclass.QParts.ContainsKey("Main Column Stabilizer Plate"))
                                                {
                                                    dataclass.QParts.Add("Main Column Stabilizer Plate", 1);
                                                }
                                                else
                                                {
                                                    dataclass.QParts["Main Column Stabilizer Plate"]++;
                                                }
                                            }
                                        }
                                        else if (connection_type == "Directly Welded Flanges with Extended Shear Plate" && framing_type == "Beam to Column Web")
                                        {
                                            connData.bMainColumnMoment = true;
                                            if (!dataclass.QParts.ContainsKey("Main Column Moment Plate"))
                                            {
                                                dataclass.QParts.Add("Main Column Moment Plate", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Main Column Moment Plate"]++;
                                            }
                                        }
                                        else if (framing_type == "Beam to Column Flange" && (connection_type.StartsWith("Directly Welded Flanges with") || connection_type.StartsWith("Bolted Flange Plates with")))
                                        {
                                            connData.bMainColumnStiffener = true;
                                            if (!dataclass.QParts.ContainsKey("Main Column Stiffener Plate"))
                                            {
                                                dataclass.QParts.Add("Main Column Stiffener Plate", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Main Column Stiffener Plate"]++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Main Girder Stiffener Plate
                                        connData.bMainGirderStiffener = true;
                                        if (!dataclass.QParts.ContainsKey("Main Girder Stiffener Plate"))
                                        {
                                            dataclass.QParts.Add("Main Girder Stiffener Plate", 1);
                                        }
                                        else
                                        {
                                            dataclass.QParts["Main Girder Stiffener Plate"]++;
                                        }
                                    }
                                }
                            }
                            // Main  Column Doubler 
                            if (doubler != null)
                            {
                                connData.bMainDoubler = true;
                                if (!dataclass.QParts.ContainsKey("Main Column Doubler Plate"))
                                {
                                    dataclass.QParts.Add("Main Column Doubler Plate", 1);
                                }
                                else
                                {
                                    dataclass.QParts["Main Column Doubler Plate"]++;
                                }
                            }
                            // Secondary Beam Doubler Plate
                            if (angle != null && angle.GetNamedValue("secondary_doubler_id", -1) != null)
                            {
                                connData.bSecondaryDoubler = true;
                                if (!dataclass.QParts.ContainsKey("Secondary Beam Doubler Plate"))
                                {
                                    dataclass.QParts.Add("Secondary Beam Doubler Plate", 1);
                                }
                                else
                                {
                                    dataclass.QParts["Secondary Beam Doubler Plate"]++;
                                }
                            }
                            if (shear != null && shear.GetNamedValue("doubler_id_", -1) != null)
                            {
                                connData.bSecondaryDoubler = true;

                                if (!dataclass.QParts.ContainsKey("Secondary Beam Doubler Plate"))
                                {
                                    dataclass.QParts.Add("Secondary Beam Doubler Plate", 1);
                                }
                                else
                                {
                                    dataclass.QParts["Secondary Beam Doubler Plate"]++;
                                }
                            }
                            if (flange_plates != null)
                            {
                                json.JsonNamedValue top_plates = flange_plates.GetNamedValue("top_deck_support_plate_id", -1);
                                // Deck support and filler plates count only when the named value
                                // is a JSON object, not merely present with another type.
                                if (top_plates != null && top_plates.Type == json.JValueType.jobject)
                                {
                                    //Deck Support Plate
                                    connData.bDeckSupport = true;
                                    if (!dataclass.QParts.ContainsKey("Deck Support Plates"))
                                    {
                                        dataclass.QParts.Add("Deck Support Plates", 1);
                                    }
                                    else
                                    {
                                        dataclass.QParts["Deck Support Plates"]++;
                                    }
                                }
                                json.JsonNamedValue fill_plates = flange_plates.GetNamedValue("fillerPlates", -1);
                                if (fill_plates != null && fill_plates.Type == json.JValueType.jobject)
                                {
                                    //Filler Plate
                                    connData.bFiller = true;
                                    if (!dataclass.QParts.ContainsKey("Shim/Filler Plates"))
                                    {
                                        dataclass.QParts.Add("Shim/Filler Plates", 1);
                                    }
                                    else
                                    {
                                        dataclass.QParts["Shim/Filler Plates"]++;
                                    }
                                }
                                // Main Column Moment Plate
                                if (connection_type.StartsWith("Bolted Flange Plates with"))
                                {
                                    if ((framing_type == "Beam to Column Flange") || (framing_type == "Beam to Column Web"))
                                    {
                                        connData.bMainColumnMoment = true;
                                        if (!dataclass.QParts.ContainsKey("Main Column Moment Plate"))
                                        {
                                            dataclass.QParts.Add("Main Column Moment Plate", 1);
                                        }
                                        else
                                        {
                                            dataclass.QParts["Main Column Moment Plate"]++;
                                        }
                                    }
                                }
                            }
                            // Plate Washers
                            if (plate_washers != null)
                            {
                                // A washer belongs to this connection when its connection_id
                                // equals the parsed connection name. The first match counts and
                                // ends the search, so washers add at most one per end.
                                foreach (json.JsonNamedValue plate_washer in plate_washers)
                                {
                                    int iConnId2 = plate_washer.GetInt("connection_id", 0, 2);
                                    if (iConnId == iConnId2)
                                    {
                                        connData.bPlateWasher = true;
                                        if (!dataclass.QParts.ContainsKey("Plate Washers"))
                                        {
                                            dataclass.QParts.Add("Plate Washers", 1);
                                        }
                                        else
                                        {
                                            dataclass.QParts["Plate Washers"]++;
                                        }
                                        break;
                                    }
                                }
                            }
                            // Field Weld Component
                            if (weld != null)
                            {
                                // Field welds are looked for in the direct top and bottom welds,
                                // the HSS slot welds, the shear plate weld and the angle main
                                // welds. A weld counts when its supplementary symbol is
                                // "FIELD_WELD".
                                json.JsonNamedValue weld_top = weld.GetNamedValue("top_weld_id", -1);
                                if (weld_top != null)
                                {
                                    string weld_type = weld_top.GetString("suppl_weld_symbol_1", "", 1);
                                    // The bFieldWelds guard lets only the first field weld found
                                    // for this end add to the tally, however many welds carry the
                                    // symbol.
                                    if (!connData.bFieldWelds)
                                    {
                                        if (weld_type != null && weld_type == "FIELD_WELD")
                                        {
                                            connData.bFieldWelds = true;
                                            if (!dataclass.QParts.ContainsKey("Field Welds"))
                                            {
                                                dataclass.QParts.Add("Field Welds", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Field Welds"]++;
                                            }
                                        }
                                    }
                                }
                                json.JsonNamedValue weld_bottom = weld.GetNamedValue("bottom_weld_id", -1);
                                if (weld_bottom != null)
                                {
                                    string weld_type = weld_bottom.GetString("suppl_weld_symbol_1", "", 1);
                                    if (!connData.bFieldWelds)
                                    {
                                        if (weld_type != null && weld_type == "FIELD_WELD")
                                        {
                                            connData.bFieldWelds = true;
                                            if (!dataclass.QParts.ContainsKey("Field Welds"))
                                            {
                                                dataclass.QParts.Add("Field Welds", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Field Welds"]++;
                                            }
                                        }
                                    }
                                }
                            }

                            if (hss_preps != null)
                            {
                                // HSS beam preparations carry their own top and bottom slot welds,
                                // checked with the same field-weld rule.
                                json.JsonNamedValue top_slot = hss_preps.GetNamedValue("top_slot_weld_id", -1);
                                if (top_slot != null)
                                {
                                    string weld_type = top_slot.GetString("suppl_weld_symbol_1", "", 1);
                                    if (!connData.bFieldWelds)
                                    {
                                        if (weld_type != null && weld_type == "FIELD_WELD")
                                        {
                                            connData.bFieldWelds = true;
                                            if (!dataclass.QParts.ContainsKey("Field Welds"))
                                            {
                                                dataclass.QParts.Add("Field Welds", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Field Welds"]++;
                                            }
                                        }
                                    }
                                }
                                json.JsonNamedValue bottom_slot = hss_preps.GetNamedValue("bottom_slot_weld_id", -1);
                                if (bottom_slot != null)
                                {
                                    string weld_type = bottom_slot.GetString("suppl_weld_symbol_1", "", 1);
                                    if (!connData.bFieldWelds)
                                    {
                                        if (weld_type != null && weld_type == "FIELD_WELD")
                                        {
                                            connData.bFieldWelds = true;
                                            if (!dataclass.QParts.ContainsKey("Field Welds"))
                                            {
                                                dataclass.QParts.Add("Field Welds", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Field Welds"]++;
                                            }
                                        }
                                    }
                                }
                            }

                            if (shear != null)
                            {
                                // The shear plate's weld is checked the same way as the direct
                                // welds.
                                json.JsonNamedValue weld_top = shear.GetNamedValue("weld_id_", -1);
                                if (weld_top != null)
                                {
                                    string weld_type = weld_top.GetString("suppl_weld_symbol_1", "", 1);
                                    if (!connData.bFieldWelds)
                                    {
                                        if (weld_type != null && weld_type == "FIELD_WELD")
                                        {
                                            connData.bFieldWelds = true;
                                            if (!dataclass.QParts.ContainsKey("Field Welds"))
                                            {
                                                dataclass.QParts.Add("Field Welds", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Field Welds"]++;
                                            }
                                        }
                                    }
                                }
                            }
                            if (angle != null)
                            {
                                // All main welds under the angle group are examined. The loop
                                // stops at the first field weld it counts.
                                foreach (json.JsonNamedValue prepWeld in angle.GetAllNamedValues("main_weld_id", 3))
                                {
                                    string weld_type = prepWeld.GetString("suppl_weld_symbol_1", "", 1);
                                    if (!connData.bFieldWelds)
                                    {
                                        if (weld_type != null && weld_type == "FIELD_WELD")
                                        {
                                            connData.bFieldWelds = true;
                                            if (!dataclass.QParts.ContainsKey("Field Welds"))
                                            {
                                                dataclass.QParts.Add("Field Welds", 1);
                                            }
                                            else
                                            {
                                                dataclass.QParts["Field Welds"]++;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            // Gusset Plate
                            if (gusset != null)
                            {
                                connData.bGussetPlate = true;
                                if (!dataclass.QParts.ContainsKey("Gusset Plates"))
                                {
                                    dataclass.QParts.Add("Gusset Plates", 1);
                                }
                                else
                                {
                                    dataclass.QParts["Gusset Plates"]++;
                                }
                            }
                            // Only the first connection entry for this part is used, even if the
                            // JSON lists the same secondary GUID more than once.
                            break;
                        }
                    }
                }      
                else {
                    // With neither a file nor a dynamic property, no part flags are set from this
                    // branch and the beam is listed as having no stored data.
                    BeamsNotStored.Add(part.Identifier.GUID.ToString().ToUpper());
                }
            }
        }

        /// <summary>
        /// Reads the seven per-end force values from the beam's user properties and stores each
        /// both as a number and as formatted text. It marks which kinds exist anywhere in the
        /// dataclass, then adds one to a single counter chosen by the combination of positive
        /// values.
        /// </summary>
        public static void ManageForces(ModelObject part, forcesData connData, BasicDataClass dataclass)
        {
            // The same "1" or "2" suffix as in GetVelnotoConnData picks the start or end
            // properties, for example "shear1" or "axialcomp2".
            string iLoc = connData.bConnStart ? "1" : "2";

            bool qShearVLoc = false;
            bool qShearHLoc = false;
            bool qAxialTLoc = false;
            bool qAxialCLoc = false;
            bool qMomentXXLoc = false;
            bool qMomentYYLoc = false;
            bool qTorsionLoc = false;
            bool qFatigueLoc = false;
            // Each value starts at -1 so that, if the read leaves it untouched, it is not greater
            // than zero and the force counts as absent.
            double tmp = -1;

            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "shear{0}", iLoc), ref tmp);
            connData.dVerticalShear = tmp;
            // Only strictly positive values count as present. A zero or negative stored value is
            // treated like a missing one.
            if (tmp > 0)
                qShearVLoc = true;
            // Shears, axial forces and fatigue load are formatted as forces, while the moment and
            // torsion values use the moment unit type.
            connData.sVerticalShear = UnitFormater.Format(tmp, UnitFormater.UnitType.Force, false, true);

            tmp = -1;
            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "shearZ{0}", iLoc), ref tmp);
            connData.dHorizontalShear = tmp;
            if (tmp > 0)
                qShearHLoc = true;
            connData.sHorizontalShear = UnitFormater.Format(tmp, UnitFormater.UnitType.Force, false, true);

            tmp = -1;
            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "axial{0}", iLoc), ref tmp);
            connData.dAxialTension = tmp;
            if (tmp > 0)
                qAxialTLoc = true;
            connData.sAxialTension = UnitFormater.Format(tmp, UnitFormater.UnitType.Force, false, true);

            tmp = -1;
            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "axialcomp{0}", iLoc), ref tmp);
            connData.dAxialCompression = tmp;
            if (tmp > 0)
                qAxialCLoc = true;
            connData.sAxialCompression = UnitFormater.Format(tmp, UnitFormater.UnitType.Force, false, true);

            tmp = -1;
            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "moment{0}", iLoc), ref tmp);
            connData.dMomentxx = tmp;
            if (tmp > 0)
                qMomentXXLoc = true;
            connData.sMomentxx = UnitFormater.Format(tmp, UnitFormater.UnitType.Moment, false, true);

            tmp = -1;
            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "VelnotoFatigueL{0}", iLoc), ref tmp);
            connData.dFatigueLoad = tmp;
            if (tmp > 0)
                qFatigueLoc = true;
            connData.sFatigueLoad = UnitFormater.Format(tmp, UnitFormater.UnitType.Force, false, true);

            tmp = -1;
            part.GetUserProperty(string.Format(CultureInfo.InvariantCulture, "torsion{0}", iLoc), ref tmp);
            connData.dTorsion = tmp;
            if (tmp > 0)
                qTorsionLoc = true;
            connData.sTorsion = UnitFormater.Format(tmp, UnitFormater.UnitType.Moment, false, true);


            // The exists flags only ever switch to true here and never back, so they record
            // whether any end in this dataclass had that kind of force.
            if (qShearVLoc)
                dataclass.QshearVexist = true;
            if (qShearHLoc)
                dataclass.QshearHexist = true;
            if (qAxialTLoc)
                dataclass.QaxialTexist = true;
            if (qAxialCLoc)
                dataclass.QaxialCexist = true;
            if (qMomentXXLoc)
                dataclass.QmomentXXexist = true;
            if (qMomentYYLoc)
                dataclass.QmomentYYexist = true;
            if (qTorsionLoc)
                dataclass.Qtorsionexist = true;
            if (qFatigueLoc)
                dataclass.Qfatigueexist = true;

            // Shear means vertical or horizontal shear, axial means tension or compression, and
            // moment means either moment flag. Each branch tests one combination of these groups
            // plus fatigue, with torsion absent.
            if ((qShearVLoc | qShearHLoc) && (!qAxialTLoc && !qAxialCLoc && !qMomentXXLoc && !qMomentYYLoc && !qTorsionLoc && !qFatigueLoc))
                dataclass.Qshearnum++;

            else if (!(qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && (!qMomentXXLoc && !qMomentYYLoc && !qTorsionLoc && !qFatigueLoc))
                dataclass.Qaxialnum++;

            else if (!(qShearVLoc | qShearHLoc) && !(qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && (!qTorsionLoc && !qFatigueLoc))
                dataclass.Qmomentnum++;

            else if (!(qShearVLoc | qShearHLoc) && !(qAxialTLoc | qAxialCLoc) && !(qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qfatiguenum++;


            else if ((qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && (!qMomentXXLoc && !qMomentYYLoc && !qTorsionLoc && !qFatigueLoc))
                dataclass.Qshearaxialnum++;

            else if ((qShearVLoc | qShearHLoc) && !(qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && (!qTorsionLoc && !qFatigueLoc))
                dataclass.Qshearmomentnum++;

            else if ((qShearVLoc | qShearHLoc) && !(qAxialTLoc | qAxialCLoc) && !(qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qshearfatiguenum++;


            else if (!(qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && (!qTorsionLoc && !qFatigueLoc))
                dataclass.Qaxialmomentnum++;

            else if (!(qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && !(qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qaxialfatiguenum++;


            else if (!(qShearVLoc | qShearHLoc) && !(qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qmomentfatiguenum++;


            else if ((qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && (!qTorsionLoc && !qFatigueLoc))
                dataclass.Qshearaxialmomentnum++;

            else if ((qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && !(qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qshearaxialfatiguenum++;

            else if ((qShearVLoc | qShearHLoc) && !(qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qshearmomentfatiguenum++;


            else if (!(qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qaxialmomentfatiguenum++;


            else if ((qShearVLoc | qShearHLoc) && (qAxialTLoc | qAxialCLoc) && (qMomentXXLoc | qMomentYYLoc) && !qTorsionLoc && qFatigueLoc)
                dataclass.Qshearaxialmomentfatiguenum++;


            else
                dataclass.QNoForcesnum++;
        }

        /// <summary>
        /// Finds a component on the part, other than "VelnotoConnection" or "GarleRix", that lies
        /// on the requested side. It returns the first match in enumeration order, or null.
        /// </summary>
        public static Tekla.Structures.Model.Connection GetOtherConn(Tekla.Structures.Model.Part part, bool end1)
        {
            ModelObjectEnumerator moE = part.GetComponents();
            foreach (ModelObject mo in moE)
            {
                Tekla.Structures.Model.Connection conn = mo as Tekla.Structures.Model.Connection;
                if (conn != null && conn.Name != "VelnotoConnection" && conn.Name != "GarleRix")
                {
                    // The component's origin is compared with the part's origin and with the point
                    // reached by adding the part's X-axis vector to that origin. Being nearer the
                    // first point puts it on the start side.
                    CoordinateSystem cs = part.GetCoordinateSystem();
                    CoordinateSystem cind = mo.GetCoordinateSystem();
                    double relDist1 = Distance.PointToPoint(cs.Origin, cind.Origin);
                    double relDist2 = Distance.PointToPoint(cs.Origin + cs.AxisX, cind.Origin);
                    // Distances are compared with <= and >=, so a component at equal distance from
                    // both points matches whichever end is asked for first.
                    if (end1 && relDist1 <= relDist2)
                    {
                        return mo as Tekla.Structures.Model.Connection;
                    }
                    if (!end1 && relDist1 >= relDist2)
                    {
                        return mo as Tekla.Structures.Model.Connection;
                    }
                }
            }
            // Null tells GetMoData that the end has no component of any kind, so it is recorded as
            // a free end.
            return null;
        }
    }
}
