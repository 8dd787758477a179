/*
 * Shows each localized mask tool name from the plugin controller as a button in the Add to Mask
 * folder. On a press, the pressed name is looked up in the same dictionary to get the controller's
 * tool name, and the add-to-mask action runs with that name. The folder and group titles are
 * localized when the base plugin has localization at construction; otherwise the English literals
 * are used.
 */
namespace Zalbevan.LightroomPlugin.CommandFolders
{

    public class LightroomAddToMaskCommandFolder : Zalbevan.PluginDynamicFolder
    {
        /// <summary>
        /// Casts with as, so this returns null when the base plugin is some other type.
        /// </summary>
        private Zalbevan.LightroomPlugin.LightroomPlugin LightroomPlugin()
        {

            return base.Plugin as Zalbevan.LightroomPlugin.LightroomPlugin;
        }

        public LightroomAddToMaskCommandFolder()
        {
            this.SetSupportedModes(new List<String> { ActionNames.ADD_TO_MASK });

            // The null-conditional covers a Plugin that is not yet set while constructing; in that
            // case the literal names below are used.
            var localization = base.Plugin?.Localization;
            if (localization != null)
            {
                this.DisplayName = localization.GetString("Add to Mask");
                this.GroupName = localization.GetString("Masking");
            }
            else
            {
                this.DisplayName = "Add to Mask";
                this.GroupName = "Masking";
            }
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var list = new List<String>();
            // Buttons carry the dictionary keys, which are the localized names, so the pressed
            // parameter matches a key in AddToMask.
            foreach (var pair in this.LightroomPlugin().Controller.GetLocalizedMaskToolsNames())
            {
                list.Add(this.CreateCommandName(pair.Key));
            }
            return list;
        }

        public override String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter;

        public override void RunCommand(string actionParameter) => this.AddToMask(actionParameter);

        private void AddToMask(String localizedName)
        {
            // The dictionary is fetched again at press time, so a name that is no longer among its
            // keys does nothing.
            if (this.LightroomPlugin().Controller.GetLocalizedMaskToolsNames().TryGetValue(localizedName, out String name))
            {
                base.Plugin.RunCommand(ActionNames.ADD_TO_MASK, name);
            }
        }

        public override IEnumerable<String> GetWheelToolNames(DeviceType deviceType) =>
            new String[] { RegisteredPlugins.LIGHTROOM_WHEEL_ADD_TO_MASK_TOOL };
    }
}
