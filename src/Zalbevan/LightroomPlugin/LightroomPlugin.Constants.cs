/*
 * Holds this part of LightroomPlugin: constants plus three methods that return fixed paths. The
 * constants cover module and mode names, command names, grouped reset commands, colour-grading
 * setting names, mask-creation names, shortcut parsing pieces and parameter action names. Several
 * static arrays are built from other static arrays when the type is initialized, so the panel
 * resets and the full reset list follow whatever the smaller group arrays hold. Because static
 * initializers run in textual order, each derived array must stay below the arrays it reads.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public partial class LightroomPlugin : Plugin
    {
        #region Modes

        private const String developModuleName = "develop";
        private const String developToolCropMode = "crop";
        private const String developToolUprightMode = "upright";
        private const String modeMasking = "masking";

        private static readonly String[] modesToIgnore = { "dust", "redeye", "gradient", "circularGradient" };

        #endregion

        #region Commands

        private const String hiddenCommandTab = "tab";
        private const String hiddenCommandSpace = "space";

        /// <summary>
        /// Holds wheel tool names from RegisteredPlugins. The select-mask entry is "Lightroom Wheel
        /// Tool", which is also the value of the add, subtract, intersect and by-mask tool names,
        /// so all of those are covered by that one entry.
        /// </summary>
        private static readonly String[] ignoredCommands =
        {
            RegisteredPlugins.LIGHTROOM_WHEEL_SELECT_MASK_TOOL,
            RegisteredPlugins.LIGHTROOM_WHEEL_WHITE_BALANCE_TOOL,
            RegisteredPlugins.LIGHTROOM_WHEEL_ZOOM_TOOL
        };

        private const String cycleInfoOverlayCommand = "lr_cycle_info_overlay";
        private const String resetAllAdjustmentsCommand = "lr_reset_all_adjustments";
        private const String resetAllSettingsCommand = "lr_reset_all_settings";
        private const String resetAllPanelsCommand = "lr_reset_all_panels";
        private const String quickDevelopAdjustImageCommand = "lr_quickdevelop_adjustimage";
        private const String quickDevelopWhiteBalanceCommand = "lr_quickdevelop_whitebalance";
        private const String selectNextPhotoCommand = "lr_select_next_photo";
        private const String selectPreviousPhotoCommand = "lr_select_previous_photo";
        private const String setColorModeColorCommand = "lr_colormode_color";
        private const String setColorModeBlackAndWhiteCommand = "lr_colormode_blackandwhite";
        private const String setColorModeAutoCommand = "lr_colormode_auto";
        private const String toggleColorModeCommand = "lr_colormode_toggle";
        /// <summary>
        /// Unlike the "lr_" command names above, these two use the dotted "zalbevan.lightroom"
        /// form.
        /// </summary>
        private const String whiteBalanceAutoCommand = "zalbevan.lightroom.wtb.auto";
        private const String whiteBalanceAsShotCommand = "zalbevan.lightroom.wtb.as_shot";

        #endregion

        #region Resets

        /// <summary>
        /// Every reset command is this prefix followed by a Lightroom setting name.
        /// </summary>
        private const String resetCommandPrefix = "lr_reset_adjustment_value_";

        /// <summary>
        /// For example, the first entry is "lr_reset_adjustment_value_Temperature".
        /// </summary>
        private static readonly String[] whiteBalanceResetCommands = { resetCommandPrefix + "Temperature", resetCommandPrefix + "Tint" };

        private static readonly String[] toneResetCommands =
        {
            resetCommandPrefix + "Exposure", resetCommandPrefix + "Contrast", resetCommandPrefix + "Highlights",
            resetCommandPrefix + "Shadows", resetCommandPrefix + "Whites", resetCommandPrefix + "Blacks"
        };

        private static readonly String[] presenceResetCommands =
        {
            resetCommandPrefix + "Texture", resetCommandPrefix + "Clarity", resetCommandPrefix + "Dehaze",
            resetCommandPrefix + "Vibrance", resetCommandPrefix + "Saturation"
        };

        /// <summary>
        /// Gives 2 + 6 + 5 = 13 names in group order. If this line were moved above any of the
        /// three arrays it reads, that array would still be null here, Concat would throw
        /// ArgumentNullException, and the type initializer would fail.
        /// </summary>
        private static readonly String[] resetAdjustmentCommands = whiteBalanceResetCommands.Concat(toneResetCommands).Concat(presenceResetCommands).ToArray();

        /// <summary>
        /// Holds nine names. The five missing hue, saturation and balance names are the keys of
        /// colorGradingResetCommands, so together the two hold all fourteen colour-grading settings
        /// listed below.
        /// </summary>
        private static readonly String[] colorGradingAdjustmentCommands =
        {
            resetCommandPrefix + "ColorGradeShadowLum",
            resetCommandPrefix + "ColorGradeMidtoneHue",
            resetCommandPrefix + "ColorGradeMidtoneSat",
            resetCommandPrefix + "ColorGradeMidtoneLum",
            resetCommandPrefix + "ColorGradeHighlightLum",
            resetCommandPrefix + "ColorGradeGlobalHue",
            resetCommandPrefix + "ColorGradeGlobalSat",
            resetCommandPrefix + "ColorGradeGlobalLum",
            resetCommandPrefix + "ColorGradeBlending"
        };

        /// <summary>
        /// Colour-grading names whose value Lightroom keeps in its split-toning settings.
        /// </summary>
        private static readonly Dictionary<String, String> colorGradingResetCommands = new Dictionary<String, String>
        {
            { resetCommandPrefix + "ColorGradeShadowHue", "SplitToningShadowHue" },
            { resetCommandPrefix + "ColorGradeShadowSat", "SplitToningShadowSaturation" },
            { resetCommandPrefix + "ColorGradeHighlightHue", "SplitToningHighlightHue" },
            { resetCommandPrefix + "ColorGradeHighlightSat", "SplitToningHighlightSaturation" },
            { resetCommandPrefix + "ColorGradeBalance", "SplitToningBalance" }
        };

        /// <summary>
        /// The first three panels point at the same array instances as their group fields. The
        /// colour-grading panel gets a new array of 9 + 5 = 14 names, so it, too, must stay below
        /// both colour-grading tables.
        /// </summary>
        private static readonly Dictionary<String, String[]> resetPanelCommands = new Dictionary<String, String[]>
        {
            { "lr_reset_panel_whitebalance", whiteBalanceResetCommands },
            { "lr_reset_panel_tone", toneResetCommands },
            { "lr_reset_panel_presence", presenceResetCommands },
            { "lr_reset_panel_colorgrading", colorGradingAdjustmentCommands.Concat(colorGradingResetCommands.Keys).ToArray() }
        };

        #endregion

        #region Color grading

        private const String colorGradingShadows = "shadows";
        private const String colorGradingMidTone = "midtones";
        private const String colorGradingHighlight = "highlights";
        private const String colorGradingGlobal = "global";
        private const String colorGradingBlending = "3way";

        /// <summary>
        /// Each array lists the Lightroom setting names behind one colour-grading wheel: hue,
        /// saturation and luminance for the four tone wheels, and blending and balance for the
        /// "3way" entry.
        /// </summary>
        private static readonly String[] colorGradingShadowsAdjustments = { "ColorGradeShadowHue", "ColorGradeShadowSat", "ColorGradeShadowLum" };
        private static readonly String[] colorGradingMidToneAdjustments = { "ColorGradeMidtoneHue", "ColorGradeMidtoneSat", "ColorGradeMidtoneLum" };
        private static readonly String[] colorGradingHighlightAdjustments = { "ColorGradeHighlightHue", "ColorGradeHighlightSat", "ColorGradeHighlightLum" };
        private static readonly String[] colorGradingGlobalAdjustments = { "ColorGradeGlobalHue", "ColorGradeGlobalSat", "ColorGradeGlobalLum" };
        private static readonly String[] colorGradingBlendingAdjustments = { "ColorGradeBlending", "ColorGradeBalance" };

        #endregion

        #region Masks

        private const String createNewSelectSubjectMask = "foreground_mask";
        private const String createNewSelectSkyMask = "sky_mask";
        private const String createNewSelectBgMask = "background_mask";
        private const String createNewGradientMask = "gradient";
        private const String createNewPersonSelectMask = "people_mask";

        /// <summary>
        /// The creation constants further down take these values, so "hair" is both the sub-menu
        /// name and the hair mask command; changing one changes both.
        /// </summary>
        private const String createNewSubMenuLinearGradient = "linear_gradient";
        private const String createNewSubMenuRadialGradient = "radial_gradient";
        private const String createNewSubMenuMask = "entire_person";
        private const String createNewSubMenuHead = "face_skin";
        private const String createNewSubMenuSkin = "body_skin";
        private const String createNewSubMenuClothes = "clothes";
        private const String createNewSubMenuHair = "hair";

        // RunCommand matches these by their names; each creates its sub-menu's mask.
        private const String createNewRadialGradientMask = createNewSubMenuRadialGradient;
        private const String createNewPersonHead = createNewSubMenuHead;
        private const String createNewPersonSkin = createNewSubMenuSkin;
        private const String createNewPersonClothesAccessories = createNewSubMenuClothes;
        private const String createNewPersonHair = createNewSubMenuHair;

        #endregion

        #region Shortcuts

        /// <summary>
        /// The key separator is the one that Lightroom's translation file uses.
        /// </summary>
        private const Char shortcutKeySeparator = '=';
        /// <summary>
        /// The BezelMessages shortcut texts put this character between parts with spaces around it,
        /// as in "Ctrl + Shift + R".
        /// </summary>
        private const Char shortcutPartSeparator = '+';
        /// <summary>
        /// These names are lower case, while BezelMessages write "Ctrl", "Shift" and "Alt", so
        /// matching them against those texts needs a comparison that ignores case.
        /// </summary>
        private const String shortcutControlName = "ctrl";
        private const String shortcutShiftName = "shift";
        private const String shortcutAltName = "alt";
        /// <summary>
        /// Written as in the shortcut texts, for example the "Right" in "Ctrl + Right".
        /// </summary>
        private const String shortcutRightKeyName = "Right";
        private const String shortcutLeftKeyName = "Left";
        private const String shortcutDownKeyName = "Down";
        private const String shortcutUpKeyName = "Up";

        #endregion

        #region Parameter actions

        private const String toolsActionName = "lr_tools";
        private const String developPresetsActionName = "lr_photodevsettings";
        private const String exportPresetsActionName = "lr_export";
        private const String cropAspectRatiosActionName = "lr_crop_aspect_ratios";
        private const String colorGradingsActionName = "lr_colorgradings";
        private const String flagFiltersActionName = "lr_filmstrip_filter";
        /// <summary>
        /// These two reuse the quick develop command names, so one name serves as both a command
        /// and a parameter action.
        /// </summary>
        private const String quickDevelopAdjustImageActionName = quickDevelopAdjustImageCommand;
        private const String quickDevelopWhiteBalanceActionName = quickDevelopWhiteBalanceCommand;

        /// <summary>
        /// Develop preset keys are "folder" + separator + "name".
        /// </summary>
        private const String namedParameterActionName = developPresetsActionName;
        /// <summary>
        /// With this separator, a develop preset key looks like "User Presets/Warm": the folder,
        /// '/', then the preset name.
        /// </summary>
        private const Char parameterNameSeparator = '/';

        #endregion

        /// <summary>
        /// Timeout.Infinite is -1.
        /// </summary>
        private const Int32 bezelTimeoutInfinite = Timeout.Infinite;

        #region Lightroom-side plug-in

        /// <summary>
        /// Each of the three returns a fixed relative path with forward slashes and reads no state.
        /// </summary>
        private String GetLrPluginLibraryDirectory() => "LrPlugin/Library";

        private String GetLrPluginFilesDirectory() => "LrPlugin/Files";

        private String GetLrPluginControlsDirectory() => "LrPlugin/Controls";

        #endregion
    }
}
