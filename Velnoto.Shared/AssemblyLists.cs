using System.Collections.Generic;
using System.Linq;

namespace Velnoto
{
    // The parts that a component bolted to a beam and that Velnoto Connect joins into the beam's assembly.
    public class AssemblyList
    {
        public int iBeamId;
        public bool bExplodeSubs;
        public List<int> lPartIds = new List<int>();
    }

    public class AssemblyLists
    {
        public List<AssemblyList> lAssemblyLists = new List<AssemblyList>();

        // Adds the lists of another component, one list per beam.
        public void ConcatLists(AssemblyLists other)
        {
            foreach (AssemblyList list in other.lAssemblyLists)
            {
                AssemblyList mine = lAssemblyLists.FirstOrDefault(l => l.iBeamId == list.iBeamId);
                if (mine == null)
                {
                    lAssemblyLists.Add(mine = new AssemblyList { iBeamId = list.iBeamId });
                }
                mine.bExplodeSubs |= list.bExplodeSubs;
                mine.lPartIds.AddRange(list.lPartIds.Where(id => !mine.lPartIds.Contains(id)));
            }
        }
    }
}
