/*
 * Records server-reported "no connection" results on Tekla model parts. SetNoConn resolves the
 * main and secondary parts from GUIDs and picks the secondary part's end. It may delete an
 * existing component at that end, then stamps end-specific user properties. Before each load value
 * is overwritten it is copied into a backup property, and finally a marker connection is inserted
 * between the two parts. Helpers hand data to a named pipe, clear paged user properties, merge
 * part assemblies, run Connect on a background thread and post its completion back, and convert
 * between GUIDs and identifiers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using Tekla.Structures;
using Tekla.Structures.Model;

namespace Velnoto;

public partial class Velnoto
{
    /// <summary>
    /// Raised through OnConnectCompleted with a null sender, on the context captured when
    /// ConnectAsync created its AsyncOperation.
    /// </summary>
    public static event AsyncCompletedEventHandler ConnectCompleted;

    /// <summary>
    /// Raised through OnConnectProgressChanged with a null sender.
    /// </summary>
    public static event EventHandler<ProgressChangedEventArgs> ConnectProgressChanged;

    /// <summary>
    /// Returns without changes if either GUID fails to resolve to a positive id or the selected
    /// object is not a Part; the reason argument only reaches the marker connection's Reason
    /// attribute.
    /// </summary>
    public static void SetNoConn(Model model, json.JsonNamedValue noconn, int sessionid, string sessiontitle, int jobid, string sSessionTimeStamp, string reason = "")
    {
        // Written wherever a load or backup has no value, so readers can tell "not set" apart from
        // a real zero.
        const double unset = int.MinValue;

        // GUIDs are upper-cased so the values stored below match the upper-case form produced by
        // GetGUID and the inserted connection's GUID.
        string mainGuid = noconn.GetString("main_guid").ToUpperInvariant();
        int mainId = GetId(model, mainGuid);
        if (mainId <= 0)
        {
            return;
        }
        if (!(model.SelectModelObject(new Identifier(mainId)) is Part mainPart))
        {
            return;
        }
        string secondaryGuid = noconn.GetString("secondary_guid").ToUpperInvariant();
        int secondaryId = GetId(model, secondaryGuid);
        if (secondaryId <= 0)
        {
            return;
        }
        if (!(model.SelectModelObject(new Identifier(secondaryId)) is Part secondaryPart))
        {
            return;
        }
        string connectionEnd = noconn.GetString("connection_end");
        int reasonId = noconn.GetInt("noconnect_reason_id", -1, -1);

        // endIndex stays 0 when connection_end matches neither end or the end-code report property
        // is missing; every property name below then gets suffix 0, for example
        // "VelnotoNoConnect0". endCode also stays 0, which skips the component cleanup.
        int endIndex = 0;
        int endCode = 0;
        if (connectionEnd == "CONN_CODE_END1" && secondaryPart.GetReportProperty("END1_CODE", ref endCode))
        {
            endIndex = 1;
        }
        else if (connectionEnd == "CONN_CODE_END2" && secondaryPart.GetReportProperty("END2_CODE", ref endCode))
        {
            endIndex = 2;
        }
        mainPart.SetUserProperty("VelnotoCurrGUID", mainGuid);
        secondaryPart.SetUserProperty("VelnotoCurrGUID", secondaryGuid);

        string subGroupType = noconn.GetString("sub_group_type");
        string connectingArea = noconn.GetString("connecting_area");
        string category = noconn.GetString("noconnect_category");
        string reasonText = noconn.GetString("noconnect_reason");
        string framing = GetConnType(subGroupType, connectingArea);
        string connectionId = string.Empty;
        string componentGuid = string.Empty;
        int reengineer = 0;
        string revised = string.Empty;
        // An existing component is looked up only for an end with a non-zero end code, through the
        // GUID stored on the secondary part for that end.
        if (endCode != 0)
        {
            secondaryPart.GetUserProperty(string.Format("VelnotoConnectionId{0}", endIndex), ref connectionId);
            secondaryPart.GetUserProperty(string.Format("Velnoto{0}CompGUID", endIndex), ref componentGuid);
            secondaryPart.GetUserProperty(string.Format("VelnotoReengineer{0}", endIndex), ref reengineer);
            if (!string.IsNullOrEmpty(componentGuid) && model.GetIdentifierByGUID(componentGuid).IsValid())
            {
                if (model.SelectModelObject(model.GetIdentifierByGUID(componentGuid)) is Connection existingComponent)
                {
                    existingComponent.GetUserProperty("VelnotoRevised", ref revised);
                    // The component is deleted if it is marked revised ("True"), the end is
                    // flagged for reengineering (1), or the reason id is 440.
                    if (revised == "True" || reengineer == 1 || reasonId == 440)
                    {
                        DeleteComponent(existingComponent, true);
                    }
                }
            }
        }

        // The JSON value's name is used as the connection id, the same value later given to the
        // marker's ConnId attribute.
        secondaryPart.SetUserProperty(string.Format("VelnotoNoConnect{0}", endIndex), noconn.sName);
        secondaryPart.SetUserProperty(string.Format("VelnotoNoConnectId{0}", endIndex), reasonId);
        secondaryPart.SetUserProperty(string.Format("VelnotoNoConnect{0}Txt", endIndex), reasonText);
        secondaryPart.SetUserProperty("VelnotoUrl", sServerUrl);
        secondaryPart.SetUserProperty(string.Format("VelnotoFraming{0}", endIndex), framing);
        secondaryPart.SetUserProperty(string.Format("VelnotoMainGUID{0}", endIndex), mainGuid);
        secondaryPart.SetUserProperty(string.Format("VelnotoSessionId{0}", endIndex), sessionid);
        secondaryPart.SetUserProperty(string.Format("VelnotoSessionName{0}", endIndex), sessiontitle);
        secondaryPart.SetUserProperty(string.Format("VelnotoNoConnCat{0}", endIndex), category);

        // Each load below follows the same pattern: copy the current value into a VelnotoNC backup
        // (or unset if absent), then write the new value from the JSON, treating 0 as absent.
        // Example: shear1 = 12.5 and vertical_shear = 0 gives VelnotoNCshear1 = 12.5 and shear1 =
        // -2147483648.
        double previousShear = 0d;
        if (secondaryPart.GetUserProperty(string.Format("shear{0}", endIndex), ref previousShear))
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCshear{0}", endIndex), previousShear);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCshear{0}", endIndex), unset);
        }
        double verticalShear = noconn.GetDouble("vertical_shear", 0d, -1);
        if (verticalShear != 0d)
        {
            secondaryPart.SetUserProperty(string.Format("shear{0}", endIndex), verticalShear);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("shear{0}", endIndex), unset);
        }

        // horizontal_shear is stored under shearZ, backed up as VelnotoNCshearZ.
        double previousShearZ = 0d;
        if (secondaryPart.GetUserProperty(string.Format("shearZ{0}", endIndex), ref previousShearZ))
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCshearZ{0}", endIndex), previousShearZ);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCshearZ{0}", endIndex), unset);
        }
        double horizontalShear = noconn.GetDouble("horizontal_shear", 0d, -1);
        if (horizontalShear != 0d)
        {
            secondaryPart.SetUserProperty(string.Format("shearZ{0}", endIndex), horizontalShear);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("shearZ{0}", endIndex), unset);
        }

        // axial_tension is stored under axial, backed up as VelnotoNCaxialT.
        double previousAxialTension = 0d;
        if (secondaryPart.GetUserProperty(string.Format("axial{0}", endIndex), ref previousAxialTension))
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCaxialT{0}", endIndex), previousAxialTension);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCaxialT{0}", endIndex), unset);
        }
        double axialTension = noconn.GetDouble("axial_tension", 0d, -1);
        if (axialTension != 0d)
        {
            secondaryPart.SetUserProperty(string.Format("axial{0}", endIndex), axialTension);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("axial{0}", endIndex), unset);
        }

        // axial_compression is stored under axialcomp, backed up as VelnotoNCaxialC.
        double previousAxialCompression = 0d;
        if (secondaryPart.GetUserProperty(string.Format("axialcomp{0}", endIndex), ref previousAxialCompression))
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCaxialC{0}", endIndex), previousAxialCompression);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCaxialC{0}", endIndex), unset);
        }
        double axialCompression = noconn.GetDouble("axial_compression", 0d, -1);
        if (axialCompression != 0d)
        {
            secondaryPart.SetUserProperty(string.Format("axialcomp{0}", endIndex), axialCompression);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("axialcomp{0}", endIndex), unset);
        }

        // moment_xx is stored under moment, backed up as VelnotoNCMomentXX.
        double previousMomentXX = 0d;
        if (secondaryPart.GetUserProperty(string.Format("moment{0}", endIndex), ref previousMomentXX))
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCMomentXX{0}", endIndex), previousMomentXX);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCMomentXX{0}", endIndex), unset);
        }
        double momentXX = noconn.GetDouble("moment_xx", 0d, -1);
        if (momentXX != 0d)
        {
            secondaryPart.SetUserProperty(string.Format("moment{0}", endIndex), momentXX);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("moment{0}", endIndex), unset);
        }

        // moment_yy is stored under momentY, backed up as VelnotoNCMomentYY.
        double previousMomentYY = 0d;
        if (secondaryPart.GetUserProperty(string.Format("momentY{0}", endIndex), ref previousMomentYY))
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCMomentYY{0}", endIndex), previousMomentYY);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCMomentYY{0}", endIndex), unset);
        }
        double momentYY = noconn.GetDouble("moment_yy", 0d, -1);
        if (momentYY != 0d)
        {
            secondaryPart.SetUserProperty(string.Format("momentY{0}", endIndex), momentYY);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("momentY{0}", endIndex), unset);
        }

        // torsion keeps its own name, backed up as VelnotoNCTorsion.
        double previousTorsion = 0d;
        if (secondaryPart.GetUserProperty(string.Format("torsion{0}", endIndex), ref previousTorsion))
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCTorsion{0}", endIndex), previousTorsion);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("VelnotoNCTorsion{0}", endIndex), unset);
        }
        double torsion = noconn.GetDouble("torsion", 0d, -1);
        if (torsion != 0d)
        {
            secondaryPart.SetUserProperty(string.Format("torsion{0}", endIndex), torsion);
        }
        else
        {
            secondaryPart.SetUserProperty(string.Format("torsion{0}", endIndex), unset);
        }

        // Marker component joining the two parts; name, number and the "standard" attribute file
        // are set before the objects and attributes, and everything is in place before Insert.
        Connection noConnection = new Connection();
        noConnection.Name = "GarleRix";
        noConnection.Number = -200000;
        noConnection.LoadAttributesFromFile("standard");
        noConnection.SetPrimaryObject(mainPart);
        noConnection.SetSecondaryObject(secondaryPart);
        noConnection.SetAttribute("JobId", jobid);
        noConnection.SetAttribute("SessionId", sessionid);
        noConnection.SetAttribute("ConnId", noconn.sName);
        noConnection.SetAttribute("ConnType", string.Empty);
        noConnection.SetAttribute("VelnotoUrl", sServerUrl);
        noConnection.SetAttribute("Reason", reason);
        // The category is set as a user property here, while the other values are attributes.
        noConnection.SetUserProperty("VelnotoNoConnCat", category);
        noConnection.SetAttribute("Username", Username);
        noConnection.SetAttribute("VelnotoVersion", VelnotoVersion);
        noConnection.SetAttribute("MainBeam", GetGUID(model, mainPart));
        noConnection.SetAttribute("SecondBeam", GetGUID(model, secondaryPart));
        noConnection.SetAttribute("sSessionTimeStamp", sSessionTimeStamp);
        // On success the new GUID is added to VelnotoNoCon and stored on the secondary part for
        // this end and on the connection itself; on failure a message goes to VelnotoErrors
        // instead.
        if (noConnection.Insert())
        {
            VelnotoNoCon.Add(noConnection.Identifier.GUID.ToString().ToUpper());
            secondaryPart.SetUserProperty(string.Format("Velnoto{0}NoCompGUID", endIndex), noConnection.Identifier.GUID.ToString().ToUpper());
            noConnection.SetUserProperty("BaseNoCompGuid", noConnection.Identifier.GUID.ToString().ToUpperInvariant());
            return;
        }
        VelnotoErrors.Add("GarleRix, Main GUID:" + mainGuid + ", Secondary GUID:" + secondaryGuid + " --> Could not be inserted");
    }

    /// <summary>
    /// Creates a pipe named "VelnotoPipe_" plus the prefix carrying the data and blocks in
    /// WaitForConnection; the result is 1 whenever that call returns.
    /// </summary>
    public static int SetData(ModelObject mo, string data, string prefix)
    {
        VelnotoPipe pipe = new VelnotoPipe("VelnotoPipe_" + prefix, data);
        pipe.WaitForConnection();
        return 1;
    }

    /// <summary>
    /// Blanks properties prefix1 through prefixN; with prefix "Data" and pages 3 it clears Data1,
    /// Data2 and Data3. Zero or negative pages clears nothing.
    /// </summary>
    public static void EraseData(ModelObject mo, string prefix, int pages)
    {
        int num = 0;
        while (num < pages)
        {
            num++;
            mo.SetUserProperty(prefix + num, string.Empty);
        }
    }

    /// <summary>
    /// Processes every list in aLists.lAssemblyLists in order, one SetAssembly call each.
    /// </summary>
    public static void AssembleAssemblies(Model model)
    {
        foreach (AssemblyList lAssemblyList in aLists.lAssemblyLists)
        {
            SetAssembly(model, lAssemblyList);
        }
    }

    /// <summary>
    /// Adds the assembly of each listed part to the beam's assembly, skipping ids that do not
    /// resolve to a Part, and commits once with Modify after the loop.
    /// </summary>
    public static void SetAssembly(Model model, AssemblyList alist)
    {
        ArrayList arrayList = new ArrayList();
        Assembly assembly = (model.SelectModelObject(new Identifier(alist.iBeamId)) as Part).GetAssembly();
        foreach (int lPartId in alist.lPartIds)
        {
            if (!(model.SelectModelObject(new Identifier(lPartId)) is Part part))
            {
                continue;
            }
            Assembly assembly2 = part.GetAssembly();
            assembly.Add(assembly2);
            if (alist.bExplodeSubs)
            {
                arrayList.Add(assembly2);
            }
        }
        assembly?.Modify();
        // The added sub-assemblies must be selected in the model UI before the explode macro runs,
        // since the macro works on the current selection.
        if (alist.bExplodeSubs)
        {
            new Tekla.Structures.Model.UI.ModelObjectSelector().Select(arrayList);
            RunExplodeSubMacro();
        }
    }

    /// <summary>
    /// On the first call the assembly is taken from the beam and passed back by ref so later calls
    /// add to the same one; this overload does not call Modify, so the caller must commit. The
    /// beam's property is set to int.MinValue even when partId does not resolve to a Part.
    /// </summary>
    public static void SetAssembly(Model model, ref Assembly assembly, Part beam, string propertyName, int partId, ArrayList selectobjs = null)
    {
        if (assembly == null)
        {
            assembly = beam.GetAssembly();
            assembly.Select();
        }
        if (model.SelectModelObject(new Identifier(partId)) is Part part)
        {
            Assembly assembly2 = part.GetAssembly();
            assembly.Add(assembly2);
            selectobjs?.Add(assembly2);
        }
        beam.SetUserProperty(propertyName, int.MinValue);
    }

    /// <summary>
    /// A non-null logger replaces the static logger. The AsyncOperation captures the caller's
    /// synchronization context and is passed both as Connect's argument and as the callback state;
    /// Connect runs through delegate BeginInvoke on a pool thread.
    /// </summary>
    public static void ConnectAsync(ILogger ilogger = null)
    {
        if (ilogger != null)
        {
            logger = ilogger;
        }
        AsyncOperation asyncOperation = AsyncOperationManager.CreateOperation(null);
        new ConnectDelegate(Connect).BeginInvoke(asyncOperation, ConnectCompletedCallback, asyncOperation);
    }

    /// <summary>
    /// Runs on the worker thread; EndInvoke completes the asynchronous call and rethrows any
    /// exception Connect raised.
    /// </summary>
    private static void ConnectCompletedCallback(IAsyncResult ar)
    {
        AsyncOperation asyncOperation = (AsyncOperation)ar.AsyncState;
        ((ConnectDelegate)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        // The completion reports no error and no cancellation.
        AsyncCompletedEventArgs e = new AsyncCompletedEventArgs(null, cancelled: false, null);
        // Marshals the event to the captured context and ends the operation, so the AsyncOperation
        // cannot be used after this.
        asyncOperation.PostOperationCompleted(delegate(object state)
        {
            OnConnectCompleted((AsyncCompletedEventArgs)state);
        }, e);
    }

    private static void OnConnectCompleted(AsyncCompletedEventArgs e)
    {
        if (Velnoto.ConnectCompleted != null)
        {
            Velnoto.ConnectCompleted(null, e);
        }
    }

    private static void OnConnectProgressChanged(ProgressChangedEventArgs e)
    {
        if (Velnoto.ConnectProgressChanged != null)
        {
            Velnoto.ConnectProgressChanged(null, e);
        }
    }

    /// <summary>
    /// ReplaceObj sets text to the value it could not match; a non-empty text becomes an exception.
    /// With replaceall the message is generic; otherwise it names the value and the id parsed from
    /// sName, which is 0 when sName is not numeric.
    /// </summary>
    private static void ReplaceObject(string mainId, string secondaryId, json.JsonNamedValue origobj, Log.PartType type, List<json.JsonNamedValue> objlist, string fieldname, bool replaceall = false, bool keepid = false)
    {
        string text = string.Empty;
        origobj.ReplaceObj(fieldname, objlist, ref text, -1, replaceall, keepid);
        if (!string.IsNullOrEmpty(text))
        {
            if (replaceall)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "Could not find all objects to match {0} for at least one {1}.", fieldname, Log.TypeString(type)));
            }
            int.TryParse(origobj.sName, NumberStyles.Any, CultureInfo.InvariantCulture, out var result);
            throw new Exception(string.Format(CultureInfo.InvariantCulture, "Could not find an object to match {0} = {1} for a {2} with id = {3}.", fieldname, text, Log.TypeString(type), result));
        }
    }

    /// <summary>
    /// Returns 0 when no identifier is found; callers treat 0 or less as not found.
    /// </summary>
    public static int GetId(Model model, string guid)
    {
        Identifier identifierByGUID = model.GetIdentifierByGUID(guid);
        if (identifierByGUID != null)
        {
            return identifierByGUID.ID;
        }
        return 0;
    }

    /// <summary>
    /// Returns an empty string for a null object, otherwise the upper-case GUID.
    /// </summary>
    public static string GetGUID(Model model, ModelObject mo)
    {
        if (mo != null)
        {
            return model.GetGUIDByIdentifier(mo.Identifier).ToUpperInvariant();
        }
        return string.Empty;
    }
}
