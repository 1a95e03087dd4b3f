/*
 * Code-behind for a popup page of Wi-Fi network settings with an expandable advanced options area
 * and expandable proxy and static IP sections. When the page appears it hands three tap handlers
 * to the bound view model, which invokes them. Each handler animates section heights and opacity
 * over one second, rotates an arrow image, then flips the matching visibility flag on the view
 * model. Every branch is chosen by reading those flags, so they must match what is on screen.
 * Collapsing advanced options also collapses any open proxy or static IP section and clears both
 * flags.
 */
using TorreVia.Controls;
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogWiFiNetworkSettings : CustomPopupPage
    {
        /// <summary>
        /// Target heights for the expanded sections. Opening proxy or static IP also grows the
        /// advanced options area by the same amount, so with advanced open at 130 and proxy opened
        /// it goes from 130 to 390.
        /// </summary>
        private int _advancedHeight = 130;
        private int _proxyHeight = 260;
        private int _staticIPHeight = 340;

        public DialogWiFiNetworkSettings()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Returning true suppresses the platform's default back navigation in every case, even
        /// when no view model is bound and nothing runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            DialogWiFiNetworkSettingsViewModel viewModel =
                BindingContext as DialogWiFiNetworkSettingsViewModel;

            if (viewModel is not null) viewModel.BackCommand.Execute(null);

            return true;
        }

        /// <summary>
        /// Runs on each appearance. Plain assignment replaces the earlier handlers rather than
        /// adding more. If BindingContext is set only after this point, no handlers are assigned.
        /// </summary>
        protected override void OnAppearing()
        {
            DialogWiFiNetworkSettingsViewModel viewModel =
                BindingContext as DialogWiFiNetworkSettingsViewModel;

            if (viewModel is not null)
            {
                viewModel.ProxyTitleTappedAction = ExecuteProxyTitleTappedAction;
                viewModel.StaticIPTitleTappedAction = ExecuteStaticIPTitleTappedAction;
                viewModel.AdvancedOptionsTappedAction = ExecuteAdvancedOptionsTappedAction;
            }
        }

        private void ExecuteProxyTitleTappedAction()
        {
            DialogWiFiNetworkSettingsViewModel viewModel =
                BindingContext as DialogWiFiNetworkSettingsViewModel;

            if (viewModel.IsProxyVisible)
            {
                stkProxy.FadeTo(0, 1000, Easing.CubicOut);
                // Animate rate 16 ms per frame and length 1000 ms. Starting an animation under a
                // name already running on the same element aborts the earlier one, so a quick
                // second tap restarts from the given start value.
                stkProxy.Animate("invis", input => stkProxy.HeightRequest = input,
                    _proxyHeight, 0, 16, 1000, Easing.CubicOut);
                // Starts from the rendered Height rather than a fixed value. If a previous
                // animation is still running, the end point is offset from that intermediate
                // height.
                stkAdvancedOptions.Animate("invis1", input => stkAdvancedOptions.HeightRequest = input,
                    stkAdvancedOptions.Height, stkAdvancedOptions.Height - _proxyHeight, 16, 1000, Easing.CubicOut);

                // The title label is visible only while its section is collapsed. Arrow rotation 0
                // marks collapsed and 180 marks expanded.
                lblProxy.FadeTo(1, 1000, Easing.CubicOut);
                this.img_proxyArrow.Rotation = 0;
            }
            else
            {
                stkProxy.Animate("invis", input => stkProxy.HeightRequest = input,
                    0, _proxyHeight, 16, 1000, Easing.CubicOut);
                stkAdvancedOptions.Animate("invis1", input => stkAdvancedOptions.HeightRequest = input,
                    stkAdvancedOptions.Height, stkAdvancedOptions.Height + _proxyHeight, 16, 1000, Easing.CubicOut);

                stkProxy.FadeTo(1, 1000, Easing.CubicOut);
                lblProxy.FadeTo(0, 1000, Easing.CubicOut);
                this.img_proxyArrow.Rotation = 180;
            }

            // Flipped after the animations are started, so the branch above always reflects the
            // state before the tap.
            viewModel.IsProxyVisible = !viewModel.IsProxyVisible;
        }

        private void ExecuteStaticIPTitleTappedAction()
        {
            DialogWiFiNetworkSettingsViewModel viewModel =
                BindingContext as DialogWiFiNetworkSettingsViewModel;

            if (viewModel.IsStaticIPVisible)
            {
                stkStaticIP.FadeTo(0, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", input => stkStaticIP.HeightRequest = input,
                    _staticIPHeight, 0, 16, 1000, Easing.CubicOut);
                stkAdvancedOptions.Animate("invis1", input => stkAdvancedOptions.HeightRequest = input,
                    stkAdvancedOptions.Height, stkAdvancedOptions.Height - _staticIPHeight, 16, 1000, Easing.CubicOut);

                lblStaticIP.FadeTo(1, 1000, Easing.CubicOut);
                img_staticIpArrow.Rotation = 0;
            }
            else
            {
                stkStaticIP.FadeTo(1, 1000, Easing.CubicOut);
                stkStaticIP.Animate("invis", input => stkStaticIP.HeightRequest = input,
                    0, _staticIPHeight, 16, 1000, Easing.CubicOut);
                stkAdvancedOptions.Animate("invis1", input => stkAdvancedOptions.HeightRequest = input,
                    stkAdvancedOptions.Height, stkAdvancedOptions.Height + _staticIPHeight, 16, 1000, Easing.CubicOut);

                lblStaticIP.FadeTo(0, 1000, Easing.CubicOut);
                img_staticIpArrow.Rotation = 180;
            }

            // Same toggle rule as the proxy section: the flag records the state the animations
            // just moved to.
            viewModel.IsStaticIPVisible = !viewModel.IsStaticIPVisible;
        }

        private void ExecuteAdvancedOptionsTappedAction()
        {
            DialogWiFiNetworkSettingsViewModel viewModel =
                BindingContext as DialogWiFiNetworkSettingsViewModel;

            if (viewModel.IsAdvancedOptionsVisible)
            {
                stkAdvancedOptions.FadeTo(0, 1000, Easing.CubicOut);
                // Shrinking from the current Height to 0 also absorbs any height added by open
                // proxy or static IP sections.
                stkAdvancedOptions.Animate("invis", input => stkAdvancedOptions.HeightRequest = input,
                    stkAdvancedOptions.Height, 0, 16, 1000, Easing.CubicOut);

                // Open sections are closed directly without resizing the advanced area, since that
                // area is already animating to 0.
                if (viewModel.IsStaticIPVisible)
                {
                    stkStaticIP.FadeTo(0, 1000, Easing.CubicOut);
                    stkStaticIP.Animate("invis", input => stkStaticIP.HeightRequest = input,
                        _staticIPHeight, 0, 16, 1000, Easing.CubicOut);
                    lblStaticIP.FadeTo(1, 1000, Easing.CubicOut);
                    img_staticIpArrow.Rotation = 0;
                }

                if (viewModel.IsProxyVisible)
                {
                    stkProxy.FadeTo(0, 1000, Easing.CubicOut);
                    stkProxy.Animate("invis", input => stkProxy.HeightRequest = input,
                        _proxyHeight, 0, 16, 1000, Easing.CubicOut);
                    lblProxy.FadeTo(1, 1000, Easing.CubicOut);
                    img_proxyArrow.Rotation = 0;
                }

                img_AdvancedArrow.Rotation = 0;
                // Both flags are cleared, so the next expand starts with both sections closed.
                viewModel.IsStaticIPVisible = false;
                viewModel.IsProxyVisible = false;
            }
            else
            {
                stkAdvancedOptions.FadeTo(1, 1000, Easing.CubicOut);
                // Grows only to the base height, which matches the closed state that collapsing
                // left both sections in.
                stkAdvancedOptions.Animate("invis", input => stkAdvancedOptions.HeightRequest = input,
                    0, _advancedHeight, 16, 1000, Easing.CubicOut);
                img_AdvancedArrow.Rotation = 180;
            }

            viewModel.IsAdvancedOptionsVisible = !viewModel.IsAdvancedOptionsVisible;
        }
    }
}
