/*
 * Wheel tool for white balance. Turning the encoder changes saturation, or contrast while Fn is
 * held. A press within a radius of 366 from the center runs the auto and then the as-shot command;
 * a press farther out runs one of the two, chosen by its angle sector. Dragging during a hold
 * changes temperature with horizontal motion and tint with vertical motion.
 */
namespace Zalbevan.LightroomPlugin.WheelTools
{
    public class WheelToolWhiteBalance : Zalbevan.Devices.Zalbevan2Devices.WheelTool
    {
        private enum WheelSector
        {
            FirstQuadrant,
            SecondQuadrant,
            ThirdQuadrant,
            FourthQuadrant
        }

        public WheelToolWhiteBalance()
            : base("zalbevan.lightroom.whiteBalanceTool", "")
            => this.LockOnStart = true;

        protected override BitmapImage CreateImage() => EmbeddedResources.ReadImage("Icons.zalbevanct.lightroom-wheeltool-white_balance.png");

        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.Plugin.ApplyAdjustment(
                deviceEncoderEvent.IsFnPressed()
                ? AdjustmentNames.CONTRAST
                : AdjustmentNames.SATURATION,
                null,
                deviceEncoderEvent.Clicks);

        /// <summary>
        /// Maps a touch point to a sector by its angle around (331, 331), folded into 0..360
        /// degrees.
        /// </summary>
        private WheelSector GetSector(int x, int y)
        {
            // Atan2 receives dx first and dy second, so 0 degrees points along +y and angles grow
            // toward +x. For example, a point straight along +y from the center gives 0 (first
            // sector), and one along +x gives 90 (second).
            var value = Math.Atan2(x - CENTER_X, y - CENTER_Y) * 360d / (2 * Math.PI);
            if (value < 0)
            {
                value += 360;
            }

            // Sectors are 90-degree spans centered on 0, 90, 180 and 270; the first sector wraps
            // around, covering both below 45 and 315 and above.
            if (value < 45)
            {
                return WheelSector.FirstQuadrant;
            }

            if (value < 135)
            {
                return WheelSector.SecondQuadrant;
            }

            if (value < 225)
            {
                return WheelSector.ThirdQuadrant;
            }

            return value < 315 ? WheelSector.FourthQuadrant : WheelSector.FirstQuadrant;
        }

        /// <summary>
        /// Euclidean distance compared strictly, so a point exactly at range counts as outside.
        /// </summary>
        private bool IsInside(int x1, int y1, int x2, int y2, int range) => Math.Sqrt(((x2 - x1) * (x2 - x1)) + ((y2 - y1) * (y2 - y1))) < range;

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                case DeviceTouchEventType.Press:
                    // Touches within 366 of the center never reach the sector logic.
                    if (this.IsInside(CENTER_X, CENTER_Y, deviceTouchEvent.X, deviceTouchEvent.Y, 366))
                    {
                        this.Plugin.RunCommand("zalbevan.lightroom.wtb.auto");
                        this.Plugin.RunCommand("zalbevan.lightroom.wtb.as_shot");
                    }
                    else
                    {
                        switch (this.GetSector(deviceTouchEvent.X, deviceTouchEvent.Y))
                        {
                            // The first and second sectors (315 through 0 to 135 degrees) choose
                            // as-shot, and the third and fourth (135 to 315) choose auto.
                            case WheelSector.FirstQuadrant:
                            case WheelSector.SecondQuadrant:
                                this.Plugin.RunCommand("zalbevan.lightroom.wtb.as_shot");
                                break;
                            case WheelSector.ThirdQuadrant:
                            case WheelSector.FourthQuadrant:
                                this.Plugin.RunCommand("zalbevan.lightroom.wtb.auto");
                                break;
                        }
                    }
                    break;

                case DeviceTouchEventType.Hold:
                    {
                        // A dead zone of 6 ignores small moves; otherwise the step is DeltaX
                        // divided by 6, so DeltaX 18 gives a temperature step of 3.
                        if (deviceTouchEvent.DeltaX > 6 || deviceTouchEvent.DeltaX < -6)
                        {
                            this.Plugin.ApplyAdjustment(AdjustmentNames.TEMPERATURE, null, deviceTouchEvent.DeltaX / 6);
                        }

                        if (deviceTouchEvent.DeltaY > 6 || deviceTouchEvent.DeltaY < -6)
                        {
                            // The vertical delta is negated, so motion toward -y raises tint; for
                            // example, DeltaY -12 gives a step of +2.
                            this.Plugin.ApplyAdjustment(AdjustmentNames.TINT, null, deviceTouchEvent.DeltaY * -1 / 6);
                        }
                    }
                    break;
            }
        }
    }
}
