// Stand-in for the Zalbevan host SDK: the base class that the device service loads a plug-in
// through, with its modes. The real SDK ships with the Zalbevan service and no registry serves it.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public enum PluginStatus
    {
        Normal,
        Warning,
        Error
    }

    public class PluginMode
    {
        public String Name { get; set; }

        public String DisplayName { get; set; }

        public List<PluginMode> SubModes { get; set; } = new List<PluginMode>();

        public Boolean HasName(String name) => this.Name.EqualsNoCase(name);

        public PluginMode GetSubMode(String name) => this.SubModes.FirstOrDefault(mode => mode.HasName(name));
    }

    public class PluginModes : List<PluginMode>
    {
        public PluginMode ByName(String name) => this.FirstOrDefault(mode => mode.HasName(name));
    }

    public abstract class Plugin
    {
        protected Plugin()
        {
            // The host reads the plug-in's modes from the data file that the plug-in assembly
            // carries as a resource named "Modes.json".
            var resourceName = this.Assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith("Modes.json"));
            if (resourceName != null)
            {
                using var reader = new StreamReader(this.Assembly.GetManifestResourceStream(resourceName));
                this.Modes = JsonHelpers.DeserializeAnyObject<PluginModes>(reader.ReadToEnd()) ?? this.Modes;
            }
        }

        public String Name => this.GetType().Name;

        public ClientApplication ClientApplication { get; set; }

        public LocalizationEngine Localization { get; } = new LocalizationEngine();

        public NativeGui NativeGui { get; } = new NativeGui();

        public Assembly Assembly => this.GetType().Assembly;

        public PluginModes Modes { get; } = new PluginModes();

        public PluginMode CurrentMode { get; private set; }

        public PluginMode CurrentSubMode { get; private set; }

        public PluginMode CurrentModeOrSubmode => this.CurrentSubMode ?? this.CurrentMode;

        public abstract void Load();

        public abstract void Unload();

        public virtual Boolean Install() => true;

        public virtual Boolean Uninstall() => true;

        public virtual Boolean UninstallAdmin() => true;

        public virtual void RunCommand(String commandName, String parameter)
        {
        }

        public void RunCommand(String commandName) => this.RunCommand(commandName, null);

        public virtual void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
        {
        }

        public virtual PluginActionParameter[] GetActionParameterValues(String actionName) => null;

        /// <summary>
        /// Finds the value by its name in the list that GetActionParameterValues returns.
        /// </summary>
        public virtual PluginActionParameter GetActionParameterValue(String actionName, String parameterValue) =>
            this.GetActionParameterValues(actionName)?.FirstOrDefault(parameter => parameter.Name == parameterValue);

        /// <summary>
        /// The host's entry point for value questions.
        /// </summary>
        public Boolean GetAdjustmentValue(String actionName, String actionParameter, out Double adjustmentValue, out String adjustmentValueString) =>
            this.TryGetAdjustmentValue(actionName, actionParameter, out adjustmentValue, out adjustmentValueString);

        protected virtual Boolean TryGetAdjustmentValue(String actionName, String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            adjustmentValue = Double.NaN;
            adjustmentValueString = null;
            return false;
        }

        public virtual Boolean SetCurrentMode(String modeName) => false;

        public PluginMode GetMode(String name) => this.Modes.ByName(name);

        public PluginMode GetSubMode(String modeName, String subModeName) => this.GetMode(modeName)?.GetSubMode(subModeName);

        protected void OnModeChanged(PluginMode mode, PluginMode subMode)
        {
            this.CurrentMode = mode;
            this.CurrentSubMode = subMode;
            Console.WriteLine($"[host] mode changed: {mode?.Name} / {subMode?.Name}");
        }

        protected void OnPluginStatusChanged(PluginStatus status, String message) =>
            Console.WriteLine($"[host] plug-in status: {status} {message}");

        protected void OnActionImageChanged(String actionName, String actionParameter) =>
            Console.WriteLine($"[host] action image changed: {actionName} {actionParameter}");

        protected void OnAdjustmentValueChanged(String actionName, String actionParameter) =>
            Console.WriteLine($"[host] adjustment value changed: {actionName}");

        protected void PluginActionsChanged(Boolean actionsChanged, Boolean imagesChanged) =>
            Console.WriteLine("[host] plug-in actions changed");

        public String GetPluginDataDirectory() => Path.Combine(Helpers.GetZalbevanDataDirectory(), "PluginData", this.Name);
    }
}
