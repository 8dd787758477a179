namespace Zalbevan.LightroomPlugin
{
    /// <summary>
    /// The colour picking modes: the tone ranges, none, and the treatments.
    /// </summary>
    public enum LightroomColorMode
    {
        GLOBAL,
        SHADOW,
        MIDTONE,
        NONE,
        Color,
        BlackAndWhite,
        Auto
    }
}
