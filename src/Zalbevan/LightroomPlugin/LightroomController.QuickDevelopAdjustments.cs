/*
 * Builds cached parameter lists for the quick develop image and white balance actions, and sends
 * scripts that step a named develop setting of the target photo by an integer and show the new
 * value in a bezel. Each Get method fills its field on the first call and returns that same array
 * on later calls. The adjust methods use the parameter's name as the settings key, so names in
 * these lists must match setting names. QuickDevelopSetWhiteBalance writes a white balance string
 * directly. Every script is sent through SendScript without waiting for a reply.
 */
using System;
using System.Collections.Generic;

namespace Zalbevan.LightroomPlugin
{
    public partial class LightroomController : LightroomConnection
    {
        #region [Quick Develop adjust Image Parameters support]

        #region [QuickDevelopAdjustImageParameters]

        public PluginActionParameter[] GetQuickDevelopAdjustImageParameters()
        {
            if (this.quickDevelopAdjustImageParameters != null)
            {
                return this.quickDevelopAdjustImageParameters;
            }

            var quickDevelopAdjustImageParameters = new List<PluginActionParameter>();

            // Every entry goes into the AdjustImageParameter group, and each name doubles as its
            // display name.
            void AddNameParameter(String name, String prettyName) =>
                quickDevelopAdjustImageParameters.Add(new PluginActionParameter(name, prettyName, "AdjustImageParameter"));

            AddNameParameter("Highlights", "Highlights");
            AddNameParameter("Shadows", "Shadows");
            AddNameParameter("Texture", "Texture");
            AddNameParameter("Vibrance", "Vibrance");
            AddNameParameter("Whites", "Whites");
            AddNameParameter("Dehaze", "Dehaze");
            AddNameParameter("Clarity", "Clarity");
            AddNameParameter("Saturation", "Saturation");
            AddNameParameter("Blacks", "Blacks");
            AddNameParameter("Contrast", "Contrast");

            return this.quickDevelopAdjustImageParameters = quickDevelopAdjustImageParameters.ToArray();
        }

        public void QuickDevelopAdjustImage(String settingName, Int32 value)
        {
            // The value is added to the current setting, so a negative value steps it down:
            // Shadows with -5 sends d[s]=d[s]+-5, and the bezel shows Dev Shadows to the result.
            var script = $"local d=catalog:getTargetPhoto():getDevelopSettings() local s='{settingName}' d[s]=d[s]+{value} LrDialogs.showBezel(\"Dev \"..s..\" to \"..d[s],5) ";

            this.SendScript(script);
        }
        #endregion

        #region [QuickDevelopAdjustWhiteBalance]

        public PluginActionParameter[] GetQuickDevelopAdjustWhiteBalance()
        {
            if (this.quickDevelopAdjustWhiteBalance != null)
            {
                return this.quickDevelopAdjustWhiteBalance;
            }

            var quickDevelopAdjustWhiteBalance = new List<PluginActionParameter>();

            void AddNameParameter(String name, String prettyName) =>
                quickDevelopAdjustWhiteBalance.Add(new PluginActionParameter(name, prettyName, "LrcColorWhiteBalance"));

            AddNameParameter("Temperature", "Temperature");
            AddNameParameter("Tint", "Tint");

            return this.quickDevelopAdjustWhiteBalance = quickDevelopAdjustWhiteBalance.ToArray();
        }

        public void QuickDevelopAdjustWhiteBalance(String settingName, Int32 value)
        {
            // The sum is computed once into newvalue, and that same value is both written back and
            // shown in the bezel text.
            var script = $"local d=catalog:getTargetPhoto():getDevelopSettings() local s='{settingName}' local newvalue=d[s]+{value} " +
                          $" d[s]=newvalue LrDialogs.showBezel(\"mov \"..s..\" to \"..newvalue,5) ";
            this.SendScript(script);
        }

        public void QuickDevelopSetWhiteBalance(String value)
        {
            // The value is placed inside single quotes in the script.
            var script = "catalog:getTargetPhoto():getDevelopSettings().WhiteBalance='" + value + "'";
            this.SendScript(script);
        }
        #endregion
        #endregion [Quick Develop support]
    }
}
