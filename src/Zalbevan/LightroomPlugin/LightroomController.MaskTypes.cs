/*
 * Declares the mask kinds, mask subkinds and masking modes nested in the controller. The
 * controller's constructor and UpdateLocalizedMaskToolNames key their tool-id maps by these names,
 * and RadialGradient also has the display name Radial Gradient.
 */
namespace Zalbevan.LightroomPlugin
{
    public partial class LightroomController : LightroomConnection
    {
        public enum MaskType
        {
            Brush,
            Gradient,
            [DisplayName("Radial Gradient")]
            RadialGradient,
            RangeMask,
            AiSelection
        }

        public enum MaskSubType
        {
            Color,
            Luminance,
            Depth,
            Subject,
            Sky,
            Background,
            People,
            Objects
        }

        public enum MaskingMode
        {
            Masks,
            MaskTools,
            None
        }
    }
}
