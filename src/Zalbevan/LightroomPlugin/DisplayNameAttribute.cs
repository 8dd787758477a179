namespace Zalbevan.LightroomPlugin
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Gives an enum member a display name; GetDisplayName returns it, or the member name when the
    /// member has none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(String displayName) => this.DisplayName = displayName;

        public String DisplayName { get; }
    }

    public static class DisplayNameExtensions
    {
        public static String GetDisplayName(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? value.ToString();
    }
}
