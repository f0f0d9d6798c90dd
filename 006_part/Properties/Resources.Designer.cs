namespace TorroVel.Properties {
    using System;

    /// <summary>The strongly typed resources of TorroVel (Resources.resx).</summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("TorroVel.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>The selection filter file "VelnotoComponents.SObjGrp": components named VelnotoConnection or GarleRix.</summary>
        internal static string VelnotoComponents {
            get {
                return ResourceManager.GetString("VelnotoComponents");
            }
        }
    }
}
