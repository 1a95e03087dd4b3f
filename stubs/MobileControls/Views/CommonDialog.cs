// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the CommonDialog
// popup that the app opens with NavigateAsync("CommonDialog", { "commonDialogConfig", config }).
// It shows the image, title, text or paragraphs and the buttons of the config; a button tap closes
// the dialog first and then runs the button's action; a background tap closes it unless the config
// says otherwise.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace MobileControls.Views
{
    public class CommonDialog : PopupPage
    {
        private CommonDialogViewModel _viewModel;

        public CommonDialog()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_viewModel != null) _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            _viewModel = BindingContext as CommonDialogViewModel;
            if (_viewModel == null) return;
            _viewModel.PropertyChanged += ViewModelPropertyChanged;
            if (_viewModel.Config != null) Build(_viewModel.Config);
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CommonDialogViewModel.Config) && _viewModel?.Config != null) Build(_viewModel.Config);
        }

        /// <summary>Hardware back acts like a tap on the background.</summary>
        protected override bool OnBackButtonPressed()
        {
            if (!CloseWhenBackgroundIsClicked) return true;
            if (_viewModel == null) return base.OnBackButtonPressed();
            _viewModel.CloseCommand.Execute(null);
            return true;
        }

        private void Build(CommonDialogConfig config)
        {
            CloseWhenBackgroundIsClicked = config.CloseWhenBackgroundIsClicked;
            var body = new StackLayout { Spacing = 16 };

            if (!string.IsNullOrEmpty(config.Image))
                body.Children.Add(new Image { Source = config.Image, HeightRequest = 64, HorizontalOptions = LayoutOptions.Center, StyleId = "CommonDialogImage" });

            if (!string.IsNullOrEmpty(config.TitleText))
            {
                var title = NewLabel(config.TitleText, MobileControls.TitleStyle, "CommonDialogTitle");
                if (title.Style == null) title.FontAttributes = FontAttributes.Bold;
                body.Children.Add(title);
            }

            if (config.Paragraphs != null)
            {
                int n = 0;
                foreach (var paragraph in config.Paragraphs)
                {
                    var label = NewLabel(paragraph?.Text, MobileControls.ContentStyle, "CommonDialogParagraph" + ++n);
                    if (!string.IsNullOrEmpty(paragraph?.Link))
                    {
                        label.TextDecorations = TextDecorations.Underline;
                        label.GestureRecognizers.Add(new TapGestureRecognizer { Command = _viewModel.OpenLinkCommand, CommandParameter = paragraph.Link });
                    }
                    body.Children.Add(label);
                }
            }
            else if (!string.IsNullOrEmpty(config.ContentText))
            {
                body.Children.Add(NewLabel(config.ContentText, MobileControls.ContentStyle, "CommonDialogText"));
            }

            if (MobileControls.DialogLines)
                body.Children.Add(new BoxView { HeightRequest = 1, Color = Color.LightGray });

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 24, HorizontalOptions = MobileControls.ButtonsAlignment };
            int b = 0;
            foreach (var button in config.Buttons ?? new System.Collections.Generic.List<DialogButton>())
            {
                if (button == null) continue;
                var label = NewLabel(button.ButtonText, MobileControls.ButtonsStyle, "CommonDialogButton" + ++b);
                label.FontAttributes = button.IsBold ? FontAttributes.Bold : FontAttributes.None;
                if (button.TextColor != Color.Default) label.TextColor = button.TextColor;
                label.GestureRecognizers.Add(new TapGestureRecognizer { Command = _viewModel.ButtonTappedCommand, CommandParameter = button });
                buttons.Children.Add(label);
            }
            body.Children.Add(buttons);

            Content = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 8,
                Padding = 24,
                Margin = 24,
                VerticalOptions = LayoutOptions.Center,
                Content = body
            };
        }

        private static Label NewLabel(string text, Style style, string styleId)
        {
            var label = new Label { Text = text, StyleId = styleId };
            if (style != null && style.TargetType.IsAssignableFrom(typeof(Label))) label.Style = style;
            return label;
        }
    }

    public class CommonDialogViewModel : INotifyPropertyChanged, IInitialize, INavigationAware
    {
        public const string ConfigParameter = "commonDialogConfig";

        private readonly INavigationService _navigationService;
        private bool _closing;

        public CommonDialogViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ButtonTappedCommand = new Command<DialogButton>(async button => await ButtonTapped(button));
            CloseCommand = new Command(async () => await Close());
            OpenLinkCommand = new Command<string>(OpenLink);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CommonDialogConfig Config { get; private set; }
        public ICommand ButtonTappedCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand OpenLinkCommand { get; }

        public void Initialize(INavigationParameters parameters) => Load(parameters);

        public void OnNavigatedTo(INavigationParameters parameters) => Load(parameters);

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        private void Load(INavigationParameters parameters)
        {
            if (Config != null || parameters == null || !parameters.ContainsKey(ConfigParameter)) return;
            Config = parameters.GetValue<CommonDialogConfig>(ConfigParameter);
            $"Showing CommonDialog '{Config?.TitleText}' for {Config?.Caller}.".LogEvent(nameof(Load), nameof(CommonDialogViewModel));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Config)));
        }

        /// <summary>Closes the dialog (only once), then runs the button's action.</summary>
        private async Task ButtonTapped(DialogButton button)
        {
            if (!await Close()) return;
            if (button?.ButtonAction == null) return;
            try
            {
                await button.ButtonAction();
            }
            catch (Exception ex)
            {
                ex.LogException(nameof(ButtonTapped), nameof(CommonDialogViewModel), button.ButtonText);
            }
        }

        private async Task<bool> Close()
        {
            if (_closing) return false;
            _closing = true;
            try
            {
                await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                ex.LogException(nameof(Close), nameof(CommonDialogViewModel));
            }
            return true;
        }

        private void OpenLink(string link)
        {
            try
            {
                Device.OpenUri(new Uri(link));
            }
            catch (Exception ex)
            {
                ex.LogException(nameof(OpenLink), nameof(CommonDialogViewModel), link);
            }
        }
    }
}
