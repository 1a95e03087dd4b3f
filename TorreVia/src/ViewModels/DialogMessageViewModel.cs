using TorreVia.Model;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// This ViewModel is used for a generic dialog message, where the caller can specify the buttons displayed
    /// </summary>
    public class DialogMessageViewModel : BaseViewModel
    {
        #region Private Variables
        private DialogMessage _message;
        private ICommand _buttonTappedCommand;
        private ICommand _linkCommand;
        #endregion

        public DialogMessageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
            LinkCommand = new Command(ExecuteLinkCommand);
        }

        #region Public Properties and Commands

        /// <summary>
        /// Command to be executed when one of the buttons is pressed.
        /// </summary>
        public ICommand ButtonTappedCommand
        {
            get { return _buttonTappedCommand; }
            set
            {
                if (Equals(_buttonTappedCommand, value))
                    return;

                _buttonTappedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to be executed when the link field is tapped
        /// </summary>
        public ICommand LinkCommand
        {
            get
            {
                return _linkCommand;
            }
            set
            {
                if (Equals(_linkCommand, value))
                    return;

                _linkCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The message to display in the dialog
        /// </summary>
        public DialogMessage Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (Equals(_message, value))
                    return;

                SetProperty(ref _message, value);
            }
        }
        #endregion

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Get the message that will be displayed
            if (parameters.ContainsKey("messageToDisplay"))
            {
                // If "messageToDisplay" is absent, Message stays null and both commands will throw
                // on first use.
                Message = parameters.GetValue<DialogMessage>("messageToDisplay");
            }
        }

        /// <summary>
        /// Sends an email using the native email client, if available
        /// </summary>
        /// <param name="recipients">List of recipients of the email</param>
        public async Task SendEmail(List<string> recipients)
        {
            try
            {
                EmailMessage message = new EmailMessage
                {
                    To = recipients
                };
                // ComposeAsync throws FeatureNotSupportedException when the device has no email
                // support; it is logged and the call returns normally.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                Logger.LogException(fbsEx);
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                Logger.LogException(ex);
            }
        }

        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // Set the result from the action
                    Message.Result = obj.ToString();

                    string buttonTextForLogging = string.Empty;

                    if (Message.Result == "Button1")
                        buttonTextForLogging = Message?.Button1Text;
                    if (Message.Result == "Button2")
                        buttonTextForLogging = Message?.Button2Text;

                    Logger.LogEvent($@"User has pressed {buttonTextForLogging}. Dialog message type: {Message?.Id}");

                    // Add the message back to the parameters
                    var param = new NavigationParameters
                    {
                        { "message", Message }
                    };

                    // Navigate away with the message containing the result
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteLinkCommand(object obj)
        {
            // Message is dereferenced before the guard and outside the try, so a null Message or
            // LinkValue throws here rather than being logged.
            Logger.LogEvent($@"User has pressed the link button. Launching LinkValue in browser ({Message.LinkValue})");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // Determine if the LinkValue is a URL or an email address
                    if (Message.LinkValue.StartsWith("mailto:"))
                    {
                        await SendEmail(new List<string> { Message.LinkValue.Substring(7, Message.LinkValue.Length - 7) });
                    }
                    else
                    {
                        // Assume we have a URL and launch in the browser
                        await Browser.OpenAsync(new Uri(Message.LinkValue));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
