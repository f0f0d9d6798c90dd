/*
 * Holds the string values a Tekla Structures plugin binds by attribute key, each public field
 * matched through StructuresField to the quoted key rather than to its field name.
 */
using Tekla.Structures.Plugins;

namespace Velnoto
{
    public class StructuresData
    {
        [StructuresField("Name")] public string name;
        [StructuresField("JobId")] public string jobid;
        [StructuresField("SessionId")] public string sessionid;
        /// <summary>
        /// The ten numbered ConnId slots, 0 through 9, are separate fields, so an eleventh value
        /// needs a new field and key.
        /// </summary>
        [StructuresField("ConnId_0")] public string connid_0;
        [StructuresField("ConnId_1")] public string connid_1;
        [StructuresField("ConnId_2")] public string connid_2;
        [StructuresField("ConnId_3")] public string connid_3;
        [StructuresField("ConnId_4")] public string connid_4;
        [StructuresField("ConnId_5")] public string connid_5;
        [StructuresField("ConnId_6")] public string connid_6;
        [StructuresField("ConnId_7")] public string connid_7;
        [StructuresField("ConnId_8")] public string connid_8;
        [StructuresField("ConnId_9")] public string connid_9;
        [StructuresField("VelnotoUrl")] public string velnoto_url;
        [StructuresField("BaseCompGuid")] public string baseCompGuid;
        [StructuresField("Username")] public string username;
        /// <summary>
        /// The field name qnectversion differs from its bound key VelnotoVersion; code uses the
        /// field, stored data uses the key.
        /// </summary>
        [StructuresField("VelnotoVersion")] public string qnectversion;
        [StructuresField("VelnotoRevised")] public string VelnotoRevised;
        [StructuresField("MainBeam")] public string MainBeam;
        [StructuresField("SecondBeam")] public string SecondBeam;

    }
}
