/*
 * Builds the confirmation message shown after a schedule is applied and handles closing the
 * screen. Initialize reads the "scheduleName" and optional "zoneNames" navigation parameters and
 * formats them into DetailedMessage through the ScheduleAppliedDetail resource. CloseCommand
 * navigates back. Exceptions in either path are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class SetScheduleSuccessViewModel : BaseViewModel
    {
        private string _detailedMessage;
        private ICommand _closeCommand;

        public ICommand CloseCommand { get => _closeCommand; set => SetProperty(ref _closeCommand, value); }
        public string DetailedMessage { get => _detailedMessage; set => SetProperty(ref _detailedMessage, value); }

        public SetScheduleSuccessViewModel( INavigationService navigationService )
            : base( navigationService )
        {
            CloseCommand = new Command( ExecuteCloseCommand );
        }

        public override void Initialize( INavigationParameters parameters )
        {
            base.Initialize( parameters );
            try
            {
                if ( parameters.ContainsKey( "scheduleName" ) )
                {
                    // The schedule name is wrapped in single quotes before being placed in the
                    // message.
                    var scheduleName = "'" + parameters.GetValue<string>( "scheduleName" ) + "'";
                    // Stays empty when no "zoneNames" parameter is passed, so the message is still
                    // formatted with a blank zone part.
                    var zoneName = string.Empty;

                    if ( parameters.ContainsKey( "zoneNames" ) )
                    {
                        var zoneNames = parameters.GetValue<List<string>>( "zoneNames" );
                        if ( zoneNames.Count > 1 )
                        {
                            // Joins all but the last name with commas, then appends the last with
                            // an ampersand; for A, B, C this gives "A, B & C", and for two names
                            // "A & B".
                            zoneName = string.Join( ", ", zoneNames.ToArray(), 0, zoneNames.Count - 1 ) + " & " + zoneNames.LastOrDefault();
                        }
                        else
                        {
                            // With one name this is that name; an empty list yields null, which
                            // string.Format renders as empty text.
                            zoneName = zoneNames.FirstOrDefault();
                        }
                    }

                    DetailedMessage = string.Format( LanguageResources.ScheduleAppliedDetail, scheduleName, zoneName );
                }
            }
            catch ( Exception ex )
            {
                Logger.LogException( ex );
            }
        }

        private async void ExecuteCloseCommand( object obj )
        {
            Logger.LogEvent( "User has pressed the close button. Navigating back from SetScheduleSuccessViewModel." );

            // Ignores further taps while a back navigation is still pending.
            if ( !CanNavigate )
            {
                return;
            }

            CanNavigate = false;
            try
            {
                await NavigationService.GoBackAsync();
            }
            catch ( Exception ex )
            {
                Logger.LogException( ex );
            }
            finally
            {
                // Re-enables navigation even if GoBackAsync throws, so the button cannot stay
                // locked.
                CanNavigate = true;
            }
        }
    }
}
