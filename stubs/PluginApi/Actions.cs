// Stand-in for the Zalbevan host SDK: action parameters, action strings, keyboard keys and the
// dynamic folders that the host shows as button pages.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum DeviceType
    {
        None,
        Console
    }

    public enum PluginImageSize
    {
        None,
        Width90
    }

    [Flags]
    public enum ModifierKey
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4
    }

    public enum VirtualKeyCode
    {
        None,
        Space,
        TAB,
        GRAVE,
        MINUS,
        EQUAL,
        Left,
        Up,
        Right,
        Down,
        D2,
        C,
        E,
        H,
        I,
        O,
        Q,
        W,
        Z,
        F7,
        OemPlus,
        OemMinus,
        Oemcomma,
        OemPeriod
    }

    public class KeyboardKey
    {
        public KeyboardKey(VirtualKeyCode keyCode, ModifierKey modifiers)
        {
            this.KeyCode = keyCode;
            this.Modifiers = modifiers;
        }

        public VirtualKeyCode KeyCode { get; }

        public ModifierKey Modifiers { get; }
    }

    public class KeyboardShortcut
    {
        public KeyboardShortcut(KeyboardKey key) => this.Key = key;

        public KeyboardKey Key { get; }
    }

    public class PluginActionParameter
    {
        public PluginActionParameter(String name, String displayName, String groupName)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.GroupName = groupName;
        }

        public String Name { get; }

        public String DisplayName { get; }

        public String GroupName { get; }

        public override String ToString() => $"{this.Name} = {this.DisplayName} ({this.GroupName})";
    }

    public class PluginAction
    {
        public PluginAction(Boolean isAdjustment, String name, String displayName, String description, String groupName,
            Boolean hasReset, Boolean isDynamic, KeyboardShortcut shortcut, String iconName, DeviceType deviceType)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        public String Name { get; }

        public String DisplayName { get; }
    }

    /// <summary>
    /// Splits a string made by ActionString back into its parts.
    /// </summary>
    public class CombinedString
    {
        public const String Separator = "|";

        public CombinedString(String combined)
        {
            var parts = combined.Split(Separator);
            this.String2 = parts.Length > 1 ? parts[1] : String.Empty;
            this.String3 = parts.Length > 2 ? String.Join(Separator, parts.Skip(2)) : String.Empty;
        }

        public String String2 { get; }

        public String String3 { get; }
    }

    public class ActionString
    {
        private readonly String pluginName;
        private readonly String actionName;
        private readonly String actionParameter;

        public ActionString(String pluginName, String actionName, String actionParameter)
        {
            this.pluginName = pluginName;
            this.actionName = actionName;
            this.actionParameter = actionParameter;
        }

        public override String ToString() => String.Join(CombinedString.Separator, this.pluginName, this.actionName, this.actionParameter);
    }

    public class ActionStateChangedEventArgs : EventArgs
    {
        public ActionStateChangedEventArgs(Object source, String actionParameter, String actionName, Int32 state, String stateName)
        {
            this.ActionParameter = actionParameter;
            this.ActionName = actionName;
        }

        public String ActionParameter { get; }

        public String ActionName { get; }
    }

    public abstract class PluginDynamicFolder
    {
        public Plugin Plugin { get; set; }

        public String Name => this.GetType().Name;

        public String DisplayName { get; set; }

        public String GroupName { get; set; }

        public List<String> SupportedModes { get; private set; } = new List<String>();

        protected void SetSupportedModes(List<String> modes) => this.SupportedModes = modes;

        public virtual IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType) => Enumerable.Empty<String>();

        public virtual String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter;

        public virtual void RunCommand(String actionParameter)
        {
        }

        public virtual IEnumerable<String> GetWheelToolNames(DeviceType deviceType) => Enumerable.Empty<String>();

        protected String CreateCommandName(String actionParameter) => new ActionString(this.Plugin?.Name, this.Name, actionParameter).ToString();
    }
}
