namespace Zalbevan.LightroomPlugin
{
    using System;

    /// <summary>
    /// Lightroom develop setting names that the wheel tools adjust.
    /// </summary>
    public static class AdjustmentNames
    {
        public const String CONTRAST = "Contrast";
        public const String SATURATION = "Saturation";
        public const String TEMPERATURE = "Temperature";
        public const String TINT = "Tint";
    }
}
