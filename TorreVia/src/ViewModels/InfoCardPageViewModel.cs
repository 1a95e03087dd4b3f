/*
 * Drives a paged carousel of info cards shown as its own page. Initialize receives the cards and
 * an optional title through navigation parameters, resets Position to 0 and derives the button
 * state. The back and next commands move Position one card at a time, scroll the CarouselView
 * passed as the command parameter and recompute the buttons. Stepping past either end closes the
 * page through CloseCardPopup. The link command goes back with the tapped address as a parameter,
 * and all four commands share the base CanNavigate flag so that only one runs at a time.
 */
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Info Card Page View Model
    /// </summary>
    public class InfoCardPageViewModel : BaseViewModel
    {
        #region Fields
        private bool _backButtonVisible;
        private bool _doneButtonVisible;
        private ObservableCollection<InfoCard> _infoCards;
        private bool _nextButtonVisible;
        private string _nextText;
        private string _pageTitle;
        /// <summary>
        /// Zero-based index of the visible card; the back and next commands keep it between 0 and
        /// InfoCards.Count - 1, and Initialize resets it to 0.
        /// </summary>
        private int _position;
        private bool _showIndicators;
        #endregion

        #region Constructors
        public InfoCardPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            BackCommand = new Command(ExecuteBackCommandAsync);
            LinkCommand = new Command(ExecuteLinkCommand);
            // Starts with an empty collection so the Count checks in the commands and in
            // UpdateButtonVisibilityBasedOnPosition still work if Initialize receives no cards
            // list.
            _infoCards = new ObservableCollection<InfoCard>();
        }
        #endregion

        #region Properties
        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand LinkCommand { get; set; }

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                // Returning early on an ordinal match skips SetProperty, so bindings get no change
                // notification when the same title is assigned again; the other property setters
                // follow the same pattern.
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal)) return;

                SetProperty(ref _pageTitle, value);
            }
        }

        public string NextText
        {
            get => _nextText;
            set
            {
                if (string.Equals(_nextText, value, StringComparison.Ordinal)) return;

                SetProperty(ref _nextText, value);
            }
        }

        public int Position
        {
            get => _position;
            set
            {
                if (_position == value) return;

                SetProperty(ref _position, value);
            }
        }

        public bool BackButtonVisible
        {
            get => _backButtonVisible;
            set
            {
                if (_backButtonVisible == value) return;

                SetProperty(ref _backButtonVisible, value);
            }
        }

        public bool NextButtonVisible
        {
            get => _nextButtonVisible;
            set
            {
                if (_nextButtonVisible == value) return;

                SetProperty(ref _nextButtonVisible, value);
            }
        }

        public bool DoneButtonVisible
        {
            get => _doneButtonVisible;
            set
            {
                if (_doneButtonVisible == value) return;

                SetProperty(ref _doneButtonVisible, value);
            }
        }

        public bool ShowIndicators
        {
            get => _showIndicators;
            set
            {
                if (_showIndicators == value) return;

                SetProperty(ref _showIndicators, value);
            }
        }

        public ObservableCollection<InfoCard> InfoCards
        {
            get => _infoCards;
            set
            {
                // Equals compares collection references here, so assigning a new collection that
                // holds the same cards still replaces the old one and notifies the view.
                if (Equals(InfoCards, value)) return;

                SetProperty(ref _infoCards, value);
            }
        }
        #endregion

        #region Methods
        [SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Not Waiting for Task to finish on command click, display and close popup arrow etc..")]
        public async void ExecuteBackCommandAsync(object obj)
        {
            // CanNavigate is cleared while the command runs and restored in finally, so repeated
            // taps during an awaited close are ignored and an exception cannot leave the commands
            // blocked.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Moving back only while past the first card keeps Position at 0 or above; on
                    // the first card the same button closes the page instead.
                    if (Position > 0)
                    {
                        Position--;
                        Logger.LogEvent($"User has pressed the back button. New position: {Position}", nameof(ExecuteBackCommandAsync), typeof(InfoCardPageViewModel).ToString());

                        // The command parameter must be the CarouselView, and scrolling it keeps
                        // the visible card in step with Position; if the parameter is another
                        // type, the cast throws after Position has already changed and the catch
                        // below logs the exception.
                        var carousel = (CarouselView) obj;
                        carousel.ScrollTo(Position);
                        UpdateButtonVisibilityBasedOnPosition();
                    }
                    else
                    {
                        await CloseCardPopup();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteBackCommandAsync), typeof(InfoCardPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        [SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Not Waiting for Task to finish on command click, display and close popup arrow etc..")]
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // With 3 cards the upper bound is 2, so Next advances from positions 0 and 1
                    // and closes the page from position 2; with no cards the bound is -1, so Next
                    // closes the page at once.
                    if (Position < _infoCards.Count - 1)
                    {
                        Position++;
                        Logger.LogEvent($"User has pressed the next button.  New position: {Position}", nameof(ExecuteNextCommand), typeof(InfoCardPageViewModel).ToString());

                        var carousel = (CarouselView) obj;
                        carousel.ScrollTo(Position);
                        UpdateButtonVisibilityBasedOnPosition();
                    }
                    else
                    {
                        await CloseCardPopup();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteNextCommand), typeof(InfoCardPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        [SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Not Waiting for Task to finish on command click, display and close popup arrow etc..")]
        private async void ExecuteLinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A null parameter, or one whose text is empty, does nothing; otherwise the
                    // address is passed back under the infoCardLink key for the page being
                    // returned to.
                    var address = obj?.ToString();
                    if (!string.IsNullOrEmpty(address))
                    {
                        Logger.LogEvent("User has pressed the link button. Address: " + address + ".", nameof(ExecuteLinkCommand), nameof(InfoCardPageViewModel));
                        var param = new NavigationParameters { { "infoCardLink", address } };
                        Logger.LogEvent("Navigating back from InfoCardPageViewModel.", nameof(ExecuteLinkCommand), nameof(InfoCardPageViewModel));
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteLinkCommand), nameof(InfoCardPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        [SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Not Waiting for Task to finish on command click, display and close popup arrow etc..")]
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the close button", nameof(ExecuteCloseCommand), typeof(InfoCardPageViewModel).ToString());
                    await CloseCardPopup();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteCloseCommand), typeof(InfoCardPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Every exit path uses this method: close, back on the first card and next on the last
        /// card. Unlike the link command, it calls GoBackAsync with no parameters.
        /// </summary>
        private async Task CloseCardPopup()
        {
            Logger.LogEvent("Closing info card page", nameof(CloseCardPopup), typeof(InfoCardPageViewModel).ToString());

            await NavigationService.GoBackAsync();
        }

        private void UpdateButtonVisibilityBasedOnPosition()
        {
            // Back shows on every card but the first. The next label reads Next until the last
            // card, where it becomes Done; for example, with 3 cards positions 0 and 1 show Next
            // and position 2 shows Done. The next button hides only when there are no cards.
            BackButtonVisible = Position > 0;
            NextText = Position < InfoCards.Count - 1 ? LanguageResources.Next : LanguageResources.Done;
            NextButtonVisible = InfoCards.Count > 0;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // The cards must arrive as a List<InfoCard> and are copied into a new
            // ObservableCollection. Without this key, the empty collection from the constructor
            // remains and ShowIndicators is left unchanged.
            if (parameters.ContainsKey("cardsList"))
            {
                var infoCards = parameters.GetValue<List<InfoCard>>("cardsList");
                InfoCards = new ObservableCollection<InfoCard>(infoCards);
                ShowIndicators = InfoCards.Count > 0;
            }

            if (parameters.ContainsKey("pageTitle"))
            {
                PageTitle = parameters.GetValue<string>("pageTitle");
            }
            else
            {
                // Falls back to the FAQs resource text when no title is passed.
                PageTitle = LanguageResources.FAQs;
            }

            // Position is reset after the cards are set, and the button state is derived last
            // because it reads both Position and InfoCards.Count.
            Position = 0;
            UpdateButtonVisibilityBasedOnPosition();
        }
        #endregion
    }
}
