using System.Collections.Concurrent;

namespace Zalbevan.LightroomPlugin
{
    public partial class LightroomController : LightroomConnection
    {
        #region [Quick Develop actions support]

        public void DeselectOtherPhotos()
        {
            // Leaves only the target photo selected.
            var script = "catalog:setSelectedPhotos(catalog:getTargetPhoto(), {})";
            this.SendScript(script);
        }

        /// <summary>
        /// Clears the target collection first, so the nil check that follows always sees the
        /// cleared state.
        /// </summary>
        public void ToggleQuickCollection() => this.SendScript("catalog:clearTargetCollection() if catalog:getTargetCollection() == nil then catalog:setTargetCollection( 'com.adobe.ColorTemperature' ) else catalog:setTargetCollection( nil ) end");

        #endregion
    }
}
