/*
 * Supplies fixed definitions for the app's modal dialogs. Each get-only property builds one
 * DialogMessage through an object initializer that sets an EDialogMessageId, a title and detail
 * text read from LanguageResources, and the look of up to two buttons, plus a link in one case.
 * The initializers run when a DialogMessages instance is constructed, so each instance gets its
 * own set of definitions and keeps the resource strings returned at that moment. The class only
 * holds data: nothing here shows a dialog or reacts to a pressed button.
 */
using TorreVia.Model;
using TorreVia.Resx;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Instance class with no static members, so an instance is needed to read any definition, and
    /// no logic beyond the property initializers. All entries make Button1 visible. Every entry
    /// that sets a button text color uses the same hex string, so changing that color means editing
    /// each entry that repeats it.
    /// </summary>
    public class DialogMessages
    {
        /// <summary>
        /// Two-button confirmation with Cancel on Button1 and the SignOut text on Button2, which is
        /// bold and colored. The Id, not the button labels, is what identifies this dialog.
        /// </summary>
        public DialogMessage SignOut { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.SignOut,
                Title = LanguageResources.SignOutTitle,
                Detail = LanguageResources.SignOutMessage,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.SignOut,
                Button2IsBold = true,
                Button2TextColor = "#72246C"
            };

        /// <summary>
        /// Single-button notice whose only visible button is labelled GoBackAndTryAgain rather than
        /// OK, the same label BLEConnectionError uses.
        /// </summary>
        public DialogMessage FailedToConnectToWiFi { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.FailedToConnectToWiFi,
                Title = LanguageResources.FailedToConnect,
                Detail = LanguageResources.FailedToConnectDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.GoBackAndTryAgain,
                Button2TextColor = "#72246C"
            };

        /// <summary>
        /// One-button notice acknowledged with OKUppercase. It leaves CloseWhenBackgroundIsClicked
        /// unset, so that behavior follows DialogMessage's default. This differs from the location
        /// and Bluetooth entries below, which set it false.
        /// </summary>
        public DialogMessage AccountBlocked { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AccountBlocked,
                Title = LanguageResources.AccountBlocked,
                Detail = LanguageResources.AccountBlockedDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase,
            };

        /// <summary>
        /// Holds wording only and stores no length value. Any limit stated in
        /// NetworkNameTooLongDetail therefore has to be kept in step by hand with whatever limit is
        /// enforced.
        /// </summary>
        public DialogMessage WiFiNameTooLong { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.WiFiNameTooLong,
                Title = LanguageResources.NetworkNameTooLong,
                Detail = LanguageResources.NetworkNameTooLongDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase,
            };

        /// <summary>
        /// First of three near-identical location prompts: NotNow on Button1, Settings on Button2
        /// in bold and color, and CloseWhenBackgroundIsClicked set false. It shares
        /// EnableLocationServicesTitle with the add-appliance variant and differs from it only in
        /// Id and detail text.
        /// </summary>
        public DialogMessage AddSite_EnableLocationServices { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSite_EnableLocationServices,
                Title = LanguageResources.EnableLocationServicesTitle,
                Detail = LanguageResources.EnableLocationServicesDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.NotNow,
                Button2Visible = true,
                Button2Text = LanguageResources.Settings,
                Button2TextColor = "#72246C",
                Button2IsBold = true,
                CloseWhenBackgroundIsClicked = false
            };

        /// <summary>
        /// Same buttons and background setting as AddSite_EnableLocationServices. It has its own Id
        /// and the EnableLocationServicesDetailAddAppliance text, so the two flows are told apart
        /// by Id while showing the same title.
        /// </summary>
        public DialogMessage AddAppliance_EnableLocationServices { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddAppliance_EnableLocationServices,
                Title = LanguageResources.EnableLocationServicesTitle,
                Detail = LanguageResources.EnableLocationServicesDetailAddAppliance,
                Button1Visible = true,
                Button1Text = LanguageResources.NotNow,
                Button2Visible = true,
                Button2Text = LanguageResources.Settings,
                Button2TextColor = "#72246C",
                Button2IsBold = true,
                CloseWhenBackgroundIsClicked = false
            };

        /// <summary>
        /// General location prompt with the same button layout as the two flow-specific variants
        /// above, but titled from AllowLocationAccess instead of EnableLocationServicesTitle. Keep
        /// all three in step if the layout changes.
        /// </summary>
        public DialogMessage EnableLocationServices { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.EnableLocationServices,
                Title = LanguageResources.AllowLocationAccess,
                Detail = LanguageResources.AllowLocationAccessDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.NotNow,
                Button2Visible = true,
                Button2Text = LanguageResources.Settings,
                Button2TextColor = "#72246C",
                Button2IsBold = true,
                CloseWhenBackgroundIsClicked = false
            };

        /// <summary>
        /// Button1 carries the NoTryAgain text and Button2 the YesContinue text, so the emphasized
        /// second button is the continue choice. Button numbers don't map to cancel and confirm the
        /// same way in every entry, so don't assume Button1 means cancel.
        /// </summary>
        public DialogMessage AddSite_UnableToGetLocation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSite_UnableToGetLocation,
                Title = LanguageResources.UnableToGetLocationTitle,
                Detail = LanguageResources.UnableToGetLocationDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.NoTryAgain,
                Button2Visible = true,
                Button2Text = LanguageResources.YesContinue,
                Button2TextColor = "#72246C",
                Button2IsBold = true,
                CloseWhenBackgroundIsClicked = false
            };

        /// <summary>
        /// Unlike most OK notices, this one also sets CloseWhenBackgroundIsClicked false, as
        /// BLECantConnectToAppliance and BLEConnectionError do.
        /// </summary>
        public DialogMessage AddSite_CouldNotOpenLocationSettingsPage { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSite_CouldNotOpenLocationSettingsPage,
                Title = LanguageResources.UnableToOpenLocationSettingsTitle,
                Detail = LanguageResources.UnableToOpenLocationSettingsDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase,
                CloseWhenBackgroundIsClicked = false
            };

        /// <summary>
        /// No/Yes confirmation with no text color or bold on either button, so both keep
        /// DialogMessage's default style. It shares AreYouSureTitle and the button texts with
        /// ConfirmCancel and differs only in Id and detail.
        /// </summary>
        public DialogMessage AddSite_ConfirmCancelAddProcess { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSite_ConfirmCancelAddProcess,
                Title = LanguageResources.AreYouSureTitle,
                Detail = LanguageResources.AreYouSureCancelAddSiteDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.No,
                Button2Visible = true,
                Button2Text = LanguageResources.Yes
            };

        /// <summary>
        /// Both buttons name an action: Button1 is DiscardChanges and Button2, bold and colored, is
        /// SaveChanges. No cancel button is defined, and the background setting is left at its
        /// default.
        /// </summary>
        public DialogMessage UnsavedChanges { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.UnsavedChanges,
                Title = LanguageResources.UnsavedChanges,
                Detail = LanguageResources.UnsavedChangesDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.DiscardChanges,
                Button2Visible = true,
                Button2Text = LanguageResources.SaveChanges,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Uses LanguageResources.UpdateSchedule for both the title and Button2, so changing that
        /// resource changes both places at once. Button1 is Cancel.
        /// </summary>
        public DialogMessage UpdateSchedule { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.UpdateSchedule,
                Title = LanguageResources.UpdateSchedule,
                Detail = LanguageResources.UpdateScheduleDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.UpdateSchedule,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Cancel/ResetDay confirmation with the reset choice emphasized on Button2, the same
        /// layout as UpdateSchedule.
        /// </summary>
        public DialogMessage ResetDailyPlan { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ResetDailyPlan,
                Title = LanguageResources.ResetDailyPlan,
                Detail = LanguageResources.ResetDailyPlanDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.ResetDay,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Failure notice for adding a site. Only Id, title and detail set it apart from the other
        /// single-button error notices that use OKUppercase.
        /// </summary>
        public DialogMessage AddSite_ErrorOccurredAddingSite { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSite_ErrorOccurredAddingSite,
                Title = LanguageResources.CouldNotAddSite,
                Detail = LanguageResources.SomethingWentWrongAddingSiteDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Profile-edit failure. The marketing, voice-pin and logging preference failures near the
        /// end have their own entries and Ids, so this Id is not shared with them.
        /// </summary>
        public DialogMessage EditProfile_ErrorOccurredEditingProfile { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.EditProfile_ErrorOccurredEditingProfile,
                Title = LanguageResources.CouldNotEditYourProfile,
                Detail = LanguageResources.SomethingWentWrongEditingYourProfile,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// The property name, the Id and the resource keys keep the Predefinded and Avaliable
        /// spellings. Renaming any of them means renaming the matching enum member or resource key
        /// too, or this initializer stops compiling.
        /// </summary>
        public DialogMessage AddZone_NoMorePredefindedZones { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddZone_NoMorePredefindedZones,
                Title = LanguageResources.NoPredefindedZonesAvaliableTitle,
                Detail = LanguageResources.NoPredefindedZonesAvaliableDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };
        
        /// <summary>
        /// Site rename failure. Despite the AddSite_ prefix, its Id is separate from
        /// AddSite_ErrorOccurredAddingSite.
        /// </summary>
        public DialogMessage AddSite_ErrorOccurredRenamingSite { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSite_ErrorOccurredRenamingSite,
                Title = LanguageResources.CouldNotRenameSite,
                Detail = LanguageResources.SomethingWentWrongRenamingSiteDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// The Id member is EditSite_ErrorUpdatingTimezone, without the Occurred that appears in
        /// the property name. Search for the enum name, not the property name, to find code that
        /// compares against this Id.
        /// </summary>
        public DialogMessage EditSite_ErrorOccurredUpdatingTimezone { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.EditSite_ErrorUpdatingTimezone,
                Title = LanguageResources.CouldNotUpdateTimezone,
                Detail = LanguageResources.CouldNotUpdateTimezoneDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// The detail comes from the resource key spelled CountNotSaveChangesAfterTestDetail, while
        /// the title key uses CouldNot; both references must match the keys exactly as declared.
        /// </summary>
        public DialogMessage TestVoice_ErrorSavingChanges { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.TestVoice_ErrorSavingChanges,
                Title = LanguageResources.CouldNotSaveChangesAfterTest,
                Detail = LanguageResources.CountNotSaveChangesAfterTestDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Holds only the EnsureSiteNamesUnique wording; no uniqueness rule is encoded in the
        /// entry.
        /// </summary>
        public DialogMessage TestVoice_SiteNamesNotUnique { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.TestVoice_SiteNamesNotUnique,
                Title = LanguageResources.EnsureSiteNamesUnique,
                Detail = LanguageResources.EnsureSiteNamesUniqueDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Add-schedule failure. The copy, update and delete failures for schedules each have a
        /// separate entry below with its own Id.
        /// </summary>
        public DialogMessage AddSchedule_ErrorOccurredAddingSchedule { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSchedule_ErrorOccurredAddingSchedule,
                Title = LanguageResources.CouldNotAddSchedule,
                Detail = LanguageResources.SomethingWentWrongAddingScheduleDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Carries only the StartTimeAlreadyExists texts and one OK button; the duplicate test is
        /// not part of this entry.
        /// </summary>
        public DialogMessage AddSchedulePeriod_StartTimeAlreadyExists { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddSchedulePeriod_StartTimeAlreadyExists,
                Title = LanguageResources.StartTimeAlreadyExists,
                Detail = LanguageResources.StartTimeAlreadyExistsDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Title and detail keys match the property name. Like the other single-button notices, it
        /// adds no styling to Button1.
        /// </summary>
        public DialogMessage EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod,
                Title = LanguageResources.CannotEditStartTimeOfFirstPeriod,
                Detail = LanguageResources.CannotEditStartTimeOfFirstPeriodDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Generic No/Yes cancel confirmation with the same title and button texts as
        /// AddSite_ConfirmCancelAddProcess, but a different detail key and Id. The Yes button has
        /// no bold or color.
        /// </summary>
        public DialogMessage ConfirmCancel { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ConfirmCancel,
                Title = LanguageResources.AreYouSureTitle,
                Detail = LanguageResources.AreYouSureYouWantToCancel,
                Button1Visible = true,
                Button1Text = LanguageResources.No,
                Button2Visible = true,
                Button2Text = LanguageResources.Yes             
            };

        /// <summary>
        /// Cancel on Button1 and Delete on Button2 in bold and color. The destructive choice is the
        /// emphasized one, as in the other delete confirmations that style Button2.
        /// </summary>
        public DialogMessage ConfirmDeleteSchedule { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ConfirmDeleteSchedule,
                Title = LanguageResources.DeleteSchedule,
                Detail = LanguageResources.AreYouSureYouWantToDeleteTheSchedule,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.Delete,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// One of two missing-input notices with the bare Add_ prefix; Add_NoPin follows the same
        /// shape with its own keys.
        /// </summary>
        public DialogMessage Add_NoID { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.Add_NoID,
                Title = LanguageResources.NoID,
                Detail = LanguageResources.NoIDDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Same single OK button as Add_NoID; only the Id and the NoPin texts differ.
        /// </summary>
        public DialogMessage Add_NoPin { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.Add_NoPin,
                Title = LanguageResources.NoPin,
                Detail = LanguageResources.NoPinDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Name-clash notices for sites, schedules, appliances and zones are four separate entries
        /// with matching key patterns. Adding another kind means a new enum member plus its own
        /// Title and Detail keys.
        /// </summary>
        public DialogMessage SiteNameAlreadyExists { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.SiteNameAlreadyExists,
                Title = LanguageResources.SiteNameAlreadyExistsTitle,
                Detail = LanguageResources.SiteNameAlreadyExistsDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Schedule counterpart of SiteNameAlreadyExists, built from the ScheduleNameAlreadyExists
        /// Title and Detail keys.
        /// </summary>
        public DialogMessage ScheduleNameAlreadyExists { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ScheduleNameAlreadyExists,
                Title = LanguageResources.ScheduleNameAlreadyExistsTitle,
                Detail = LanguageResources.ScheduleNameAlreadyExistsDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Appliance counterpart. Unlike the zone version, it has no prefix on the property or Id.
        /// </summary>
        public DialogMessage ApplianceNameAlreadyExists { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ApplianceNameAlreadyExists,
                Title = LanguageResources.ApplianceNameAlreadyExistsTitle,
                Detail = LanguageResources.ApplianceNameAlreadyExistsDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Zone counterpart, named with the AddZone_ prefix on both the property and the Id.
        /// </summary>
        public DialogMessage AddZone_ZoneNameAlreadyExists { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddZone_ZoneNameAlreadyExists,
                Title = LanguageResources.ZoneNameAlreadyExistsTitle,
                Detail = LanguageResources.ZoneNameAlreadyExistsDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Zone-add failure that uses CouldNotAddZoneDetail, where the site and schedule versions
        /// use SomethingWentWrong keys.
        /// </summary>
        public DialogMessage AddZone_ErrorOccurredAddingZone { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddZone_ErrorOccurredAddingZone,
                Title = LanguageResources.CouldNotAddZone,
                Detail = LanguageResources.CouldNotAddZoneDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Zone-rename failure, next to AddZone_ErrorOccurredAddingZone but with a separate Id, so
        /// the two failures can be told apart.
        /// </summary>
        public DialogMessage AddZone_ErrorOccurredRenamingZone { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddZone_ErrorOccurredRenamingZone,
                Title = LanguageResources.CouldNotRenameZone,
                Detail = LanguageResources.CouldNotRenameZoneDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Ownership-transfer failure acknowledged with OKUppercase; no prefix ties it to a
        /// particular screen.
        /// </summary>
        public DialogMessage ErrorOccurredTransferringOwnership { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ErrorOccurredTransferringOwnership,
                Title = LanguageResources.CouldNotTransferOwnership,
                Detail = LanguageResources.SomethingWentWrongTransferringOwnershipDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Generic invite failure. The more specific invite outcomes, own access, pending invite
        /// and another user's access, each have a separate entry below.
        /// </summary>
        public DialogMessage AddUser_ErrorOccurred { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddUser_ErrorOccurred,
                Title = LanguageResources.CouldNotInviteUser,
                Detail = LanguageResources.SomethingWentWrongInvitingUser,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Uses the YouAlreadyHaveAccess keys, distinct from AddUser_UserAlreadyHasAccess below,
        /// which uses the UserAlreadyHasAccess keys. The two must not be swapped when choosing
        /// which to show.
        /// </summary>
        public DialogMessage AddUser_YouAlreadyHaveAccess { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddUser_YouAlreadyHaveAccess,
                Title = LanguageResources.YouAlreadyHaveAccess,
                Detail = LanguageResources.YouAlreadyHaveAccessDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Pending-invite outcome with its own Id, the InviteAlreadyPending texts and one OK
        /// button.
        /// </summary>
        public DialogMessage AddUser_InviteAlreadyPending { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddUser_InviteAlreadyPending,
                Title = LanguageResources.InviteAlreadyPending,
                Detail = LanguageResources.InviteAlreadyPendingDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Counterpart of AddUser_YouAlreadyHaveAccess, built from the UserAlreadyHasAccess keys.
        /// </summary>
        public DialogMessage AddUser_UserAlreadyHasAccess { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddUser_UserAlreadyHasAccess,
                Title = LanguageResources.UserAlreadyHasAccess,
                Detail = LanguageResources.UserAlreadyHasAccessDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Title and Button2 both come from LanguageResources.DeleteUser. Button2 has no bold or
        /// color, unlike the delete-site and delete-zone confirmations.
        /// </summary>
        public DialogMessage DeleteUser { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteUser,
                Title = LanguageResources.DeleteUser,
                Detail = LanguageResources.DeleteUserConfirmation,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.DeleteUser
            };

        /// <summary>
        /// The title key has the same name as the property; the detail comes from
        /// SomethingWentWrongSendingInviteResponse.
        /// </summary>
        public DialogMessage CouldNotSendInviteResponse { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.CouldNotSendInviteResponse,
                Title = LanguageResources.CouldNotSendInviteResponse,
                Detail = LanguageResources.SomethingWentWrongSendingInviteResponse,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Acknowledge-only notice built from the InviteNoLongerExists Title and Detail pair.
        /// </summary>
        public DialogMessage InviteNoLongerExists { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.InviteNoLongerExists,
                Title = LanguageResources.InviteNoLongerExists,
                Detail = LanguageResources.InviteNoLongerExistsDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Failure notice for deleting notifications. The confirmations for deleting one or several
        /// notifications are separate entries further down.
        /// </summary>
        public DialogMessage CouldNotDeleteNotifications { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.CouldNotDeleteNotifications,
                Title = LanguageResources.CouldNotDeleteNotifications,
                Detail = LanguageResources.SomethingWentWrongDeletingNotifications,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Schedule delete failure, paired with the ConfirmDeleteSchedule confirmation above but
        /// under its own Id.
        /// </summary>
        public DialogMessage CouldNotDeleteSchedule { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.CouldNotDeleteSchedule,
                Title = LanguageResources.CouldNotDeleteSchedule,
                Detail = LanguageResources.SomethingWentWrongDeletingSchedule,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Copy failure. OverwriteSchedule_Confirmation further down uses the
        /// ConfirmCopyScheduleToSchedules text for the step before a copy overwrites.
        /// </summary>
        public DialogMessage CouldNotCopySchedule { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.CouldNotCopySchedule,
                Title = LanguageResources.CouldNotCopySchedule,
                Detail = LanguageResources.SomethingWentWrongCopyingSchedule,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Shares its title key with CouldNotUpdateSchedule_DayMissingSchedule, so the two show the
        /// same heading and differ only in detail text and Id.
        /// </summary>
        public DialogMessage CouldNotUpdateSchedule { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.CouldNotUpdateSchedule,
                Title = LanguageResources.CouldNotUpdateSchedule,
                Detail = LanguageResources.SomethingWentWrongUpdatingSchedule,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Base invalid-ID notice. Its Id, with the Invaid spelling, is reused by the scan and
        /// wrong-app variants below, so those three entries can't be told apart by Id alone.
        /// </summary>
        public DialogMessage AddAppliance_InvaidApplianceID { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddAppliance_InvaidApplianceID,
                Title = LanguageResources.InvalidID,
                Detail = LanguageResources.InvalidApplianceIDDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// The property name spells Invalid, but the Id is AddAppliance_InvaidApplianceID, the same
        /// as the entry above. Only the InvalidApplianceIDDetailScan text differs.
        /// </summary>
        public DialogMessage AddAppliance_InvalidApplianceIDScan { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddAppliance_InvaidApplianceID,
                Title = LanguageResources.InvalidID,
                Detail = LanguageResources.InvalidApplianceIDDetailScan,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Only entry that sets HasLink and LinkText, adding an OpenAppStore link beside the single
        /// OK button. It also reuses the AddAppliance_InvaidApplianceID Id, so telling it apart
        /// needs something other than the Id.
        /// </summary>
        public DialogMessage AddAppliance_InvaidApplianceID_WrongApp { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddAppliance_InvaidApplianceID,
                Title = LanguageResources.InvalidID,
                Detail = LanguageResources.ItLooksLikeYouAreUsingTheWrongApp,
                HasLink = true,
                LinkText = LanguageResources.OpenAppStore,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// One of two entries that style Button1 instead of Button2: its only button,
        /// CheckApplianceList, is bold and colored.
        /// </summary>
        public DialogMessage AddAppliance_ApplianceAreadyInDifferentZone { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddAppliance_ApplianceAreadyInDifferentZone,
                Title = LanguageResources.ApplianceAlreadyAdded,
                Detail = LanguageResources.ApplianceAlreadyAddedDifferentZoneDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.CheckApplianceList,
                Button1IsBold = true,
                Button1TextColor = "#72246C"

            };

        /// <summary>
        /// Shares ApplianceAlreadyAdded as its title with the different-zone case, but its single
        /// styled button is AddAnotherAppliance. The Id keeps the Aready spelling, as the property
        /// does.
        /// </summary>
        public DialogMessage AddAppliance_ApplianceAreadyToDifferentSite { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddAppliance_ApplianceAreadyToDifferentSite,
                Title = LanguageResources.ApplianceAlreadyAdded,
                Detail = LanguageResources.ApplianceAlreadyAddedDifferentSiteDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.AddAnotherAppliance,
                Button1IsBold = true,
                Button1TextColor = "#72246C"
            };

        /// <summary>
        /// Shares CouldNotAddAppliance as its title with AddApplicance_InvalidApplicanceIdEntered;
        /// the detail and Id differ.
        /// </summary>
        public DialogMessage AddAppliance_ErrorOccurredAddingAppliance { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddAppliance_ErrorOccurredAddingAppliance,
                Title = LanguageResources.CouldNotAddAppliance,
                Detail = LanguageResources.CouldNotAddApplianceDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Appliance rename failure with no AddAppliance_ prefix, unlike the site and zone rename
        /// entries.
        /// </summary>
        public DialogMessage ErrorOccurredRenamingAppliance { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ErrorOccurredRenamingAppliance,
                Title = LanguageResources.CouldNotRenameAppliance,
                Detail = LanguageResources.SomethingWentWrongRenamingApplianceDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Same NotNow/Settings layout as the location prompts, but CloseWhenBackgroundIsClicked is
        /// not set. Its background behavior is therefore DialogMessage's default, not the false
        /// used there.
        /// </summary>
        public DialogMessage PleaseEnableCameraPermissions { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.PleaseEnableCameraPermissions,
                Title = LanguageResources.PermissionsRequiredTitle,
                Detail = LanguageResources.CameraPermissionsRequiredDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.NotNow,
                Button2Visible = true,
                Button2Text = LanguageResources.Settings,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// First of five entries titled from CantConnectToApplianceBLETitle. This one ends with
        /// OKUppercase, while the timeout and start-scan variants label their button TryAgain.
        /// </summary>
        public DialogMessage ErrorBLE { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ErrorBLE,
                Title = LanguageResources.CantConnectToApplianceBLETitle,
                Detail = LanguageResources.CantConnectToApplianceBLEDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Same title as ErrorBLE, with the scan-timeout detail. The TryAgain text only labels the
        /// button; the entry itself performs no retry.
        /// </summary>
        public DialogMessage ErrorBLETimeout { get; } =
          new DialogMessage
          {
              Id = EDialogMessageId.ErrorBLETimeout,
              Title = LanguageResources.CantConnectToApplianceBLETitle,
              Detail = LanguageResources.CantConnectToApplianceBLEScanTimeout,
              Button1Visible = true,
              Button1Text = LanguageResources.TryAgain
          };

        /// <summary>
        /// Start-scan failure with its own Id and the TryAgain label, otherwise laid out like
        /// ErrorBLETimeout.
        /// </summary>
        public DialogMessage ErrorBLEStartScanError { get; } =
          new DialogMessage
          {
              Id = EDialogMessageId.ErrorBLEStartScanError,
              Title = LanguageResources.CantConnectToApplianceBLETitle,
              Detail = LanguageResources.CantConnectToApplianceBLEStartScanError,
              Button1Visible = true,
              Button1Text = LanguageResources.TryAgain
          };

        /// <summary>
        /// Bluetooth-off notice with only an OK button, unlike the camera and location prompts,
        /// which offer a Settings button.
        /// </summary>
        public DialogMessage BLEPleaseEnableBluetooth { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.BLEPleaseEnableBluetooth,
                Title = LanguageResources.TurnOnYourBluetoothTitle,
                Detail = LanguageResources.TurnOnYourBluetoothDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Single OK button with CloseWhenBackgroundIsClicked false. BLEConnectionError below
        /// reuses this Id.
        /// </summary>
        public DialogMessage BLECantConnectToAppliance { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.BLECantConnectToAppliance,
                Title = LanguageResources.CantConnectToApplianceBLETitle,
                Detail = LanguageResources.CantConnectToApplianceDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase,
                CloseWhenBackgroundIsClicked = false
            };

        /// <summary>
        /// Carries the BLECantConnectToAppliance Id rather than one of its own, with a different
        /// detail (SomethingWentWrongSendingWiFiDetailsToProduct) and a GoBackAndTryAgain button. A
        /// comparison on Id treats it the same as the entry above.
        /// </summary>
        public DialogMessage BLEConnectionError { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.BLECantConnectToAppliance,
                Title = LanguageResources.CantConnectToApplianceBLETitle,
                Detail = LanguageResources.SomethingWentWrongSendingWiFiDetailsToProduct,
                Button1Visible = true,
                Button1Text = LanguageResources.GoBackAndTryAgain,
                CloseWhenBackgroundIsClicked = false
            };

        /// <summary>
        /// Cancel/YesDelete with the delete choice emphasized. The _Secondary entry below has the
        /// same title and buttons and differs only in Id and detail key.
        /// </summary>
        public DialogMessage DeleteSite_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteSite_Confirmation,
                Title = LanguageResources.DeleteSiteTitle,
                Detail = LanguageResources.DeleteSiteDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.YesDelete,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Second-stage counterpart of DeleteSite_Confirmation, built from
        /// DeleteSiteDetailSecondary. Keep both in step if the buttons change.
        /// </summary>
        public DialogMessage DeleteSite_Confirmation_Secondary { get; } =
         new DialogMessage
         {
             Id = EDialogMessageId.DeleteSite_Confirmation_Secondary,
             Title = LanguageResources.DeleteSiteTitle,
             Detail = LanguageResources.DeleteSiteDetailSecondary,
             Button1Visible = true,
             Button1Text = LanguageResources.Cancel,
             Button2Visible = true,
             Button2Text = LanguageResources.YesDelete,
             Button2TextColor = "#72246C",
             Button2IsBold = true
         };

        /// <summary>
        /// Titled RemoveProduct with Remove on Button2, though the property and Id say Delete; the
        /// detail key is DeleteApplianceDetail.
        /// </summary>
        public DialogMessage DeleteAppliance_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteAppliance_Confirmation,
                Title = LanguageResources.RemoveProduct,
                Detail = LanguageResources.DeleteApplianceDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.Remove,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Both buttons name an action: Button1 is DeleteProducts, unstyled, and Button2 is Move,
        /// bold and colored. Here the emphasized choice is Move, not the deletion; the title is
        /// RemoveThisZone.
        /// </summary>
        public DialogMessage DeleteAppliances_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteAppliances_Confirmation,
                Title = LanguageResources.RemoveThisZone,
                Detail = LanguageResources.DeletingAppliancesDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.DeleteProducts,
                Button2Visible = true,
                Button2Text = LanguageResources.Move,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Cancel/Overwrite confirmation whose detail is ConfirmCopyScheduleToSchedules, tying it
        /// to copying one schedule onto others.
        /// </summary>
        public DialogMessage OverwriteSchedule_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.OverwriteSchedule_Confirmation,
                Title = LanguageResources.OverwriteSchedule,
                Detail = LanguageResources.ConfirmCopyScheduleToSchedules,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.Overwrite,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Singular form of DeleteAppliances_Confirmation: DeleteProduct instead of DeleteProducts
        /// on Button1, and DeletingAppliancesSingleDetail as the detail, with Move still emphasized
        /// on Button2.
        /// </summary>
        public DialogMessage DeleteAppliancesSingle_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteAppliancesSingle_Confirmation,
                Title = LanguageResources.RemoveThisZone,
                Detail = LanguageResources.DeletingAppliancesSingleDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.DeleteProduct,
                Button2Visible = true,
                Button2Text = LanguageResources.Move,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Title and Button2 both use LanguageResources.DeleteZone, and Button2 is bold and
        /// colored. DeleteUser uses the same title-equals-button pattern without styling.
        /// </summary>
        public DialogMessage DeleteZone_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteZone_Confirmation,
                Title = LanguageResources.DeleteZone,
                Detail = LanguageResources.DeleteZoneDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.DeleteZone,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Site delete failure that uses DeleteSiteError as its detail rather than a
        /// SomethingWentWrong key.
        /// </summary>
        public DialogMessage DeleteSite_Error { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteSite_Error,
                Title = LanguageResources.CouldNotDeleteSite,
                Detail = LanguageResources.DeleteSiteError,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Account delete failure built from the CouldNotDeleteAccount Title and Detail pair.
        /// </summary>
        public DialogMessage DeleteAccount_Error { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteAccount_Error,
                Title = LanguageResources.CouldNotDeleteAccount,
                Detail = LanguageResources.CouldNotDeleteAccountDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Shares CouldNotDeleteZone as its title with DeleteZoneButAppliancesMoved_Error. The
        /// detail key and Id separate a plain zone-delete failure from that partial case.
        /// </summary>
        public DialogMessage DeleteZone_Error { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteZone_Error,
                Title = LanguageResources.CouldNotDeleteZone,
                Detail = LanguageResources.DeleteZoneError,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Single-user delete failure. DeleteUsers_Error below is the plural form, with its own
        /// title, detail and Id.
        /// </summary>
        public DialogMessage DeleteUser_Error { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteUser_Error,
                Title = LanguageResources.CouldNotDeleteUser,
                Detail = LanguageResources.SomethingWentWrongDeletingUser,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Plural counterpart of DeleteUser_Error.
        /// </summary>
        public DialogMessage DeleteUsers_Error { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteUsers_Error,
                Title = LanguageResources.CouldNotDeleteUsers,
                Detail = LanguageResources.SomethingWentWrongDeletingUsers,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Uses AppliancesRemovedButZoneNotDeleted as its detail under the same heading as
        /// DeleteZone_Error. It has its own Id, so this partial outcome is distinguishable from a
        /// plain failure.
        /// </summary>
        public DialogMessage DeleteZoneButAppliancesMoved_Error { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteZoneButAppliancesMoved_Error,
                Title = LanguageResources.CouldNotDeleteZone,
                Detail = LanguageResources.AppliancesRemovedButZoneNotDeleted,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Appliance delete failure, separate from the RemoveProduct confirmation above.
        /// </summary>
        public DialogMessage DeleteAppliance_Error { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteAppliance_Error,
                Title = LanguageResources.CouldNotDeleteAppliance,
                Detail = LanguageResources.SomethingWentWrongDeletingAppliance,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Temperature update failure, one of five Change… error notices that each end with
        /// OKUppercase.
        /// </summary>
        public DialogMessage ChangeTemperatureError { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ChangeTemperatureError,
                Title = LanguageResources.CouldNotUpdateTemperature,
                Detail = LanguageResources.SomethingWentWrongUpdatingTemperature,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Covers applying a schedule to one zone. ChangeScheduleForZonesError below is the
        /// several-zone form, with different keys.
        /// </summary>
        public DialogMessage ChangeZoneScheduleError { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ChangeZoneScheduleError,
                Title = LanguageResources.CouldNotChangeZoneSchedule,
                Detail = LanguageResources.SomethingWentWrongApplyingSchedule,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Multi-zone counterpart of ChangeZoneScheduleError.
        /// </summary>
        public DialogMessage ChangeScheduleForZonesError { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ChangeScheduleForZonesError,
                Title = LanguageResources.CouldNotChangeZonesSchedule,
                Detail = LanguageResources.SomethingWentWrongUpdatingScheduleForZones,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Covers moving one appliance; ChangeZoneForAppliancesError covers several.
        /// </summary>
        public DialogMessage ChangeApplianceZoneError { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ChangeApplianceZoneError,
                Title = LanguageResources.CouldNotChangeApplianceZone,
                Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliance,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Several-appliance counterpart of ChangeApplianceZoneError.
        /// </summary>
        public DialogMessage ChangeZoneForAppliancesError { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ChangeZoneForAppliancesError,
                Title = LanguageResources.CouldNotChangeAppliancesZone,
                Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliances,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Title and detail come from the InvalidUntilDate keys, not keys named after the property.
        /// The date comparison itself is not part of this entry.
        /// </summary>
        public DialogMessage OverrideEndDateShouldBeInTheFuture { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.OverrideEndDateShouldBeInTheFuture,
                Title = LanguageResources.InvalidUntilDateTitle,
                Detail = LanguageResources.InvalidUntilDateDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Override failure built from the CouldNotApplyOverrideChanges pair.
        /// </summary>
        public DialogMessage ErrorApplyingOverride { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ErrorApplyingOverride,
                Title = LanguageResources.CouldNotApplyOverrideChanges,
                Detail = LanguageResources.CouldNotApplyOverrideChangesDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Shares CouldNotLogIn as its title with ErrorLoggingInNoSystemBrowser. The detail and Id
        /// separate a general login failure from the missing-browser case.
        /// </summary>
        public DialogMessage ErrorLoggingIn { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ErrorLoggingIn,
                Title = LanguageResources.CouldNotLogIn,
                Detail = LanguageResources.CouldNotLoginDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Detail is BrowserWithCustomTabsMissing, with the same heading and single OK button as
        /// ErrorLoggingIn.
        /// </summary>
        public DialogMessage ErrorLoggingInNoSystemBrowser { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ErrorLoggingInNoSystemBrowser,
                Title = LanguageResources.CouldNotLogIn,
                Detail = LanguageResources.BrowserWithCustomTabsMissing,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Cancel/Yes with no styling on Yes. The single-notification version below has the same
        /// buttons with singular keys.
        /// </summary>
        public DialogMessage DeleteNotification_Multi_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteNotification_Multi_Confirmation,
                Title = LanguageResources.DeleteNotifications,
                Detail = LanguageResources.DeleteMultiNotifications,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.Yes
            };

        /// <summary>
        /// Cancel/Remove for several users, titled RemoveUsers. It is distinct from DeleteUser
        /// above, which uses the DeleteUser title and button text.
        /// </summary>
        public DialogMessage DeleteUser_Multi_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteUser_Multi_Confirmation,
                Title = LanguageResources.RemoveUsers,
                Detail = LanguageResources.RemoveUsersDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.Remove
            };

        /// <summary>
        /// Singular counterpart of DeleteNotification_Multi_Confirmation.
        /// </summary>
        public DialogMessage DeleteNotification_Single_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteNotification_Single_Confirmation,
                Title = LanguageResources.DeleteNotification,
                Detail = LanguageResources.DeleteSingleNotification,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.Yes
            };

        /// <summary>
        /// Singular counterpart of DeleteUser_Multi_Confirmation, also without button styling.
        /// </summary>
        public DialogMessage DeleteUser_Single_Confirmation { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.DeleteUser_Single_Confirmation,
                Title = LanguageResources.RemoveUser,
                Detail = LanguageResources.RemoveUserDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.Remove
            };

        /// <summary>
        /// Two-button notice rather than a confirmation: OKUppercase on Button1 and GoToSite on
        /// Button2, which is the emphasized one.
        /// </summary>
        public DialogMessage SiteAccess_Granted { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.SiteAccess_Granted,
                Title = LanguageResources.SiteAccess,
                Detail = LanguageResources.SiteAccessGranted,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase,
                Button2Visible = true,
                Button2Text = LanguageResources.GoToSite,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// Shares NothingSelected as its title with Users_NothingSelectedToDelete; only the Id and
        /// detail differ.
        /// </summary>
        public DialogMessage Notifications_NothingSelectedToDelete { get; } =
          new DialogMessage
          {
              Id = EDialogMessageId.Notifications_NothingSelectedToDelete,
              Title = LanguageResources.NothingSelected,
              Detail = LanguageResources.NoNotificationsSelectedDetail,
              Button1Visible = true,
              Button1Text = LanguageResources.OKUppercase
          };

        /// <summary>
        /// Users counterpart of Notifications_NothingSelectedToDelete, using NoUsersSelectedDetail.
        /// </summary>
        public DialogMessage Users_NothingSelectedToDelete { get; } =
          new DialogMessage
          {
              Id = EDialogMessageId.Users_NothingSelectedToDelete,
              Title = LanguageResources.NothingSelected,
              Detail = LanguageResources.NoUsersSelectedDetail,
              Button1Visible = true,
              Button1Text = LanguageResources.OKUppercase
          };

        /// <summary>
        /// Same heading as CouldNotUpdateSchedule but with the AllDaysMustHaveOneScheduleDetail
        /// text, so the two show one title under separate Ids.
        /// </summary>
        public DialogMessage CouldNotUpdateSchedule_DayMissingSchedule { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.CouldNotUpdateSchedule_DayMissingSchedule,
                Title = LanguageResources.CouldNotUpdateSchedule,
                Detail = LanguageResources.AllDaysMustHaveOneScheduleDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// The property and Id keep the Applicance spelling. The title is CouldNotAddAppliance
        /// rather than the InvalidID title the other invalid-ID entries use, and the Id is separate
        /// from theirs.
        /// </summary>
        public DialogMessage AddApplicance_InvalidApplicanceIdEntered { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.AddApplicance_InvalidApplicanceIdEntered ,
                Title = LanguageResources.CouldNotAddAppliance,
                Detail = LanguageResources.PleaseEnterAValidApplianceId,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Titled from CouldNotSelectWifiNetwork. The frequency test is not here, only the texts.
        /// </summary>
        public DialogMessage UnsupportedWifiFrequency { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.UnsupportedWifiFrequency,
                Title = LanguageResources.CouldNotSelectWifiNetwork,
                Detail = LanguageResources.CouldNotSelectWifiNetworkDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Only entry with no Detail assigned, so Detail keeps DialogMessage's default. The
        /// property spells LogIn, while the Id is ChangeCountryLoginAgain.
        /// </summary>
        public DialogMessage ChangeCountryLogInAgain { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.ChangeCountryLoginAgain,
                Title = LanguageResources.ChangeCountry,
                Button1Visible = true,
                Button1Text = LanguageResources.Cancel,
                Button2Visible = true,
                Button2Text = LanguageResources.OkSave,
                Button2TextColor = "#72246C",
                Button2IsBold = true
            };

        /// <summary>
        /// The Id is CouldNotUpdateMarketingPrefs and does not match the EditProfile_ property
        /// name, as with the voice-pin and logging entries that follow.
        /// </summary>
        public DialogMessage EditProfile_ErrorOccurredUpdatingMarketingPreferences { get; } =
          new DialogMessage
          {
              Id = EDialogMessageId.CouldNotUpdateMarketingPrefs,
              Title = LanguageResources.CouldNotUpdateMarketingPreferences,
              Detail = LanguageResources.CouldNotUpdateMarketingPreferencesDetail,
              Button1Visible = true,
              Button1Text = LanguageResources.OKUppercase
          };

        /// <summary>
        /// The Id is CouldNotUpdateVoicePin, while the texts use the CouldNotUpdateConfirmationPin
        /// keys; the detail key ends in Desc rather than Detail.
        /// </summary>
        public DialogMessage EditProfile_ErrorOccurredUpdatingVoicePin { get; } =
          new DialogMessage
          {
              Id = EDialogMessageId.CouldNotUpdateVoicePin,
              Title = LanguageResources.CouldNotUpdateConfirmationPin,
              Detail = LanguageResources.CouldNotUpdateConfirmationPinDesc,
              Button1Visible = true,
              Button1Text = LanguageResources.OKUppercase
          };

        /// <summary>
        /// The Id is CouldNotUpdateLoggingPrefs, with the CouldNotUpdateLoggingPreferences Title
        /// and Detail pair.
        /// </summary>
        public DialogMessage EditProfile_ErrorOccurredUpdatingLoggingPreferences { get; } =
            new DialogMessage
            {
                Id = EDialogMessageId.CouldNotUpdateLoggingPrefs,
                Title = LanguageResources.CouldNotUpdateLoggingPreferences,
                Detail = LanguageResources.CouldNotUpdateLoggingPreferencesDetail,
                Button1Visible = true,
                Button1Text = LanguageResources.OKUppercase
            };

        /// <summary>
        /// Keep/Remove choice with CloseWhenBackgroundIsClicked false and Remove emphasized on
        /// Button2. It shares RemoveThisZone as its title with the two DeleteAppliances
        /// confirmations, but offers Keep instead of a delete or move.
        /// </summary>
        public DialogMessage RemoveThisZonePopup { get; } =
          new DialogMessage
          {
              Id = EDialogMessageId.RemoveThisZonePopup,
              Title = LanguageResources.RemoveThisZone,
              Detail = LanguageResources.RemoveThisZoneDetail,
              CloseWhenBackgroundIsClicked = false,
              Button1Visible = true,
              Button1Text = LanguageResources.Keep,
              Button2Visible = true,
              Button2TextColor = "#72246C",
              Button2IsBold = true,
              Button2Text = LanguageResources.Remove
          };

    }
}
