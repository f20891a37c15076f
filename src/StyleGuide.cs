/*
 * Central lookup for the application's colours and layout measurements, keyed by the
 * StyleGuideType enum. GetPropertyColor returns colours, most of them parsed from hex strings
 * through ColorHelper.FromHtml when each StyleGuide instance is built. GetPropertyInt returns the
 * integer sizes, which are compile-time constants. Each getter is a switch that falls back for
 * keys it does not handle: DEFAULT_COLOR, which is FFFFFF, for colours and 0 for integers. Because
 * one enum mixes colour and size keys, a caller must pick the getter that matches the key.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Resources;
using BitmapBmpLibraryControl;
namespace StudentApplication
{
    /// <summary>
    /// Keys for both getters: colour keys belong to GetPropertyColor and size keys to
    /// GetPropertyInt. A key passed to the wrong getter yields that getter's fallback.
    /// </summary>
    public enum StyleGuideType
    {
        MainBorderColor,
        MainTitleBackgroundColor,
        MainBackgroundColor,
        MainPlayerBackgroundColor,

        PopupMainBackgroundColor,
        PopupSeparatorAreaBackgroundColor,
        PopupButtonAreaBackgroundColor,
        SubtitlePanelColor,
        /// <summary>
        /// PleaseWaitBackColor has no case in GetPropertyColor, so it resolves to DEFAULT_COLOR.
        /// </summary>
        PleaseWaitBackColor,
        

        ListBoxBackgroundColor,

        // Menu labels that open a menu
        FileLabelBackgroundColor,
        ToolsLabelBackgroundColor,
        HelpLabelBackgroundColor,

        // Use for active text boxes
        ActiveTextBackgroundColor, // White Background
        InactiveTextBackgroundColor,

        // Menu labels that perform a command
        TextBlueForegroundColor,
        TextBlackForegroundColor,
        TextGreenForegroundColor,
        ButtonYellowBackgroundColor,

        // Popup Constants
        PopupSeparatorAreaHeight,
        PopupButtonAreaHeight,

        PopupMarginTop,
        PopupMarginBottom,
        PopupMarginRight,
        PopupMarginLeft,

        // A little bit of extra space in the bottom to make things sit nicely
        // with the buttons in the buttonarea.
        PopupExtraSpaceBottom,

        SubtitleMarginTop,
        SubtitleMarginBottom,
        SubtitleMarginRight,
        SubtitleMarginLeft,
        SubtitleMarginBetween,

        PopupMarginControl,

        PleaseWaitBorderWidth,
        /// <summary>
        /// PleaseWaitBorderColor sits among the size keys but is a colour; GetPropertyInt returns 0
        /// for it.
        /// </summary>
        PleaseWaitBorderColor
    }

    public class StyleGuide
    {

        #region member variables
        /// <summary>
        /// Layout sizes used by GetPropertyInt; being const, they are shared by every instance.
        /// </summary>
        private const int PopupSeparatorAreaHeight = 1;
        private const int PopupButtonAreaHeight = 40;

        private const int POPUP_TOP_SPACE = 8;
        private const int POPUP_LEFT_SPACE = 8;
        private const int POPUP_RIGHT_SPACE = 8;
        private const int POPUP_BOTTOM_SPACE = 8;

        private const int SUBTITLE_SEPARATOR_SPACE = 5;
        private const int SUBTITLE_TOP_SPACE = 5;
        private const int SUBTITLE_LEFT_SPACE = 5;
        private const int SUBTITLE_RIGHT_SPACE = 5;
        private const int SUBTITLE_BOTTOM_SPACE = 5;

        private const int POPUP_CONTROL_SPACE = 8;
        private const int POPUP_BUTTON_SPACES = 8;
        private const int POPUP_BUTTON_HEIGHT_START = 10;
        private const int POPUP_BUTTONCANCEL_RIGHT_SPACES = 8;
        private const int POPUP_BUTTONHELP_LEFT_SPACES = 8;

        private const int PLEASE_WAIT_BORDER_WIDTH = 1;
        #endregion

        #region Beginning Colour
        /// <summary>
        /// The colour fields are instance fields, so each StyleGuide parses its own copies when
        /// constructed. Several hold the same hex value, but changing one field affects only the
        /// keys that return it.
        /// </summary>
        private Color POPUP_BG_MAINAREA = ColorHelper.FromHtml("F3F5F6");

        private Color POPUP_BG_SEPARATORAREA = ColorHelper.FromHtml("F3F5F6");

        private Color POPUP_BG_BUTTONAREA = ColorHelper.FromHtml("FFFFFF");
        private Color SUBTITLE_BG_BUTTONAREA = ColorHelper.FromHtml("FFFFFF");


        private Color DEFAULT_COLOR = ColorHelper.FromHtml("FFFFFF");

        private Color LISTBOX_BG_COLOR = ColorHelper.FromHtml("FFFFFF");

        private Color MENU_LABEL_BACKGROUND_COLOUR = ColorHelper.FromHtml("FFFFFF");

        private Color ActiveTextBackgroundColor = ColorHelper.FromHtml("FFFFFF");

        private Color InactiveTextBackgroundColor = ColorHelper.FromHtml("FFFFFF");

        private Color TextBlueForegroundColor = ColorHelper.FromHtml("000000");

        private Color TextBlackForegroundColor = ColorHelper.FromHtml("000000");

	    private Color ButtonYellowBackgroundColor = ColorHelper.FromHtml("#f5e093");

        private Color WindowTitleBackgroundColor = ColorHelper.FromHtml("FFFFFF");

        private Color WindowMainBackgroundColor = ColorHelper.FromHtml("F3F5F6");

        private Color PlayerBackgroundColor = ColorHelper.FromHtml("F6F8F9");

        private Color TextGreenForegroundColor = ColorHelper.FromHtml("03AA6D");

        private Color PLEASE_WAIT_BORDER_COLOUR = ColorHelper.FromHtml("#101010");
        #endregion End Colour

        

        #region StyleGuide Constructor/Dispose
        public StyleGuide()
        {
          
        }
        #endregion


        #region public access functions
        /// <summary>
        /// Maps a colour key to its Color by a switch. Size keys and any colour key without a case
        /// reach the default branch.
        /// </summary>
        public Color GetPropertyColor(StyleGuideType property)
        {
            switch (property)
            {
                case StyleGuideType.MainBorderColor:
                    // MainBorderColor is parsed on each call rather than read from a field.
                    return ColorHelper.FromHtml("F6F8F9");


                case StyleGuideType.MainTitleBackgroundColor:
                    return WindowTitleBackgroundColor;

                case StyleGuideType.MainBackgroundColor:
                    return this.WindowMainBackgroundColor;

                case StyleGuideType.MainPlayerBackgroundColor:
                    return this.PlayerBackgroundColor;

                case StyleGuideType.TextGreenForegroundColor:
                    return TextGreenForegroundColor;

                case StyleGuideType.PopupMainBackgroundColor:
                    return POPUP_BG_MAINAREA;

                case StyleGuideType.PopupSeparatorAreaBackgroundColor:
                    return POPUP_BG_SEPARATORAREA;

                case StyleGuideType.PopupButtonAreaBackgroundColor:
                    return POPUP_BG_BUTTONAREA;

                case StyleGuideType.SubtitlePanelColor:
                    return SUBTITLE_BG_BUTTONAREA;

                case StyleGuideType.ListBoxBackgroundColor:
                    return LISTBOX_BG_COLOR;

                case StyleGuideType.PleaseWaitBorderColor:
                    return this.PLEASE_WAIT_BORDER_COLOUR;

                // The File, Tools and Help label keys return one shared field, so they always
                // match.
                case StyleGuideType.FileLabelBackgroundColor:
                    return MENU_LABEL_BACKGROUND_COLOUR;

                case StyleGuideType.ToolsLabelBackgroundColor:
                    return MENU_LABEL_BACKGROUND_COLOUR;

                case StyleGuideType.HelpLabelBackgroundColor:
                    return MENU_LABEL_BACKGROUND_COLOUR;

                case StyleGuideType.ActiveTextBackgroundColor:
                    return ActiveTextBackgroundColor;

                case StyleGuideType.InactiveTextBackgroundColor:
                    return InactiveTextBackgroundColor;

                case StyleGuideType.TextBlueForegroundColor:
                    return TextBlueForegroundColor;

                case StyleGuideType.TextBlackForegroundColor:
                    return TextBlackForegroundColor;

		        case StyleGuideType.ButtonYellowBackgroundColor:
                    return ButtonYellowBackgroundColor;
                default:
                    // Fallback for every key not listed, including all size keys and
                    // PleaseWaitBackColor.
                    return DEFAULT_COLOR;
            }
        }

        /// <summary>
        /// Maps a size key to its constant. Every other key, including every colour key, returns 0,
        /// which a caller cannot tell apart from a real zero size.
        /// </summary>
        public int GetPropertyInt(StyleGuideType property)
        {
            switch (property)
            {
                case StyleGuideType.PopupSeparatorAreaHeight:
                    return PopupSeparatorAreaHeight;

                case StyleGuideType.PopupButtonAreaHeight:
                    return PopupButtonAreaHeight;

                case StyleGuideType.PopupMarginTop:
                    return StyleGuide.POPUP_TOP_SPACE;

                case StyleGuideType.PopupMarginBottom:
                    return StyleGuide.POPUP_BOTTOM_SPACE;

                case StyleGuideType.PopupMarginRight:
                    return StyleGuide.POPUP_RIGHT_SPACE;

                case StyleGuideType.PopupMarginLeft:
                    return StyleGuide.POPUP_LEFT_SPACE;

                case StyleGuideType.PopupExtraSpaceBottom:
                    // PopupExtraSpaceBottom returns the button-area height of 40, the same value
                    // as PopupButtonAreaHeight.
                    return PopupButtonAreaHeight;

                case StyleGuideType.SubtitleMarginTop:
                    return StyleGuide.SUBTITLE_TOP_SPACE;

                case StyleGuideType.SubtitleMarginBottom:
                    return StyleGuide.SUBTITLE_BOTTOM_SPACE;

                case StyleGuideType.SubtitleMarginRight:
                    return StyleGuide.SUBTITLE_RIGHT_SPACE;

                case StyleGuideType.SubtitleMarginLeft:
                    return StyleGuide.SUBTITLE_LEFT_SPACE;

                case StyleGuideType.SubtitleMarginBetween:
                    return StyleGuide.SUBTITLE_SEPARATOR_SPACE;

                case StyleGuideType.PopupMarginControl:
                    return StyleGuide.POPUP_CONTROL_SPACE;

                case StyleGuideType.PleaseWaitBorderWidth:
                    return StyleGuide.PLEASE_WAIT_BORDER_WIDTH;

                default:
                    // Zero is the fallback for colour keys and any size key without a case.
                    return 0;
            }
        }
        #endregion


    }
}
