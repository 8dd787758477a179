/*
 * Sends rating, colour label, rotation and filter scripts for the target photo through SendScript
 * without waiting for a reply. A private ratingMode, flipped by ToggleRatingMode, decides whether
 * SetRating and ClearRating write a star rating or a colour label. It also decides which criterion
 * RatingFilter searches on, unless filterByColor forces the label.
 */
using System;

namespace Zalbevan.LightroomPlugin
{
    public partial class LightroomController : LightroomConnection
    {
        #region [Rating support]

        public void RotateLeftOrRight(Boolean rotateLeft)
        {
            // rotateLeft passes -90 and otherwise 90.
            var rotation = rotateLeft ? "-90" : "90";
            var script = $"local photo = catalog:getTargetPhoto() photo:rotateLeft({rotation})";
            this.SendScript(script);
        }

        public void ToggleRatingMode()
        {
            // Flips between the two modes and shows the new mode's name in a bezel with a delay of
            // 2.
            this.ratingMode = this.ratingMode == RatingMode.Stars ? RatingMode.Colors : RatingMode.Stars;
            this.ShowBezel(this.ratingMode == RatingMode.Stars ? "Stars" : "Colors", 2);
        }

        /// <summary>
        /// Goes through SetRating, so in colour mode this clears the label with nil.
        /// </summary>
        public void ClearRating() => this.SetRating('0');

        public void SetRatingStar(Char rating)
        {
            // The character is written as a bare number literal, so '3' sends
            // setRawMetadata('rating', 3).
            var script = $"local photo = catalog:getTargetPhoto() photo:setRawMetadata('rating', {rating})";
            this.SendScript(script);
        }

        public void SetRatingColor(Char rating)
        {
            var colorRating = new String[] { "nil", "'red'", "'yellow'", "'green'", "'blue'", "'purple'" };
            // rating - '0' indexes the array, so only '0' to '5' are valid; any other character
            // throws. '0' gives nil, which clears the label.
            var script = $"local photo = catalog:getTargetPhoto() photo:setRawMetadata('colorNameForLabel', {colorRating[rating - '0']})";
            this.SendScript(script);
        }

        public void SetRating(Char rating)
        {
            if (this.ratingMode == RatingMode.Stars)
            {
                this.SetRatingStar(rating);
                return;
            }
            this.SetRatingColor(rating);
        }

        public void RatingFilter(Char rating, Boolean filterByColor = false)
        {
            // Star mode searches on rating and colour mode on labelColor, and filterByColor forces
            // labelColor in either mode.
            var ratingMode = this.ratingMode == RatingMode.Stars ? "rating" : "labelColor";
            if (filterByColor)
            {
                ratingMode = "labelColor";
            }

            // rating goes in unquoted as the search value, and the doubled braces become single
            // Lua table braces.
            var script = $"local c = catalog local n = c:findPhotos{{searchDesc={{criteria ='{ratingMode}', operation ='==',value={rating}}},combine='intersect'}}";
            this.SendScript(script);
        }

        public void ResetFiltering()
        {
            var script = "catalog:getMultipleSelectedOrAllPhotos() local n = catalog:findPhotos()";
            this.SendScript(script);
        }
        #endregion
    }
}
