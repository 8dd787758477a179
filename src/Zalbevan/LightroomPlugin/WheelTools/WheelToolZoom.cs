/*
 * Wheel tool for zooming. It draws itself when it starts, turns hold and flick gestures into Shift
 * keyboard shortcuts, and runs one of two actions per encoder turn depending on whether Fn is
 * held.
 */
namespace Zalbevan.LightroomPlugin.WheelTools
{
    public class WheelToolZoom : Zalbevan.Devices.Zalbevan2Devices.WheelTool
    {
        public WheelToolZoom()
            : base("zalbevan.lightroom.zoomTool", ActionNames.ZOOM)
            => this.LockOnStart = true;

        protected override void OnStart() => this.Draw();

        protected override void OnStop()
        {
        }

        protected override BitmapImage CreateImage() => EmbeddedResources.ReadImage("Icons.zalbevanct.lightroom-wheeltool-zoom.png");

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            switch (deviceTouchEvent.EventType)
            {
                // Taps and presses are consumed with no effect.
                case DeviceTouchEventType.Tap:
                case DeviceTouchEventType.Press:
                    break;
                case DeviceTouchEventType.Hold:
                    // Only the sign of DeltaX matters: negative sends Shift+Minus, and zero or
                    // positive sends Shift+Equal, once per hold event.
                    this.NativeMethods.SendKeyboardShortcut(deviceTouchEvent.DeltaX < 0 ? VirtualKeyCode.MINUS : VirtualKeyCode.EQUAL, ModifierKey.Shift);
                    break;
                case DeviceTouchEventType.Flick:
                    // Negative DeltaY sends Shift+Tab, and any other value sends Shift+Grave.
                    this.NativeMethods.SendKeyboardShortcut(deviceTouchEvent.DeltaY < 0 ? VirtualKeyCode.TAB : VirtualKeyCode.GRAVE, ModifierKey.Shift);
                    break;
            }
        }

        /// <summary>
        /// The encoder click count is passed through as the repeat value, with a null second
        /// argument.
        /// </summary>
        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.ExecuteAction(
                deviceEncoderEvent.IsFnPressed()
                ? ActionNames.START_SPOT_LOOKUP
                : ActionNames.FIT_TO_WIDTH,
                null,
                deviceEncoderEvent.Clicks);
    }
}
