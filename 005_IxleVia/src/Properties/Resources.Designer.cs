namespace IxleVia.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc. (Resources.resx)
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("IxleVia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>Not enough parts selected. Please select at least two beams, columns or plates to export.</summary>
        internal static string NotEnoughPartsSelected {
            get { return ResourceManager.GetString("NotEnoughPartsSelected", resourceCulture); }
        }

        /// <summary>not exported, GUID </summary>
        internal static string NotExportedMessage1 {
            get { return ResourceManager.GetString("NotExportedMessage1", resourceCulture); }
        }
    }
}
