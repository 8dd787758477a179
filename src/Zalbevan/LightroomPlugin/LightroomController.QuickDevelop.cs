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
        /// Sets the target collection when none is set, and clears it otherwise.
        /// </summary>
        public void ToggleQuickCollection() => this.SendScript("if catalog:getTargetCollection() == nil then catalog:setTargetCollection( 'com.adobe.ColorTemperature' ) else catalog:setTargetCollection( nil ) end");

        #endregion
    }
}
