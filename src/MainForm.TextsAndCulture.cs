/*
 * Shows each pop-up window's labels, buttons and tooltips in the user's language, and reads and
 * writes the culture and a few startup settings these texts depend on. loadPopUpWindowTexts takes
 * a window type, looks up strings by key in rm and pushes them into the matching form field
 * through that form's setter methods. readCulture sets the thread's UI culture from the value
 * stored in myDataReader, or the brand default. writeCulture stores a new choice in myDataReader
 * and in a shared registry key. exportCulture passes the current UI culture on to vocabulary,
 * subtitles, instruction forms and the state manager. readExitFake and readContext each read one
 * setting, falling back in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.ServiceModel;
using PlayerControl;

using Logger.LoggerClient;
using StudentApplication.Forms;
using Microsoft.Win32;

using StudentApplication.Class;

namespace StudentApplication
{
    public partial class MainForm : LockNotificationForm, Subtitle.PlayerInterface
    {
        /// <summary>
        /// Fills one pop-up window, chosen by type, with translated texts looked up by key in rm.
        /// Most cases work on a form held in a field of this class and return at once when that
        /// field is null, so a call made before the window exists has no effect. popupForm is read
        /// only by the PersonalData case, and only some cases also write live data (names, bookmark
        /// names, server name) alongside the static texts.
        /// </summary>
        private void loadPopUpWindowTexts(PopUpWindowTypes type, Form popupForm)
        {
            switch (type)
            {
                // Outgoing message window: title, send and cancel buttons, and tooltips for both
                // buttons and the text area.
                case PopUpWindowTypes.MessgeToTutor:
                    if (frmStudentMessage == null) return;
                    // The title joins two keys with one space, so a send-message phrase is
                    // followed by the translated word for tutor.
                    frmStudentMessage.SetControlText(MessageWindowControlType.TitleText, 
                        rm.GetString("mwSendMessageTitleText") + " " + rm.GetString("tutorText"));
                    frmStudentMessage.SetControlText(MessageWindowControlType.SendButton, rm.GetString("mwSendButtonText"));
                    frmStudentMessage.SetControlText(MessageWindowControlType.CancelButton, rm.GetString("mwCancelButtonText"));
                    frmStudentMessage.SetControlTooltip(MessageWindowControlType.SendButton, rm.GetString("tooltipMessageWindowSendButton"));
                    frmStudentMessage.SetControlTooltip(MessageWindowControlType.CancelButton, rm.GetString("tooltipMessageWindowCancelButton"));
                    frmStudentMessage.SetControlTooltip(MessageWindowControlType.TextArea, rm.GetString("tooltipMessageWindowTextarea"));
                    break;
                // Incoming message window: it has close and reply buttons instead of send and
                // cancel.
                case PopUpWindowTypes.MessgeFromTutor:
                    if (frmTutorMessage == null) return;
                    frmTutorMessage.SetControlText(MessageWindowControlType.TitleText, 
                        rm.GetString("mwReceiveMessageTitleText") + " " + rm.GetString("tutorText"));
                    // The CancelButton slot carries the close text here, so both message windows
                    // use the same control type for their dismiss button.
                    frmTutorMessage.SetControlText(MessageWindowControlType.CancelButton, rm.GetString("mwCloseButtonText"));
                    frmTutorMessage.SetControlText(MessageWindowControlType.ReplyButton, rm.GetString("mwReplyButtonText"));
                    frmTutorMessage.SetControlTooltip(MessageWindowControlType.CancelButton, rm.GetString("tooltipMessageWindowCloseButton"));
                    frmTutorMessage.SetControlTooltip(MessageWindowControlType.ReplyButton, rm.GetString("tooltipMessageWindowReplyButton"));
                    frmTutorMessage.SetControlTooltip(MessageWindowControlType.TextArea, rm.GetString("tooltipMessageWindowTextarea"));
                    break;
                case PopUpWindowTypes.PersonalData:
                        // With no popupForm, every personal data window in frmPersonaldataList is
                        // refreshed. With one given, only that form is refreshed, and it must be a
                        // PersonalDataWindow or the cast throws InvalidCastException.
                        List<PersonalDataWindow> windows = new List<PersonalDataWindow>();
                        if (popupForm == null) windows.AddRange(frmPersonaldataList.Values);
                        else windows.Add((PersonalDataWindow)popupForm);
                        foreach(PersonalDataWindow pdw in windows)
                        {
                            pdw.SetControlText(PersonalDataWindowControlType.TitleText, rm.GetString("pdwTitleText"));
                            pdw.SetControlText(PersonalDataWindowControlType.UserNameText, rm.GetString("pdwNameText"));
                            pdw.SetControlText(PersonalDataWindowControlType.UserClassroomPositionText, rm.GetString("pdwPositionText"));
   
                            // The two text boxes get the current name and classroom position from
                            // cApi, not translated strings.
                            pdw.SetControlText(PersonalDataWindowControlType.UserNameTextBox, cApi.GetMyName());
                            pdw.SetControlText(PersonalDataWindowControlType.UserClassroomPositionTextBox, cApi.GetMyPosition());

                            pdw.SetControlText(PersonalDataWindowControlType.ApplyButton, rm.GetString("pdwApplyButtonText"));
                            pdw.SetControlText(PersonalDataWindowControlType.CancelButton, rm.GetString("pdwCancelButtonText"));

                            pdw.SetControlTooltip(PersonalDataWindowControlType.ApplyButton, rm.GetString("tooltipPersonaldataWindowApplyButton"));
                            pdw.SetControlTooltip(PersonalDataWindowControlType.CancelButton, rm.GetString("tooltipPersonaldataWindowCancelButton"));
                        }
                    break;
                // Settings window: fixed labels first, then the audio-saving texts when the module
                // has a saving feature, then the tooltips.
                case PopUpWindowTypes.Settings:
                    if (settingsControlWindow == null) return;
                    settingsControlWindow.SetControlText(SettingsWindowControlType.TitleText, rm.GetString("swTitleText"));
                    settingsControlWindow.SetControlText(SettingsWindowControlType.LanguageText, rm.GetString("swLanguageText"));
                    settingsControlWindow.SetControlText(SettingsWindowControlType.SettingsText, rm.GetString("swSettingsText"));
                    settingsControlWindow.SetControlText(SettingsWindowControlType.AlwaysOnTopText, rm.GetString("swOnTopText"));
                    settingsControlWindow.SetControlText(SettingsWindowControlType.ApplyButton, rm.GetString("swApplyButtonText"));
                    settingsControlWindow.SetControlText(SettingsWindowControlType.CancelButton, rm.GetString("swCancelButtonText"));
                    settingsControlWindow.SetControlText(SettingsWindowControlType.AudioGraphText, rm.GetString("swAudioGraphText"));

                    // The saving texts and stored selections are sent only when at least one of
                    // MP3, WAV or WMA saving is a feature of this module. Otherwise those
                    // properties are left as the window has them.
                    if (InThisModule(moduleFeatureTypes.saveAsMP3) ||
                           InThisModule(moduleFeatureTypes.saveAsWAV) ||
                           InThisModule(moduleFeatureTypes.saveAsWMA))
                    {
                        settingsControlWindow.SetProperty(SettingsWindowPropertyType.TextSavingOption,rm.GetString("swFileSaveOptions"));
                        settingsControlWindow.SetProperty(SettingsWindowPropertyType.TextSampleRate, rm.GetString("swSampleRate"));
                        settingsControlWindow.SetProperty(SettingsWindowPropertyType.TextBitsPerSample, rm.GetString("swBitsPerSample"));
                        settingsControlWindow.SetProperty(SettingsWindowPropertyType.TextChannel, rm.GetString("swChannels"));
                        settingsControlWindow.SetProperty(SettingsWindowPropertyType.TextMono, rm.GetString("swMono"));
                        settingsControlWindow.SetProperty(SettingsWindowPropertyType.TextStereo, rm.GetString("swStereo"));
                        // The stored save choices are read back so the window shows the current
                        // selection. Each raw value goes through Convert.ToString, so a value that
                        // was never stored (null) arrives as an empty string.
                        if (myDataReader != null)
                        {
                            Object o = myDataReader.Get(DataReader.ReaderDataType.SaveSampleRate);
                            settingsControlWindow.SetProperty(SettingsWindowPropertyType.SelectedSampleRate, Convert.ToString(o));
                            o = myDataReader.Get(DataReader.ReaderDataType.SaveBitsPerSample);
                            // The stored bits-per-sample value is passed to the property named
                            // SelectedBitsPerSecond.
                            settingsControlWindow.SetProperty(SettingsWindowPropertyType.SelectedBitsPerSecond, Convert.ToString(o));
                            o = myDataReader.Get(DataReader.ReaderDataType.SaveChannel);
                            String userChannel = rm.GetString("swMono");
                            // Only a stored value equal to the string "2" selects stereo; every
                            // other value, or none, shows mono.
                            if ("2".Equals(o)) userChannel = rm.GetString("swStereo");
                            settingsControlWindow.SetProperty(SettingsWindowPropertyType.SelectedChannel, userChannel);
                        }
                    }
                    
                    settingsControlWindow.SetControlTooltip(SettingsWindowControlType.ApplyButton, rm.GetString("tooltipSettingsWindowApplyButton"));
                    settingsControlWindow.SetControlTooltip(SettingsWindowControlType.CancelButton, rm.GetString("tooltipSettingsWindowCancelButton"));
                    break;
                case PopUpWindowTypes.BookmarkName:
                    // A new NumberFormatInfo is independent of any culture, so the bookmark number
                    // below is written the same way whatever the thread's culture is.
                    NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                    numberFormatInfo.NumberDecimalDigits = 0;
                    if (this.BookmarkNameWindowControl == null) return;
                    this.BookmarkNameWindowControl.SetControlText(BookmarkNameWindowControlType.TitleText, rm.GetString("bmnwTitleText"));
                    // BookmarkIndex is zero-based, and the label shows it plus one. Index 0
                    // becomes the translated name text followed by ":1".
                    this.BookmarkNameWindowControl.SetControlText(BookmarkNameWindowControlType.BookmarkNameText, rm.GetString("bmnwNameText") + ":" + (uiData.BookmarkIndex + 1).ToString(numberFormatInfo));
                    // The text box is filled with the bookmark's current name, read from playerUI
                    // at the same zero-based index.
                    this.BookmarkNameWindowControl.SetControlText(BookmarkNameWindowControlType.BookmarkNameTextBox, playerUI.GetPropertyString(PropertyType.Bookmark,uiData.BookmarkIndex));
                    this.BookmarkNameWindowControl.SetControlText(BookmarkNameWindowControlType.ApplyButton, rm.GetString("bmnwApplyButtonText"));
                    this.BookmarkNameWindowControl.SetControlText(BookmarkNameWindowControlType.CancelButton, rm.GetString("bmnwCancelButtonText"));

                    // These tooltips use the personal data window's apply and cancel keys.
                    this.BookmarkNameWindowControl.SetControlTooltip(BookmarkNameWindowControlType.ApplyButton, rm.GetString("tooltipPersonaldataWindowApplyButton"));
                    this.BookmarkNameWindowControl.SetControlTooltip(BookmarkNameWindowControlType.CancelButton, rm.GetString("tooltipPersonaldataWindowCancelButton"));
                    break;
                // The video titles go through playerHandler rather than a form: one title for the
                // video window and one for its separate control window.
                case PopUpWindowTypes.VideoWindow:
                     if(playerHandler == null) return;
                    playerHandler.SetProperty(VisualPlayer.VisualPlayerProperty.VideoWindowTitle, rm.GetString("vsTitleText"));
                    playerHandler.SetProperty(VisualPlayer.VisualPlayerProperty.SeparateControlWindowTitle,rm.GetString("scTitleText"));
                    break;
                case PopUpWindowTypes.ImageWindow:
                    if (playerHandler == null) return;
                    // The image window title is also set through playerHandler.
                    playerHandler.SetProperty(VisualPlayer.VisualPlayerProperty.ImageWindowTitle, rm.GetString("iwTitleText"));
                    break;
                // The three wait cases share frmWaitPopup and differ only in the main text, so
                // whichever case the caller names decides what the popup says.
                case PopUpWindowTypes.WaitSavingPopup:
                    if (frmWaitPopup == null) return;
                    frmWaitPopup.SetPropertyString(WaitEventWindowProperty.MainText, rm.GetString("wepSavingText"));
                    break;
                case PopUpWindowTypes.WaitOpeningPopup:
                    if (frmWaitPopup == null) return;
                    frmWaitPopup.SetPropertyString(WaitEventWindowProperty.MainText, rm.GetString("wepOpeningText"));
                    break;
                case PopUpWindowTypes.WaitSubtitleLoadPopup:
                    if (frmWaitPopup == null) return;
                    frmWaitPopup.SetPropertyString(WaitEventWindowProperty.MainText, rm.GetString("wepLoadingSubtitlesText"));
                    break;
                case PopUpWindowTypes.GroupMembers:
                    if (this.GroupMemberWindow == null) return;
                    // Besides the title and tooltip, the group window gets a translated default
                    // user name.
                    this.GroupMemberWindow.SetProperty(GMessageWindowProperty.TitleText, rm.GetString("gmwTitleText"));
                    this.GroupMemberWindow.SetProperty(GMessageWindowProperty.DefaultUserName, rm.GetString("userDefaultName"));
                    this.GroupMemberWindow.SetProperty(GMessageWindowProperty.GroupMembersTooltip, rm.GetString("tooltipGroupMembersArea"));
                    break;
                case PopUpWindowTypes.DoYouWantToSave:
                    if (frmDoYouWantToSave == null) return;
                    // Yes/no dialog: the question, both button texts and their tooltips.
                    frmDoYouWantToSave.SetProperty(WantSaveWindowProperty.DoYouWantToSaveText, rm.GetString("doYouWantToSaveText"));
                    frmDoYouWantToSave.SetProperty(WantSaveWindowProperty.YesText, rm.GetString("yesText"));
                    frmDoYouWantToSave.SetProperty(WantSaveWindowProperty.NoText, rm.GetString("noText"));
                    frmDoYouWantToSave.SetProperty(WantSaveWindowProperty.YesTooltipText, rm.GetString("tooltipYesText"));
                    frmDoYouWantToSave.SetProperty(WantSaveWindowProperty.NoTooltipText, rm.GetString("tooltipNoText"));
                    break;
                case PopUpWindowTypes.DoYouWantToClearStudentTracks:
                    if (frmDoYouWantToClearStudentTracks == null) return;
                    // The clear-tracks dialog uses the same property set as the save dialog. Its
                    // DoYouWantToSaveText slot carries the clear-tracks question, and the yes/no
                    // texts and tooltips are the same keys.
                    frmDoYouWantToClearStudentTracks.SetProperty(WantSaveWindowProperty.DoYouWantToSaveText, rm.GetString("doYouWantToClearStudentTracksText"));
                    frmDoYouWantToClearStudentTracks.SetProperty(WantSaveWindowProperty.YesText, rm.GetString("yesText"));
                    frmDoYouWantToClearStudentTracks.SetProperty(WantSaveWindowProperty.NoText, rm.GetString("noText"));
                    frmDoYouWantToClearStudentTracks.SetProperty(WantSaveWindowProperty.YesTooltipText, rm.GetString("tooltipYesText"));
                    frmDoYouWantToClearStudentTracks.SetProperty(WantSaveWindowProperty.NoTooltipText, rm.GetString("tooltipNoText"));
                    break;
                case PopUpWindowTypes.WmaProfileSelection:
                    if (frmWmaProfileSelection == null) return;
                    // WMA profile selection window: title, help text, OK and Cancel buttons.
                    frmWmaProfileSelection.SetProperty(ProfileSelectionWindow.ProfileWindowProperty.TitleText, rm.GetString("profselTitleText"));
                    frmWmaProfileSelection.SetProperty(ProfileSelectionWindow.ProfileWindowProperty.HelpText, rm.GetString("profselHelpText"));
                    frmWmaProfileSelection.SetProperty(ProfileSelectionWindow.ProfileWindowProperty.OkButtonText, rm.GetString("profselApplyButtonText"));
                    frmWmaProfileSelection.SetProperty(ProfileSelectionWindow.ProfileWindowProperty.CancelButtonText, rm.GetString("profselCancelButtonText"));
                    break;
                case PopUpWindowTypes.AdminSettings:
                    if (frmAdminSettings == null) return;
                    // Administrative settings window: texts for each group box and control, then
                    // tooltips. It also receives the title and file-type filter for its
                    // registry-export save dialog.
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextTitle, rm.GetString("adminSettingsTitleText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextOk, rm.GetString("adminSettingsApplyButtonText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextCancel, rm.GetString("adminSettingsCancelButtonText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextTitleGroupBox, rm.GetString("adminSettingsAudioAdjustementText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextPlaybackVolume, rm.GetString("adminSettingsPlaybackVolumeControlText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextRecordingMicrophone, rm.GetString("adminSettingsRecordingMicrophoneText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextRecordingWaveOutMix, rm.GetString("adminSettingsRecordingWaveOutMixText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextExportRegistryButton, rm.GetString("adminSettingsRegistryExportButtonText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextTitleGroupBoxStartup, rm.GetString("adminSettingsTitleStartupText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextAssociate, rm.GetString("adminSettingsAssociateText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextTitleGroupBoxTutorSelection, rm.GetString("adminSettingsTitleTutorSelectionText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextTutorSelection, rm.GetString("adminSettingsTutorSelectionText"));
                    // These two strings are for the registry-export file dialog the window opens,
                    // not for controls on the window itself.
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextSaveRegistryTitle, rm.GetString("filesavedialogRegistryTitleText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextSaveRegistryFilter, rm.GetString("REGTypeText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipPlaybackVolumeControlTrackbar, rm.GetString("tooltipPlaybackVolumeControlTrackbar")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipPlaybackVolumeControlLabel, rm.GetString("tooltipPlaybackVolumeControlLabel")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipRecordingMicrophoneTrackbar, rm.GetString("tooltipRecordingMicrophoneTrackbar")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipRecordingMicrophoneLabel, rm.GetString("tooltipRecordingMicrophoneLabel")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipRecordingWaveOutMixTrackbar, rm.GetString("tooltipRecordingWaveOutMixTrackbar")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipRecordingWaveOutMixLabel, rm.GetString("tooltipRecordingWaveOutMixLabel")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipApplyButton, rm.GetString("tooltipAdministrativeWindowApplyButton")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipCancelButton, rm.GetString("tooltipAdministrativeWindowCancelButton")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipExportRegistryButton, rm.GetString("tooltipAdministrativeWindowRegistryExportButton")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipAssociateCheckBox, rm.GetString("tooltipAssociateCheckBox")); 
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TooltipTutorSelectionCheckBox, rm.GetString("tooltipTutorSelectionCheckBox"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextMyFilesGroupBox, rm.GetString("adminSettingsMyFilesGroupBoxText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.TextMyFiles, rm.GetString("adminSettingsMyFilesLabelText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.PrimaryContentGroupText, rm.GetString("adminSettingsPrimaryContentGroupText"));
                    frmAdminSettings.SetProperty(AdminSettingsWindow.AdminSettingsWindowPropertyType.PrimaryContentText, rm.GetString("adminSettingsPrimaryContentText"));
                    break;
                case PopUpWindowTypes.OpenStreamWindow:
                    if(frmOpenStreamWindow == null)return;
                    // The title and help text here are fixed English strings, not looked up in rm.
                    // The OK and Cancel texts use the license window's button keys.
                    frmOpenStreamWindow.SetProperty(StudentApplication.Forms.OpenStreamWindowPropertyType.TitleText, "Open stream");
                    frmOpenStreamWindow.SetProperty(StudentApplication.Forms.OpenStreamWindowPropertyType.HelpText, "Enter stream name:");
                    frmOpenStreamWindow.SetProperty(StudentApplication.Forms.OpenStreamWindowPropertyType.OkText, rm.GetString("licenseWindowApplyButtonText"));
                    frmOpenStreamWindow.SetProperty(StudentApplication.Forms.OpenStreamWindowPropertyType.CancelText, rm.GetString("licenseWindowCancelButtonText"));
                    break;  
              
                case PopUpWindowTypes.HomeworkReturnWindow:
                    // Return homework window
                    if (frmHomeworkReturnWindow == null)
                        return;
                    // Besides the window labels and list column headers, the homework window gets
                    // texts for four delivery states (undelivered, sending, delivered, error) and
                    // for its replace, cannot-replace and delete prompts.
                    frmHomeworkReturnWindow.SetProperty(HRControlType.WindowTitleText, rm.GetString("homeworkWindowTitle"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.BrowseButtonText, rm.GetString("homeworkBrowseButton"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.columnNameText, rm.GetString("columnName"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.columnSizeText, rm.GetString("columnSize"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.columnModifiedText, rm.GetString("columnModified"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.columnStatusText, rm.GetString("columnStatus"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.groupBoxText, rm.GetString("homeworkTabTitle"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.StatusUndelivered, rm.GetString("statusUndelivered"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.StatusSending, rm.GetString("statusSending"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.StatusDelivered, rm.GetString("statusDelivered"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.StatusError, rm.GetString("statusError"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.ReplaceMessageBoxText, rm.GetString("lessonfilesReplaceFile"));
                    // The replace prompt's caption uses the same key as the group box, the
                    // homework tab title.
                    frmHomeworkReturnWindow.SetProperty(HRControlType.ReplaceMessageBoxTitleText, rm.GetString("homeworkTabTitle"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.CannotReplaceText, rm.GetString("cannotReplaceDeliveredFile"));
                    // The send button uses the message window's send key.
                    frmHomeworkReturnWindow.SetProperty(HRControlType.SendButtonText, rm.GetString("mwSendButtonText"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.CouldNotDeleteText, rm.GetString("couldNotDeleteFiles"));
                    frmHomeworkReturnWindow.SetProperty(HRControlType.ContextMenuDeleteText, rm.GetString("contextMenuRemove"));
                    break;
                case PopUpWindowTypes.TutorSelectionWindow:
                    if (frmTutorSelectionWindow == null)
                        return;
                    frmTutorSelectionWindow.SetProperty(TutorSelectionWindowPropertyType.TitleText, rm.GetString("tutorSelectionWindowTitleText"));
                    frmTutorSelectionWindow.SetProperty(TutorSelectionWindowPropertyType.HelpText, rm.GetString("tutorSelectionWindowInfoText"));
                    frmTutorSelectionWindow.SetProperty(TutorSelectionWindowPropertyType.OkText, rm.GetString("tutorSelectionWindowApplyButtonText"));
                    frmTutorSelectionWindow.SetProperty(TutorSelectionWindowPropertyType.CancelText, rm.GetString("tutorSelectionWindowCancelButtonText"));
                    frmTutorSelectionWindow.SetProperty(TutorSelectionWindowPropertyType.TutorNameText, rm.GetString("tutorSelectionWindowTutorNameText"));
                    frmTutorSelectionWindow.SetProperty(TutorSelectionWindowPropertyType.ClassroomNameText, rm.GetString("tutorSelectionWindowTutorClassroomText"));
                    // Along with the texts, the tutor selection window gets the corridor name, a
                    // value from GetCorridorName rather than a translated string.
                    frmTutorSelectionWindow.CorridorName = GetCorridorName();
                    break;
               
                case PopUpWindowTypes.LiteServerQueryWindow:
                    // The lite query window builds its own Localization object. Its culture is the
                    // one stored in myDataReader, and it loads defaultTranslationFile from the
                    // application's startup folder. It supplies only the connect and skip button
                    // texts; the other three come from rm as usual.
                    StudentLocalization.Localization localization = new StudentLocalization.Localization();
                    localization.Culture = (string)(myDataReader.Get(DataReader.ReaderDataType.Culture));
                    //assume the properties file is in the same place as the DLL, which should be the StartupPath
                    localization.Init(defaultTranslationFile, Application.StartupPath);
                    // Lite mode server name query
                    if (frmLiteQueryWindow == null)
                        return;
                    // Handle localization strings
                    frmLiteQueryWindow.SetProperty(QueryWindowPropertyType.TitleText, rm.GetString("liteConnectionTitle"));
                    frmLiteQueryWindow.SetProperty(QueryWindowPropertyType.PromptText, rm.GetString("liteConnectionPrompt"));
                    frmLiteQueryWindow.SetProperty(QueryWindowPropertyType.HelpText, rm.GetString("liteConnectionServerBoxLabel"));
                    // Each of these two lookups passes an English word as its second argument
                    // alongside the key.
                    frmLiteQueryWindow.SetProperty(QueryWindowPropertyType.OkText, localization.GetString("liteConnectionConnectButton", "Connect"));
                    frmLiteQueryWindow.SetProperty(QueryWindowPropertyType.CancelText, localization.GetString("liteConnectionSkipButton", "Skip"));
                    break;
                // The missing-server case and the change-server case below fill the same
                // frmQueryWindow with different keys. Whichever case ran last decides what the
                // window shows.
                case PopUpWindowTypes.ServerQueryWindow:
                    // Server name query
                    if (frmQueryWindow == null)
                        return;
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.TitleText, rm.GetString("missingServerTitle"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.HelpText, rm.GetString("missingServerBoxLabel"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.PromptText, rm.GetString("missingServerPrompt"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.OkText, rm.GetString("buttonQueryOK"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.CancelText, rm.GetString("buttonQueryCancel"));
                    break;
                case PopUpWindowTypes.ServerChangeWindow:
                    // Server name change query
                    if (frmQueryWindow == null)
                        return;
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.TitleText, rm.GetString("changeServerTitle"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.HelpText, rm.GetString("changeServerBoxLabel"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.PromptText, rm.GetString("changeServerPrompt"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.OkText, rm.GetString("buttonQueryOK"));
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.CancelText, rm.GetString("buttonQueryCancel"));
                    // Only the change case pre-fills the text box, with the server name stored in
                    // myDataReader, so the user edits the current value.
                    frmQueryWindow.SetProperty(QueryWindowPropertyType.TextBoxDefault, myDataReader.Get(DataReader.ReaderDataType.ServerName));
                break;
            }
        }

        /// <summary>
        /// Stores a newly chosen culture for later runs. For the one brand checked here, the choice
        /// is replaced by that brand's default culture, so that brand always stores its default.
        /// The value goes to myDataReader and then to the shared registry key. Without myDataReader
        /// nothing is written at all, not even the registry. The running thread's culture is not
        /// changed here; readCulture is what applies a stored value.
        /// </summary>
        private void writeCulture(object culture)
        {
            if (Brand.Brand.BrandId == Brand.BrandType.Mango)
            {
                culture = Brand.Brand.DefaultCulture;
            }

            if (myDataReader != null)
            {
                myDataReader.Set(DataReader.ReaderDataType.Culture, culture);
                WriteUtilityCulture(culture);
            }
        }

        /// <summary>
        /// Writes the culture name as a "Culture" string value under the shared-components root of
        /// HKEY_CURRENT_USER. If the key is missing it is created. Any exception, including a null
        /// culture failing on ToString, is caught and logged, so the caller carries on.
        /// </summary>
        private void WriteUtilityCulture(object culture)
        {
            try
            {

                // The second argument opens the key for writing. OpenSubKey returns null when the
                // key does not exist, and CreateSubKey then creates it, also writable.
                RegistryKey sharedKey = Registry.CurrentUser.OpenSubKey(CMCCommon.CMCCommonDefs.GetSharedComponentsRegistryRoot(),true);
                if (sharedKey == null)
                {
                    sharedKey = Registry.CurrentUser.CreateSubKey(CMCCommon.CMCCommonDefs.GetSharedComponentsRegistryRoot());
                }
                sharedKey.SetValue("Culture", culture.ToString());
                sharedKey.Flush();
                sharedKey.Close();

                // The key is opened again by path and the same value is written a second time.
                // This open expects the key to exist, which the block above makes sure of.
                sharedKey = Registry.CurrentUser.OpenSubKey(CMCCommon.CMCCommonDefs.GetSharedComponentsRegistryRoot(), true);
                sharedKey.SetValue("Culture", culture.ToString());
                sharedKey.Flush();
                sharedKey.Close();
                sharedKey = null;
                
            }
            catch (Exception e)
            {
                // A failure is only logged. When called from writeCulture, the value in
                // myDataReader has already been set, so the two stores can disagree afterwards.
                Logger.LoggerClient.Log.LogError("Student_main", "Student: WriteUtilityCulture caused exception: " + e.Message);
            }
        }
        /// <summary>
        /// Sets the current thread's UI culture from the stored culture name, or from the brand
        /// default when none is stored. Only the calling thread is affected, so it has to run on
        /// the thread that later looks up texts.
        /// </summary>
        private void readCulture()
        {            
            String culture = null;
            if (myDataReader != null)
            {
                 // Convert.ToString turns a null stored value into an empty string, not null, so
                 // an empty name also takes the brand default below.
                 culture = Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.Culture));
            }

            if (String.IsNullOrEmpty(culture))
                culture = Brand.Brand.DefaultCulture;

            try
            {
                // For a name such as "de-DE" a matching CultureInfo is created. An unknown or
                // badly formed name throws an ArgumentException (CultureNotFoundException derives
                // from it), which is ignored, so the thread keeps its previous culture.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
            catch (ArgumentException)
            {
            }
        }
        /// <summary>
        /// Passes a culture name to the parts that hold their own language: the vocabulary, the
        /// subtitle client and the two instruction forms. A null or empty name only logs a warning
        /// and changes nothing.
        /// </summary>
        private void UpdateCultures(string a_strCulture)
        {
            if (a_strCulture == null || a_strCulture == "")
            {
                Logger.LoggerClient.Log.LogWarning("Student_main", "UpdateCultures NULL");
                return;
            }

            Logger.LoggerClient.Log.LogInformation("Student_main", "UpdateCultures: " + a_strCulture);

            if (a_strCulture != null)
            {
                // initializeVocab runs first, before the subtitle client and instruction forms are
                // updated.
                initializeVocab(a_strCulture);
            }

            // The subtitle client gets the culture only when it exists.
            if (SubtitleClient != null && a_strCulture != null)
            {
                SubtitleClient.Culture = a_strCulture;
            }
            // The instruction forms are skipped when missing or already disposed, since setting a
            // property on a disposed form is not wanted. The same check is made for the second
            // form.
            if (frmInstructionsShow != null && !frmInstructionsShow.IsDisposed)
            {
                frmInstructionsShow.Culture = a_strCulture;
            }

            if (frmInstructions != null && !frmInstructions.IsDisposed)
            {
                frmInstructions.Culture = a_strCulture;
            }
        }

        /// <summary>
        /// Should be called only when workflow has started
        /// </summary>
        private void exportCulture()
        {
            // Everything in this method uses the current thread's UI culture name, so the thread
            // must already carry the wanted culture.
            Logger.LoggerClient.Log.LogInformation("Student_main", "exportCulture()");

            // The local parts are updated before the connectivity check, so they change even when
            // cApi is missing.
            UpdateCultures(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);

            if (cApi == null)
            {
                // With no cApi, only the state-manager step is skipped. The local updates above
                // have already happened.
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "exportCulture: no connectivity.");
                return;
            }

            // The state manager gets the same culture name under its poll-query culture property.
            cApi.SetStmProperty(StateManagerApi.StmProperty.UserPollQueryCulture, System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
        }

        /// <summary>
        /// Decides the NoExit flag. A machine-wide value under HKEY_LOCAL_MACHINE can only switch
        /// it off: a DWORD 0 or a string equal to "false", ignoring case and spaces, returns false
        /// at once. Any other value, a missing key or value, or any registry error, falls through
        /// to the per-user value in myDataReader. Without myDataReader the result is true.
        /// </summary>
        private bool readExitFake()
        {
            bool exitFake = true;

            //check if fixing key is set in LocalMachine registry

            try
            {
                // The machine-wide key is opened read-only (false).
                RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Pridelio\Study\Student\Settings", false);
                Object o = settingsKey.GetValue("NoExit");
                settingsKey.Close();

                // A nonzero DWORD does not return here. It continues to the per-user setting
                // instead of forcing true.
                if (o is Int32)
                    if ((Int32)o == 0)
                    {
                        return false;
                    }
                if (o is String)
                    if (o.ToString().Trim().ToLower() == "false")
                    {
                        return false;
                    }
            }
            catch { }

            //no fixing registry key, so check if from currentuser

            if (myDataReader != null)
            {
                // The stored value is turned into a string (null becomes empty) and then parsed by
                // stringToBoolean, whose result replaces the default of true.
                exitFake = stringToBoolean(Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.NoExit)));
            }

            return exitFake;
        }

        /// <summary>
        /// Returns the stored context name. When myDataReader is missing or holds nothing
        /// (Convert.ToString turns null into an empty string), it returns the Context default from
        /// config instead.
        /// </summary>
        private String readContext()
        {
            string current = null;
            if (myDataReader != null)
            {
                current = Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.ContextName));
            }

            if (String.IsNullOrEmpty(current))
                current = config.GetDefaultEntry(RegistryReader.StudentRegistryEntry.Context);

            return current;
        }
    }
}
