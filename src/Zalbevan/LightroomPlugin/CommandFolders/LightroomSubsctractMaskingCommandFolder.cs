namespace Zalbevan.LightroomPlugin.CommandFolders
{
    /// <summary>
    /// Folder listing one button per mask tool; pressing one subtracts that tool from the current
    /// mask.
    /// </summary>
    public class LightroomSubsctractMaskingCommandFolder : Zalbevan.PluginDynamicFolder
    {
        private Zalbevan.LightroomPlugin.LightroomPlugin LightroomPlugin()
        {

            return base.Plugin as Zalbevan.LightroomPlugin.LightroomPlugin;
        }

        public LightroomSubsctractMaskingCommandFolder()
        {
            this.SetSupportedModes(new List<String> { ActionNames.SUBTRACT_FROM_MASK });

            // Falls back to fixed English names when Plugin or its localization is not yet set.
            var localization = base.Plugin?.Localization;
            if (localization != null)
            {
                this.DisplayName = localization.GetString("Subtract from Mask");
                this.GroupName = localization.GetString("Masking");
            }
            else
            {
                this.DisplayName = "Subtract from Mask";
                this.GroupName = "Masking";
            }
        }

        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
        {
            var list = new List<String>();
            // Each dictionary key is listed; SubtractFromMask maps the key back to the internal
            // tool name.
            foreach (var pair in this.LightroomPlugin().Controller.GetLocalizedMaskToolsNames())
            {
                list.Add(this.CreateCommandName(pair.Key));
            }
            return list;
        }

        public override String GetCommandDisplayName(String commandParameter, PluginImageSize imageSize) => commandParameter;

        public override void RunCommand(string actionParameter) => this.SubtractFromMask(actionParameter);

        private void SubtractFromMask(String localizedName)
        {
            // Lookup misses are ignored, so stale buttons send no command.
            if (this.LightroomPlugin().Controller.GetLocalizedMaskToolsNames().TryGetValue(localizedName, out String name))
            {
                base.Plugin.RunCommand(ActionNames.SUBTRACT_FROM_MASK, name);
            }
        }

        public override IEnumerable<String> GetWheelToolNames(DeviceType deviceType) =>
            new String[] { RegisteredPlugins.LIGHTROOM_WHEEL_SUBTRACT_FROM_MASK_TOOL };

    }
}
