/*
 * Drives the add-schedule form. It takes the site id on initialization and lets the user pick an
 * existing schedule to copy from, with the picker's choice coming back through OnNavigatedTo. On
 * Next it validates the name and description, checks the cached schedules for a name clash within
 * the same site, and forwards the request to the schedule selection page. Every command clears the
 * shared CanNavigate flag before navigating and restores it afterwards, so repeated taps cannot
 * start overlapping navigations.
 */
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class AddScheduleViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Created up front so Initialize and OnNavigatedTo can write into it without a null check;
        /// this one object is what Next forwards to the following page.
        /// </summary>
        private AddScheduleRequest _addScheduleRequest = new AddScheduleRequest();

        public AddScheduleViewModel(INavigationService navigationService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            CloseCommand = new Command(ExecuteCloseCommand);

            NextCommand = new Command(ExecuteNextCommand);

            OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand OpenPickerCommand { get; set; }


        public AddScheduleRequest AddScheduleRequest
        {
            get { return _addScheduleRequest; }
            set
            {
                // Assigning the same request again (by Equals) returns early, so no change
                // notification is raised.
                if (Equals(_addScheduleRequest, value))
                    return;

                SetProperty(ref _addScheduleRequest, value);
            }
        }

        /// <summary>
        /// Held apart from the request because every command also logs it and passes it to the
        /// picker and selection pages.
        /// </summary>
        private Guid _siteId;
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without a siteId parameter, both _siteId and the request's SiteId stay at
            // Guid.Empty.
            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
                AddScheduleRequest.SiteId = _siteId;
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Only the picker's return carries pickerType, so any other arrival leaves the
                // request untouched.
                if (parameters.ContainsKey("pickerType"))
                {
                    PickerType pickerType = parameters.GetValue<PickerType>("pickerType");
                    ListItem selectedListItem = parameters.GetValue<ListItem>("selectedPickerItem");

                    switch (pickerType)
                    {
                        case PickerType.Schedules:
                            AddScheduleRequest.CopyScheduleFromName = selectedListItem.DisplayName;
                            // The item's Id is parsed as a GUID string; a missing item or
                            // malformed id throws into the catch and leaves the copy-from fields
                            // as they were.
                            AddScheduleRequest.CopyScheduleFromId = new Guid(selectedListItem.Id);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Restored here too, so coming back from the picker re-enables the buttons even if
                // reading its result failed.
                CanNavigate = true;
            }
        }

        private async void ExecuteOpenPickerCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the 'Copy schedule from' picker button. Site Id: {_siteId}. Picker Type: {PickerType.Schedules}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("pickerType", PickerType.Schedules);
                    // Sends the current copy-from id so the picker can show it as selected; before
                    // any choice it is the request's default value.
                    param.Add("selectedSchedule", AddScheduleRequest.CopyScheduleFromId);
                    param.Add("siteId", _siteId);

                    await NavigationService.NavigateAsync("DialogSFPicker", param);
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

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    CommonDialogConfig config = new CommonDialogConfig(LanguageResources.AreYouSureTitle,
                           LanguageResources.AreYouSureYouWantToCancel,
                           "Warning_32px",
                           "ExecuteCloseCommand");

                    List<DialogButton> buttons = new List<DialogButton>() {
                        new DialogButton() {
                            ButtonText = LanguageResources.No,

                       },
                        new DialogButton(){
                            ButtonText = LanguageResources.Yes,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                            {
                                // This button runs later from the dialog, after the outer command
                                // has already released the flag, so it takes and releases the flag
                                // itself.
                                CanNavigate = false;

                                try
                                {
                                    await Task.Delay(100);
                                    // Returns to the root with reloadTab set, discarding the
                                    // request built so far.
                                    await NavigationService.GoBackToRootAsync(new NavigationParameters() { { "reloadTab", true } });
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }

                            }
                        }
                    };

                    config.Buttons = buttons;

                    NavigationParameters param = new NavigationParameters();
                    param.Add("commonDialogConfig", config);

                    await NavigationService.NavigateAsync("CommonDialog", param);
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

        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Both fields are validated before the result is checked, so each can flag its
                    // own error; if either fails, nothing further happens and the form stays open.
                    bool nameValidated = AddScheduleRequest.ValidateProperty("ScheduleName");
                    bool descriptionValidated = AddScheduleRequest.ValidateProperty("ScheduleDescription");

                    if (nameValidated && descriptionValidated)
                    {
                        // A failed cache read, such as an absent "Schedules" key, falls back to an
                        // empty list, and the name check then always passes.
                        List<DirectSchedule> Schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                        if (Schedules == null)
                            Schedules = new List<DirectSchedule>();

                        // Names are compared trimmed and case-insensitively, within this site
                        // only: "Boiler " clashes with an existing "boiler" on the same site but
                        // not with one on another site. Cached schedules with no name never match.
                        if (!Schedules
                            .Where(x => x.SiteId == _siteId)
                            .Any(x => x.ScheduleName != null && x.ScheduleName.Trim().Equals(AddScheduleRequest.ScheduleName.Trim(), StringComparison.OrdinalIgnoreCase)))
                        {
                            NavigationParameters param = new NavigationParameters();

                            param.Add("scheduleRequest", AddScheduleRequest);
                            param.Add("selectScheduleMode", SelectScheduleMode.AddSchedule);
                            param.Add("siteId", _siteId);

                            await NavigationService.NavigateAsync("SelectSchedule", param);
                        }
                        else
                        {
                            // A clash goes through the exception path, so the catch shows the same
                            // add-schedule error dialog as any other failure.
                            Logger.LogEvent("Schedule could not be created in cloud - API returned NULL");
                            throw new ResultOutOfRangeException("Schedule not returned from API");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The count is kept on the request itself, so it travels with the request if
                    // the user changes the name and tries again.
                    AddScheduleRequest.RetryCount++;
                    HandleError(ex, nameof(ExecuteNextCommand), nameof(AddScheduleViewModel), _dialogMessages.AddSchedule_ErrorOccurredAddingSchedule);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
