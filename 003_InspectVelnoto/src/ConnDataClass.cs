using System.Collections.Generic;
using Tekla.Structures.Model;

namespace InspectVelnoto
{
    // Which forces the ends of one category carry, and how many ends carry each combination of them (ModelData.ManageForces).
    public class BasicDataClass
    {
        /// <summary>
        /// Raised when any end in the category has that force above 0. They are never lowered, so
        /// each audit starts from a new instance.
        /// </summary>
        public bool QshearVexist, QshearHexist, QaxialTexist, QaxialCexist, QmomentXXexist, QmomentYYexist, Qtorsionexist, Qfatigueexist;

        /// <summary>
        /// Each end adds to exactly one of these counters.
        /// </summary>
        public int Qshearnum, Qaxialnum, Qmomentnum, Qfatiguenum;
        public int Qshearaxialnum, Qshearmomentnum, Qshearfatiguenum, Qaxialmomentnum, Qaxialfatiguenum, Qmomentfatiguenum;
        public int Qshearaxialmomentnum, Qshearaxialfatiguenum, Qshearmomentfatiguenum, Qaxialmomentfatiguenum;
        public int Qshearaxialmomentfatiguenum, QNoForcesnum;
    }

    // One category of beam ends (Velnoto ok, Velnoto error, no connection): the ends by "<beam guid>_<end>" and their counts by group.
    public class ConnDataClass : BasicDataClass
    {
        /// <summary>
        /// Keyed "&lt;beam guid&gt;_1" for the start or "_2" for the end. In noConndata the values
        /// only fill the count.
        /// </summary>
        public Dictionary<string, ConnectionData> connData = new Dictionary<string, ConnectionData>();
        public Dictionary<string, int> QConnSessions = new Dictionary<string, int>();
        public Dictionary<string, int> QFramingCond = new Dictionary<string, int>();
        public Dictionary<string, int> QConnTypes = new Dictionary<string, int>();
        public Dictionary<string, int> QParts = new Dictionary<string, int>();
        /// <summary>
        /// Keys are "Iterated", "Mandated", "Estimating-only Detail" or "UnKnown".
        /// </summary>
        public Dictionary<string, int> QResultTypes = new Dictionary<string, int>();
    }

    // A beam end that Velnoto did not connect: the no-connection data Velnoto Connect (004 core SetNoConn) put on the beam.
    public class NoConnectionData : ConnectionData
    {
        public NoConnectionData(string id, string beamGUID, bool end1) : base(id, string.Empty, beamGUID, end1)
        {
            // 1 for the start and 2 for the end, as in "Velnoto1NoCompGUID".
            int n = end1 ? 1 : 2;
            ModelObject beam = ModelData.model.SelectModelObject(ModelData.model.GetIdentifierByGUID(beamGUID));
            // A beam that cannot be selected keeps what the base constructor set.
            if (beam == null)
                return;
            beam.GetUserProperty("Velnoto" + n + "NoCompGUID", ref sComponentGUID);
            beam.GetUserProperty("VelnotoNoConnectId" + n, ref sNoConnReason);
            beam.GetUserProperty("VelnotoNoConnCat" + n, ref sNoConnCategory);
            beam.GetUserProperty("VelnotoNoConnect" + n + "Txt", ref sNoConnReasonTxt);
            beam.GetUserProperty("VelnotoSessionName" + n, ref sSessionName);
        }
    }

    // A beam end joined by a component other than Velnoto's.
    public class OtherConnectionData : ConnectionData
    {
        public OtherConnectionData(string id, string connGUID, string beamGUID, bool end1) : base(id, connGUID, beamGUID, end1)
        {
        }
    }

    // One no-connection reason: its category, text and the number of ends that have it.
    public class noconnection
    {
        public string category;
        public string reason;
        public int number;
    }
}
