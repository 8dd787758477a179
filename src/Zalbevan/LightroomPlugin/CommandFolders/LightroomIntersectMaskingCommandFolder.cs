/*
 * Shows each localized mask tool name from the controller as a button in the Intersect Mask
 * folder. On a press, the name is mapped back through the same dictionary to the controller's tool
 * name, and the intersect-mask action runs with it. The folder and group titles use localization
 * when the base plugin offers it at construction, and English literals otherwise.
 */
namespace Zalbevan.LightroomPlugin.CommandFolders
{
    public class LightroomIntersectMaskingCommandFolder : Zalbevan.PluginDynamicFolder
    {
        /// <summary>
        /// Casts with as, so this returns null when the base plugin is not a LightroomPlugin.
        /// </summary>
        private Zalbevan.LightroomPlugin.LightroomPlugin LightroomPlugin()
        {
            return base.Plugin as Zalbevan.LightroomPlugin.LightroomPlugin;
        }

        public LightroomIntersectMaskingCommandFolder()
        {
            this.SetSupportedModes(new List<String> { ActionNames.INTERSECT_MASK });

            // The null-conditional covers a Plugin not yet set during construction, which falls
            // through to the literals below.
            var localization = base.Plugin?.Localization;
            if (localization != null)
            {
                this.DisplayName = localization.GetString("Intersect Mask");
                this.GroupName = localization.GetString("Masking");
            }
            else
            {
                this.DisplayName = "Intersect Mask";
                this.GroupName = "Masking";
            }
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var list = new List<String>();
            // Keys are the localized names, so each button parameter can later be looked up as a
            // key in IntersectMasking.
            foreach (var pair in this.LightroomPlugin().Controller.GetLocalizedMaskToolsNames())
            {
                list.Add(this.CreateCommandName(pair.Key));
            }
            return list;
        }

        public override String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter;

        public override void RunCommand(String actionParameter) => this.IntersectMasking(actionParameter);

        private void IntersectMasking(String localizedName)
        {
            // The dictionary is read again on each press; a name missing from it is ignored and no
            // command runs.
            if (this.LightroomPlugin().Controller.GetLocalizedMaskToolsNames().TryGetValue(localizedName, out String name))
            {
                base.Plugin.RunCommand(ActionNames.INTERSECT_MASK, name);
            }
        }

        public override IEnumerable<String> GetWheelToolNames(DeviceType deviceType) =>
            new String[] { RegisteredPlugins.LIGHTROOM_WHEEL_INTERSECT_MASK_TOOL };
    }
}
