// Stand-in for the Zalbevan host SDK: the device's wheel events and the wheel tools that the host
// runs on the wheel's screen. The device itself is not here; vibration prints a line.
namespace Zalbevan
{
    using System;

    public enum DeviceTouchEventType
    {
        Tap,
        Press,
        Hold,
        HorizontalSwipe,
        VerticalSwipe,
        Flick
    }

    public class DeviceEncoderEvent
    {
        private readonly Boolean fnPressed;

        public DeviceEncoderEvent(Int32 clicks, Boolean fnPressed)
        {
            this.Clicks = clicks;
            this.fnPressed = fnPressed;
        }

        public Int32 Clicks { get; }

        public Boolean IsFnPressed() => this.fnPressed;
    }

    public class DeviceTouchEvent
    {
        public DeviceTouchEvent(DeviceTouchEventType eventType, Int32 x, Int32 y, Int32 deltaX, Int32 deltaY)
        {
            this.EventType = eventType;
            this.X = x;
            this.Y = y;
            this.DeltaX = deltaX;
            this.DeltaY = deltaY;
        }

        public DeviceTouchEventType EventType { get; }

        public Int32 X { get; }

        public Int32 Y { get; }

        public Int32 DeltaX { get; }

        public Int32 DeltaY { get; }
    }
}

namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;
    using System.Linq;

    public abstract class WheelTool
    {
        public const Int32 CENTER_X = 331;
        public const Int32 CENTER_Y = 331;

        protected WheelTool(String name, String displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        public String Name { get; }

        public String DisplayName { get; }

        public Plugin Plugin { get; set; }

        public Boolean LockOnStart { get; protected set; }

        public BitmapImage LastImage { get; private set; }

        protected ClientApplication NativeMethods => this.Plugin.ClientApplication;

        public void StartTool()
        {
            this.OnStart();
            this.Draw();
        }

        public void StopTool() => this.OnStop();

        public void ProcessEncoderEvent(DeviceEncoderEvent encoderEvent) => this.OnEncoderEvent(encoderEvent);

        public void ProcessTouchEvent(DeviceTouchEvent touchEvent) => this.OnTouchEvent(touchEvent);

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnEncoderEvent(DeviceEncoderEvent encoderEvent)
        {
        }

        protected virtual void OnTouchEvent(DeviceTouchEvent touchEvent)
        {
        }

        protected abstract BitmapImage CreateImage();

        protected virtual BitmapImage CreateDemoImage() => this.CreateImage();

        protected void Draw() => this.LastImage = this.CreateImage();

        protected BitmapBuilder CreateBitmapBuilder() => new BitmapBuilder();

        protected void Vibrate(Int32 pattern) => Console.WriteLine("[host] vibrate");

        /// <summary>
        /// A turn runs the action as an adjustment of the plug-in.
        /// </summary>
        protected void ExecuteAction(String actionName, String actionParameter, Int32 clicks) =>
            this.Plugin.ApplyAdjustment(actionName, actionParameter, clicks);
    }

    public class WheelToolGenericAction
    {
        public WheelToolGenericAction(String actionString, PluginAction action)
        {
            this.ActionString = actionString;
            this.Action = action;
        }

        public String ActionString { get; }

        public PluginAction Action { get; }

        public String ActionParameter => new CombinedString(this.ActionString).String3;
    }

    public abstract class WheelToolGeneric : WheelTool
    {
        protected WheelToolGeneric(String name, String description, Int32 displayOrder)
            : base(name, description)
        {
        }

        public WheelToolGenericAction[] Actions { get; set; } = Array.Empty<WheelToolGenericAction>();

        public WheelToolGenericAction Adjustment { get; set; }

        protected Int32 GetAdjustmentIndex() => Array.IndexOf(this.Actions, this.Adjustment);
    }
}
