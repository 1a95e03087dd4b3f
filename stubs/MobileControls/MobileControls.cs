// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the library's
// start (Init registers the CommonDialog popup for Prism navigation) and the CommonDialog settings.
using global::MobileControls.Views;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace MobileControls
{
    public static class MobileControls
    {
        public const string CommonDialogName = "CommonDialog";

        internal static Style TitleStyle { get; private set; }
        internal static Style ContentStyle { get; private set; }
        internal static Style ButtonsStyle { get; private set; }
        internal static LayoutOptions ButtonsAlignment { get; private set; } = LayoutOptions.Center;
        internal static bool DialogLines { get; private set; } = true;

        /// <summary>Makes "CommonDialog" navigable in the app's container.</summary>
        public static void Init(Application app, INavigationService navigationService)
        {
            if ((app as PrismApplicationBase)?.Container is IContainerRegistry registry)
                registry.RegisterCommonDialog();
        }

        /// <summary>Registers the CommonDialog popup and its view model by the name "CommonDialog".</summary>
        public static void RegisterCommonDialog(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<CommonDialog, CommonDialogViewModel>(CommonDialogName);
        }

        public static void SetCommonDialogTitleStyle(Style style) => TitleStyle = style;

        public static void SetCommonDialogContentStyle(Style style) => ContentStyle = style;

        public static void SetCommonDialogButtonsStyle(Style style) => ButtonsStyle = style;

        public static void SetCommonDialogButtonsAlignment(LayoutOptions alignment) => ButtonsAlignment = alignment;

        /// <summary>The CommonDialog shows no separator line.</summary>
        public static void DisableDialogLines() => DialogLines = false;
    }
}
