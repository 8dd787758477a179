/*
 * Checks the Lightroom command folders: each "folder" command returns its entries
 * newline-separated, and pressing an entry sends Lua scripts built on the extensions-functions
 * module. Mask entries come from MasksJson, the mask data the session's Lightroom answers with,
 * where Sky, Person and Background are masks m1 to m3 with tools t1 to t4. RequestsOf gives the
 * requests one press sent, so an entry that matches nothing yields an empty list.
 */
namespace LightroomPlugin.Tests
{
    using System;

    using Xunit;

    public class FolderTests
    {
        private const String Functions = "require'LOC_ExtensionsFunctions'";

        [Fact]
        public void SelectMaskFolderListsLightroomsMasksAndSelectsOne()
        {
            using var session = new LightroomSession();
            Assert.Equal("Sky\nPerson\nBackground", session.Run("folder LightroomSelectMaskCommandFolder"));
            // Person is the second mask in MasksJson, so its press selects 'm2'; entries are
            // chosen by mask name and sent by id.
            Assert.Equal(new[] { "locSCRIPT T=" + Functions + " T:selectMask('m2')" }, session.RequestsOf("press LightroomSelectMaskCommandFolder Person"));
        }

        [Fact]
        public void MaskToolFoldersAddSubtractAndIntersectByToolName()
        {
            using var session = new LightroomSession();
            Assert.Equal(
                "Gradient\nBrush\nRadialGradient\nLuminance\nColor\nSubject\nSky\nBackground\nPeople\nObjects",
                session.Run("folder LightroomAddToMaskCommandFolder"));
            // Entry names map to Lightroom's own tool names, Gradient to 'linear_gradient' and
            // RadialGradient to 'radial_gradient'; an entry outside the list sends nothing.
            Assert.Equal(new[] { "locSCRIPT " + Functions + ":jointMask('linear_gradient')" }, session.RequestsOf("press LightroomAddToMaskCommandFolder Gradient"));
            Assert.Equal(new[] { "locSCRIPT " + Functions + ":jointMask('radial_gradient')" }, session.RequestsOf("press LightroomAddToMaskCommandFolder RadialGradient"));
            Assert.Empty(session.RequestsOf("press LightroomAddToMaskCommandFolder Unknown"));

            // Subtract and intersect offer the same ten entries as add and differ only in the
            // function they call.
            Assert.Equal(session.Run("folder LightroomAddToMaskCommandFolder"), session.Run("folder LightroomSubsctractMaskingCommandFolder"));
            Assert.Equal(new[] { "locSCRIPT " + Functions + ":subtractMask('sky_mask')" }, session.RequestsOf("press LightroomSubsctractMaskingCommandFolder Sky"));
            Assert.Empty(session.RequestsOf("press LightroomSubsctractMaskingCommandFolder Unknown"));

            Assert.Equal(session.Run("folder LightroomAddToMaskCommandFolder"), session.Run("folder LightroomIntersectMaskingCommandFolder"));
            Assert.Equal(new[] { "locSCRIPT J=" + Functions + ":intersectMask('color_range_mask')" }, session.RequestsOf("press LightroomIntersectMaskingCommandFolder Color"));
            Assert.Empty(session.RequestsOf("press LightroomIntersectMaskingCommandFolder Unknown"));
        }

        [Fact]
        public void SelectMaskToolFolderSelectsTheMaskThenTheTool()
        {
            using var session = new LightroomSession();
            Assert.Equal("Sky - Brush 1\nSky - Gradient 1\nPerson - People 1\nBackground - Brush 2", session.Run("folder LightroomSelectMaskingToolCommandFolder"));
            // An entry "mask - tool" sends two scripts in order, the mask's id and then the
            // tool's: Person - People 1 gives m2 and then t3; a tool paired with a mask it does
            // not belong to sends nothing.
            Assert.Equal(
                new[] { "locSCRIPT T=" + Functions + " T:selectMask('m2')", "locSCRIPT T=" + Functions + " T:setCurrentTool('t3')" },
                session.RequestsOf("press LightroomSelectMaskingToolCommandFolder Person - People 1"));
            Assert.Empty(session.RequestsOf("press LightroomSelectMaskingToolCommandFolder Person - Brush 1"));
        }

        [Fact]
        public void ActiveMaskToolFolderListsTheToolsOfTheCachedMask()
        {
            using var session = new LightroomSession();
            // Empty until both notifications have come; after them the folder lists the tools of
            // mask m1, Sky's Brush 1 and Gradient 1, and People 1, a tool of another mask, sends
            // nothing.
            Assert.Equal("", session.Run("folder LightroomSelectMaskingToolByActiveMaskCommandFolder"));

            session.Notify("exportpresetschanged", LightroomSession.MasksJson);
            session.Notify("flagfilterchanged", "m1");
            session.WaitFor(() => session.Run("folder LightroomSelectMaskingToolByActiveMaskCommandFolder") == "Brush 1\nGradient 1");
            Assert.Equal(new[] { "locSCRIPT T=" + Functions + " T:setCurrentTool('t2')" }, session.RequestsOf("press LightroomSelectMaskingToolByActiveMaskCommandFolder Gradient 1"));
            Assert.Empty(session.RequestsOf("press LightroomSelectMaskingToolByActiveMaskCommandFolder People 1"));
        }

        [Fact]
        public void ColorGradingFolderSetsTheViewOfEachWheel()
        {
            using var session = new LightroomSession();
            Assert.Equal("Shadows\nMidtones\nHighlights\nGlobal", session.Run("folder LightroomColorGradingCommandFolder"));
            // The pressed text goes into the script as given: the press uses "highlights" in lower
            // case although the list shows "Highlights".
            Assert.Equal(
                new[] { "locSCRIPT catalog:getTargetPhoto():getDevelopSettings().ColorGradingView='highlights'" },
                session.RequestsOf("press LightroomColorGradingCommandFolder highlights"));
        }
    }
}
