/*
 * Holds only string constants and one array: action names the plug-in's command and adjustment
 * calls receive, mask-combining and mask-selection names, the colour-grading folder's display and
 * group names, its wheel names, and zoom action names.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;

    /// <summary>
    /// Action names that the folders and wheel tools hand back to the plug-in's RunCommand and
    /// ApplyAdjustment, and the names of the folders' modes.
    /// </summary>
    public static class ActionNames
    {
        public const String ADD_TO_MASK = "lr_addtocurrentmask";
        public const String SUBTRACT_FROM_MASK = "mask_altering_subtract";
        public const String INTERSECT_MASK = "mask_altering_intersect";

        public const String SELECT_MASK = "lr_selectMask_byId";
        public const String SELECT_MASK_TOOL = "lr_maskToolSelect_byId";
        public const String COLORGRADING_SET = "lr_gradingViewMode_set";

        public const String CHANGE_MASK = "lr_change_mask";
        public const String SELECT_MASK_TOOL_BY_MASK = "lr_select_mask_tool_by_mask";
        public const String SELECT_MASK_TOOL_BY_ACTIVE_MASK = "lr_select_mask_tool_by_active_mask";

        public const String FOLDER_DISPLAY_NAME = "Color Grading";
        public const String FOLDER_GROUP_NAME = "Develop";

        /// <summary>
        /// These are the same four values as colorGradingShadows, colorGradingMidTone,
        /// colorGradingHighlight and colorGradingGlobal in LightroomPlugin. The blending value
        /// "3way" is not in this array.
        /// </summary>
        public static readonly String[] COLOR_WHEELS_NAMES = { "shadows", "midtones", "highlights", "global" };

        public const String ZOOM = "Zoom";
        public const String FIT_TO_WIDTH = "lr_zoom_fit_to_width";
        public const String START_SPOT_LOOKUP = "lr_zoom_spot_lookup";
    }
}
