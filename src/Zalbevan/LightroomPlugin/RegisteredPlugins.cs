namespace Zalbevan.LightroomPlugin
{
    using System;

    /// <summary>
    /// Names of the wheel tools that the folders open; each is the name of a wheel tool in this
    /// assembly.
    /// </summary>
    public static class RegisteredPlugins
    {
        public const String LIGHTROOM_WHEEL_SELECT_MASK_TOOL = "Lightroom Wheel Tool";
        public const String LIGHTROOM_WHEEL_SELECT_MASK_TOOL_BY_MASK_TOOL = LIGHTROOM_WHEEL_SELECT_MASK_TOOL;
        public const String LIGHTROOM_WHEEL_ADD_TO_MASK_TOOL = LIGHTROOM_WHEEL_SELECT_MASK_TOOL;
        public const String LIGHTROOM_WHEEL_SUBTRACT_FROM_MASK_TOOL = LIGHTROOM_WHEEL_SELECT_MASK_TOOL;
        public const String LIGHTROOM_WHEEL_INTERSECT_MASK_TOOL = LIGHTROOM_WHEEL_SELECT_MASK_TOOL;
        public const String LIGHTROOM_WHEEL_WHITE_BALANCE_TOOL = "zalbevan.lightroom.whiteBalanceTool";
        public const String LIGHTROOM_WHEEL_ZOOM_TOOL = "zalbevan.lightroom.zoomTool";
    }
}
