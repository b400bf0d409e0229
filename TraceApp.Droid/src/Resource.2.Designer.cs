#pragma warning disable 1591

namespace TraceApp.Droid {
    
    
    /// <summary>
    ///  This file is auto-generated and not intended to be modified manually. If there are errors, rebuild, and or clean the project.
    /// </summary>
    public partial class Resource {
        public partial class Style {
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
