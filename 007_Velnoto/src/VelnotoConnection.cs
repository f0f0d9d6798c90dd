using System.Collections.Generic;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;

namespace Velnoto
{
    // The "VelnotoConnection" component that Velnoto Connect (004) inserts for each designed connection.
    [Plugin("VelnotoConnection")]
    public class VelnotoConnection : ConnectionBase
    {
        // Stiffener plates made in this run, by stiffener id (shared between the connections of a component).
        public static Dictionary<int, ContourPlate> stiffeners = new Dictionary<int, ContourPlate>();
        // The Tekla component being run.
        public static Tekla.Structures.Model.Connection currentConn;
        // GUIDs of earlier Velnoto components this one was designed with (comp "connParents").
        public static string[] connParents;
        // True while an angle brace is moved onto its gusset (AngleBeamPreps).
        public static bool angleMoved;
        // Result of the run; false marks the component as revised.
        public static bool Connresult;

        private readonly StructuresData data;

        public VelnotoConnection(StructuresData data)
        {
            this.data = data;
        }

        public override bool Run()
        {
            // TODO: Run is written by the next issue
            return false;
        }
    }
}
