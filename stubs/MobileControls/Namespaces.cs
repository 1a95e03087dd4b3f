// Stand-in for the maker's MobileControls library, written from TorreVia's calls: namespaces the
// app imports but takes nothing from; each needs one type so that its using compiles.
namespace MobileControls.Extensions { public static class MobileControlsExtensionsNamespace { } }
namespace MobileControls.Helpers { public static class MobileControlsHelpersNamespace { } }
namespace MobileControls.Models.BLE { public static class MobileControlsModelsBleNamespace { } }
namespace MobileControls.CustomRenderers { public static class MobileControlsCustomRenderersNamespace { } }
namespace MobileControls.Common.Extensions { public static class MobileControlsCommonExtensionsNamespace { } }
namespace MobileControls.Common.Controls { public static class MobileControlsCommonControlsNamespace { } }
namespace MobileControls.Common.Helper { public static class MobileControlsCommonHelperNamespace { } }
namespace MobileControls.Common.Constants { public static class MobileControlsCommonConstantsNamespace { } }
