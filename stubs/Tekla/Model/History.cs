// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model.History): modification stamps and the objects
// modified since a stamp. The model folder's model.xml keeps a counter that each commit that changes something
// raises, and each object keeps the counter of the commit that last changed it (see ModelStore.Commit).
namespace Tekla.Structures.Model.History
{
    /// <summary>A point in the model's history: the local commit counter; ServerStamp is 0 (single-user model).</summary>
    public class ModificationStamp
    {
        public int LocalStamp { get; set; }

        public int ServerStamp { get; set; }

        public ModificationStamp(int localStamp, int serverStamp)
        {
            LocalStamp = localStamp;
            ServerStamp = serverStamp;
        }
    }

    public static class ModelHistory
    {
        /// <summary>The stamp of the model as last saved (read again when another program committed).</summary>
        public static ModificationStamp GetCurrentModificationStamp()
        {
            ModelStore.Open();
            return new ModificationStamp(ModelStore.Stamp, 0);
        }

        /// <summary>The objects that commits after the given stamp changed or made.</summary>
        public static ModelObjectEnumerator GetModifiedObjects(ModificationStamp stamp)
        {
            ModelStore.Open();
            return new ModelObjectEnumerator(System.Linq.Enumerable.Where(ModelStore.All, r => r.Modified > stamp.LocalStamp));
        }
    }
}
