/*
 * Declares the shared vocabulary of the popup forms. PopupButton names the button pressed, the
 * event-argument classes carry that button with a text or a list of file paths, and the delegates
 * fix the handler signatures. The remaining enums are keys that callers pass to the forms'
 * SetProperty-style methods to choose which text, tooltip or image to set.
 */
using System;
using System.Collections.Generic;

namespace StudentApplication.Forms
{
    public enum PopupButton
    {
        Ok,
        Cancel,
        Send,
        Reply,
        Close,
        Yes,
        No
    }

    /// <summary>
    /// Button and text are set once in the constructor and exposed read-only; in the bookmark
    /// dialog, text holds the typed name for Ok and an empty string for Cancel.
    /// </summary>
    public class PopupButtonEventArgs : EventArgs
    {
        private readonly PopupButton button;
        private readonly string text;

        public PopupButtonEventArgs(PopupButton button, string text)
        {
            this.button = button;
            this.text = text;
        }

        public PopupButton Button
        {
            get { return button; }
        }

        public string Text
        {
            get { return text; }
        }
    }

    /// <summary>
    /// Adds no members and carries the same data as its base; WantSaveWindowEventHandler takes this
    /// type instead of the base type.
    /// </summary>
    public class WantSaveWindowEventArgs : PopupButtonEventArgs
    {
        public WantSaveWindowEventArgs(PopupButton button, string text) : base(button, text)
        {
        }
    }

    /// <summary>
    /// Carries no data, so a handler learns only that the event occurred.
    /// </summary>
    public class TestingWindowEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Stores the caller's list reference rather than a copy, so later changes to that list are
    /// visible through Files.
    /// </summary>
    public class HomeworkSendEventArgs : EventArgs
    {
        private readonly List<string> files;

        public HomeworkSendEventArgs(List<string> files)
        {
            this.files = files;
        }

        public List<string> Files
        {
            get { return files; }
        }
    }

    public delegate void MessageWindowEventHandler(object sender, PopupButtonEventArgs e);
    public delegate void PersonalDataWindowEventHandler(object sender, PopupButtonEventArgs e);
    public delegate void SettingsWindowEventHandler(object sender, PopupButtonEventArgs e);
    public delegate void BookmarkNameWindowEventHandler(object sender, PopupButtonEventArgs e);
    public delegate void WantSaveWindowEventHandler(object sender, WantSaveWindowEventArgs e);
    public delegate void QueryWindowEventHandler(object sender, PopupButtonEventArgs e);
    /// <summary>
    /// Unlike the other delegates, these two do not take a sender plus EventArgs: one passes RTF
    /// text and a closable flag, the other passes nothing.
    /// </summary>
    public delegate void InstructionsSaveHandler(object a_Sender, string a_Rtf, bool isClosable);
    public delegate void InstructionsClosedHandler();

    public enum WaitEventWindowProperty
    {
        MainText
    }

    public enum GMessageWindowProperty
    {
        TitleText,
        DefaultUserName,
        GroupMembersTooltip
    }

    public enum WantSaveWindowProperty
    {
        DoYouWantToSaveText,
        YesText,
        NoText,
        YesTooltipText,
        NoTooltipText
    }

    /// <summary>
    /// Mixes UI-text keys with the four Status values; HomeworkFile.Status holds one of the Status
    /// values, and the homework window shows the text registered for it in the status column.
    /// </summary>
    public enum HRControlType
    {
        WindowTitleText,
        BrowseButtonText,
        columnNameText,
        columnSizeText,
        columnModifiedText,
        columnStatusText,
        groupBoxText,
        StatusUndelivered,
        StatusSending,
        StatusDelivered,
        StatusError,
        ReplaceMessageBoxText,
        ReplaceMessageBoxTitleText,
        CannotReplaceText,
        SendButtonText,
        CouldNotDeleteText,
        ContextMenuDeleteText
    }

    public enum TutorSelectionWindowPropertyType
    {
        TitleText,
        HelpText,
        OkText,
        CancelText,
        TutorNameText,
        ClassroomNameText
    }

    public enum QueryWindowPropertyType
    {
        TitleText,
        PromptText,
        HelpText,
        OkText,
        CancelText,
        TextBoxDefault
    }

    public enum OpenStreamWindowPropertyType
    {
        TitleText,
        HelpText,
        OkText,
        CancelText
    }

    public enum PersonalDataWindowControlType
    {
        TitleText,
        UserNameText,
        UserClassroomPositionText,
        UserNameTextBox,
        UserClassroomPositionTextBox,
        ApplyButton,
        CancelButton
    }

    public enum MessageWindowControlType
    {
        TitleText,
        SendButton,
        CancelButton,
        TextArea,
        ReplyButton,
        MessageText
    }

    public enum MessageWindowType
    {
        SendMessage,
        ReceiveMessage
    }

    public enum SettingsWindowControlType
    {
        TitleText,
        LanguageText,
        SettingsText,
        AlwaysOnTopText,
        ApplyButton,
        CancelButton,
        AudioGraphText,
        AlwaysOnTopCheck,
        AudioGraphCheck
    }

    public enum SettingsWindowPropertyType
    {
        TextSavingOption,
        TextSampleRate,
        TextBitsPerSample,
        TextChannel,
        TextMono,
        TextStereo,
        SelectedSampleRate,
        SelectedBitsPerSecond,
        SelectedChannel,
        AudioGraphSelectionVisible
    }

    public enum BookmarkNameWindowControlType
    {
        TitleText,
        BookmarkNameText,
        BookmarkNameTextBox,
        ApplyButton,
        CancelButton
    }

    /// <summary>
    /// SetPropertyImage uses the three image values and SetPropertyText the six text values; a text
    /// value passed to SetPropertyImage selects the main logo.
    /// </summary>
    public enum AboutWindowControlType
    {
        LogoImage,
        IvonaLogo,
        NuanceLogo,
        AboutText,
        ButtonOk,
        TitleText,
        CopyrightText,
        TrademarkText,
        LicenseText
    }
}
