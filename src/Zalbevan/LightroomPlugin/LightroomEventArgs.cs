/*
 * Immutable event-argument types carrying a Lightroom module name, a develop tool name, or an
 * event name with its parameter; each stores its constructor arguments in readonly fields exposed
 * through getter-only properties.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;

    public class LightroomModuleChangedEventArgs : EventArgs
    {
        private readonly String _moduleName;

        public String ModuleName => this._moduleName;

        public LightroomModuleChangedEventArgs(String moduleName)
        {
            this._moduleName = moduleName;
        }

    }

    public class LightroomDevelopToolChangedEventArgs : EventArgs
    {
        private readonly String _toolName;

        public String ToolName => this._toolName;

        public LightroomDevelopToolChangedEventArgs(String toolName)
        {
            this._toolName = toolName;
        }
    }

    public class LightroomEventEventArgs : EventArgs
    {
        private readonly String _eventName;
        private readonly String _eventParameter;

        public String EventName => this._eventName;
        public String EventParameter => this._eventParameter;

        /// <summary>
        /// Both strings are stored exactly as passed, with no null or empty check, so either
        /// property may return null.
        /// </summary>
        public LightroomEventEventArgs(String eventName, String eventParameter)
        {
            this._eventName = eventName;
            this._eventParameter = eventParameter;
        }
    }
}
