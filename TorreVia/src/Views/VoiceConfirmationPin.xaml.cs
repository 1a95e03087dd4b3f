/*
 * Code-behind for a page of four PIN entry boxes (txtOne to txtFour) that moves focus forward as
 * each box fills, moves it back as boxes are emptied, and hides the keyboard after the fourth box.
 * The page hides its navigation bar and sends hardware back presses to the view model's
 * BackCommand. The text-change and backspace handlers share the same backward focus chain, and
 * both log exceptions instead of letting them escape.
 */
using TorreVia.Common.DependancyService;
using TorreVia.ViewModels;
using MobileControls.Common.Utils;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceConfirmationPin : ContentPage
    {
        public VoiceConfirmationPin()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null && BindingContext is VoiceConfirmationPinViewModel vmBase)
            {
                vmBase.BackCommand.Execute(null);
            }
            // Returning true marks the back press as handled, so the platform never pops the page,
            // even when BindingContext is not a VoiceConfirmationPinViewModel and no command runs.
            return true;
        }

        private void txtPin_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null)
                {
                    // Whitespace-only input is cleared; the resulting change to null raises
                    // TextChanged again, and the null check above skips it.
                    if (e.NewTextValue.Trim() == string.Empty)
                    {
                        ((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).Text = null;
                    }
                    else if (((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).MaxLength == ((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).Text?.Length)
                    {
                        // Only the first character is tested; with MaxLength 1, typing "7" fills
                        // the box and focus advances, while typing "a" clears the box so the user
                        // stays on it.
                        var isNumber = char.IsDigit(e.NewTextValue, 0);
                        if (isNumber)
                        {
                            if (sender == txtOne)
                            {
                                txtTwo.Focus();
                            }
                            else if (sender == txtTwo)
                            {
                                txtThree.Focus();
                            }
                            else if (sender == txtThree)
                            {
                                txtFour.Focus();
                            }
                            else if (sender == txtFour)
                            {
                                // The fourth box has no successor, so the keyboard is hidden
                                // through the platform-specific IKeyboardHelper resolved from
                                // DependencyService.
                                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                            }
                        }
                        else
                        {
                            ((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).Text = null;
                        }
                    }
                    else if (string.IsNullOrEmpty(((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).Text))
                    {
                        // Reached when a box has just been emptied, such as by deleting its digit;
                        // txtOne has no predecessor, so it keeps focus.
                        if (sender == txtTwo)
                        {
                            txtOne.Focus();
                        }
                        else if (sender == txtThree)
                        {
                            txtTwo.Focus();
                        }
                        else if (sender == txtFour)
                        {
                            txtThree.Focus();
                        }
                    }
                    else if (((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).MaxLength < ((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).Text?.Length)
                    {
                        ((MobileControls.Controls.CustomEntryWithDeleteEvent)sender).Text = e.OldTextValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // The method name and runtime page type are recorded so the logged entry
                // identifies where the failure happened.
                ex.LogException("txtPin_TextChanged", this.GetType().ToString());
            }
        }

        /// <summary>
        /// Pressing backspace in a box that is already empty does not change its text, so
        /// TextChanged does not fire; this handler provides the backward focus move for that case.
        /// </summary>
        private void txtPin_OnBackspace(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    MobileControls.Controls.CustomEntryWithDeleteEvent entry = sender as MobileControls.Controls.CustomEntryWithDeleteEvent;
                    if (string.IsNullOrEmpty(entry.Text))
                    {
                        if (sender == txtTwo)
                        {
                            txtOne.Focus();
                        }
                        else if (sender == txtThree)
                        {
                            txtTwo.Focus();
                        }
                        else if (sender == txtFour)
                        {
                            txtThree.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogException("txtPin_OnBackspace", this.GetType().ToString());
            }
        }
    }
}
