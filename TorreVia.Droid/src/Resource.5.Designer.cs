#pragma warning disable 1591

namespace TorreVia.Droid {
    
    
    /// <summary>
    ///  Field and method mapping for Android resources
    /// </summary>
    public partial class Resource {
        
        public partial class Styleable {
            
            private Styleable() {
            }
        }

        /// <summary>The resource file XML object</summary>
        public partial class Xml {
            /// <summary>The image_share_filepaths resource XML</summary>
            public const int image_share_filepaths = 2131755008;

            /// <summary>The standalone_badge resource XML</summary>
            public const int standalone_badge = 2131755009;

            /// <summary>The standalone_badge_gravity_bottom_end resource XML</summary>
            public const int standalone_badge_gravity_bottom_end = 2131755010;

            /// <summary>The standalone_badge_gravity_bottom_start resource XML</summary>
            public const int standalone_badge_gravity_bottom_start = 2131755011;

            /// <summary>The standalone_badge_gravity_top_start resource XML</summary>
            public const int standalone_badge_gravity_top_start = 2131755012;

            /// <summary>The standalone_badge_offset resource XML</summary>
            public const int standalone_badge_offset = 2131755013;

            /// <summary>The xamarin_essentials_fileprovider_file_paths resource XML</summary>
            public const int xamarin_essentials_fileprovider_file_paths = 2131755014;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
