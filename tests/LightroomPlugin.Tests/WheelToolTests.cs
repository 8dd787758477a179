/*
 * Tests three wheel tools: a masking wheel, a white balance wheel and a zoom wheel. Each test
 * opens a tool with "wheel X" and feeds it encoder turns, touch gestures and Lightroom
 * notifications. It then checks the text form of the image drawn, the Lightroom script requests
 * and the host key output. Masks load from the session, and selections reach Lightroom as
 * setCurrentTool or selectMask requests ending in an id.
 */
namespace LightroomPlugin.Tests
{
    using System;
    using System.Linq;

    using Xunit;

    public class WheelToolTests
    {
        /// <summary>
        /// The id is appended after this prefix, then "')"; an empty id selects no mask.
        /// </summary>
        private const String SelectMask = "locSCRIPT T=require'LOC_ExtensionsFunctions' T:selectMask('";
        private const String SelectTool = "locSCRIPT T=require'LOC_ExtensionsFunctions' T:setCurrentTool('";

        /// <summary>
        /// Returns the highlighted entry, drawn at y 271. It takes the last such line, the most
        /// recent one drawn.
        /// </summary>
        private static String Centre(String image) => image.Split('\n').Last(line => line.Contains(" at 0,271 "));

        [Fact]
        public void MaskingWheelDrawsMasksMovesAndSelectsThem()
        {
            using var session = new LightroomSession();

            // A stop before the timer commits leaves the next start's encoder able to commit.
            session.Run("wheel MaskingWheelTool");
            session.Run("encoder 1");
            session.Run("stop");
            var image = session.Run("wheel MaskingWheelTool");
            // Entries shrink and fade with distance from the highlight: size 40, 30, 20 and alpha
            // 255, 180, 100.
            Assert.Contains("text \"Sky\" at 0,271 662x120 rgba(255,255,255,255) size 40", image);
            Assert.Contains("text \"Person\" at 0,401 662x100 rgba(255,255,255,180) size 30", image);
            Assert.Contains("text \"Background\" at 0,511 662x100 rgba(255,255,255,100) size 20", image);

            // The encoder moves the highlight; the timer then selects the mask.
            var start = session.AllRequests.Count;
            // The turn moves from Sky (m1) to Person (m2). The select request comes only after the
            // timer, so the test waits from start.
            Assert.Contains("\"Person\"", Centre(session.Run("encoder 1")));
            session.WaitForRequest(SelectMask + "m2')", start);

            // A vertical swipe moves and selects at once.
            Assert.Equal(new[] { SelectMask + "m1')" }, session.RequestsOf("touch VerticalSwipe 0 0 0 10"));
            // RequestsOf returns requests, so the redrawn image is read from the tool's LastImage.
            Assert.Contains("\"Sky\"", Centre(session.Host.WheelTools.Single(tool => tool.Name == "Lightroom Wheel Tool").LastImage.ToString()));

            // Lightroom's mask notifications reload the list.
            session.Notify("exportpresetschanged", "[{\"Id\":\"m9\",\"Name\":\"Fresh\",\"Tools\":[]}]");
            // The reload is asynchronous; the wheel shows Fresh once it arrives.
            session.WaitFor(() => session.Host.WheelTools.Single(tool => tool.Name == "Lightroom Wheel Tool").LastImage.ToString().Contains("\"Fresh\""));
            session.Run("stop");
        }

        [Fact]
        public void MaskingWheelStopsAtTheEndsAndSwipesThroughItsModesInOrder()
        {
            using var session = new LightroomSession();
            session.Run("wheel MaskingWheelTool");

            // Masks known, none cached: a left swipe reaches the tools without selecting one.
            Assert.Empty(session.RequestsOf("touch HorizontalSwipe 0 0 -10 0"));
            // The right swipe from the tools returns to none and sends an empty id.
            Assert.Equal(new[] { SelectMask + "')" }, session.RequestsOf("touch HorizontalSwipe 0 0 10 0"));

            session.Run("encoder 1");
            var last = session.Run("encoder 1");
            Assert.Contains("\"Background\"", Centre(last));
            // At the last mask a further turn leaves the image unchanged.
            Assert.Equal(last, session.Run("encoder 1"));
            // Swiping at the end still names only m3.
            Assert.DoesNotContain(session.RequestsOf("touch VerticalSwipe 0 0 0 -10"), request => !request.Contains("m3'"));

            session.Notify("flagfilterchanged", "m1");
            // Tap redraws, so each retry shows whether the m1 notification has moved the highlight
            // to Sky.
            session.WaitFor(() => Centre(session.Run("touch Tap 0 0 0 0")).Contains("\"Sky\""));

            // None, Masks and MaskTools: a left swipe moves toward the tools, a right one toward none.
            Assert.Equal(new[] { SelectTool + "t1')" }, session.RequestsOf("touch HorizontalSwipe 0 0 -10 0"));
            Assert.Contains("\"Brush 1\"", Centre(session.Run("touch Tap 0 0 0 0")));
            // Beyond the tools a left swipe does nothing.
            Assert.Empty(session.RequestsOf("touch HorizontalSwipe 0 0 -10 0"));
            // Returning from the tools reselects the cached mask m1.
            Assert.Equal(new[] { SelectMask + "m1')" }, session.RequestsOf("touch HorizontalSwipe 0 0 10 0"));
            Assert.Equal(new[] { SelectMask + "')" }, session.RequestsOf("touch HorizontalSwipe 0 0 10 0"));
            // The none state draws its centre entry at size 26.
            Assert.Contains("size 26", Centre(session.Run("touch Tap 0 0 0 0")));
            // Beyond none a right swipe does nothing.
            Assert.Empty(session.RequestsOf("touch HorizontalSwipe 0 0 10 0"));
            Assert.Equal(new[] { SelectMask + "m1')" }, session.RequestsOf("touch HorizontalSwipe 0 0 -10 0"));
        }

        [Fact]
        public void WhiteBalanceWheelPicksDragsAndAdjusts()
        {
            using var session = new LightroomSession();
            Assert.Equal("image Icons.zalbevanct.lightroom-wheeltool-white_balance.png (68 bytes)", session.Run("wheel WheelToolWhiteBalance"));
            const String balance = "locSCRIPT catalog:getTargetPhoto():getDevelopSettings().WhiteBalance=";
            // A press at the centre, 331,331, sends Auto and then As Shot.
            Assert.Equal(new[] { balance + "'Auto'", balance + "'As Shot'" }, session.RequestsOf("touch Press 331 331 0 0"));

            Assert.Contains("locSCRIPT mov.Temperature to 200 before-only", session.RequestsOf("touch Hold 0 0 13 0"));
            Assert.Contains("locSCRIPT set.Tint to 200 before-only", session.RequestsOf("touch Hold 0 0 0 -12"));
            // A diagonal hold moves nothing away from 0.
            Assert.DoesNotContain(session.RequestsOf("touch Hold 0 0 6 -6"), request => request.Contains(" to ") && !request.Contains(" to 0 "));
            Assert.Contains("locSCRIPT set.Saturation to 100 before-only", session.RequestsOf("encoder 1"));
            // The fn modifier switches the encoder from Saturation to Contrast.
            Assert.Contains("locSCRIPT set.Contrast to -100 before-only", session.RequestsOf("encoder -1 fn"));
        }

        [Fact]
        public void WhiteBalanceWheelPressesOutsideTheCentreByAngle()
        {
            using var session = new LightroomSession();
            session.Run("wheel WheelToolWhiteBalance");
            // Returns the one request a press sends.
            String Press(Int32 x, Int32 y) => session.RequestsOf($"touch Press {x} {y} 0 0").Single();

            // Angles are measured from the +y direction: 0, 90, 180, 270 and about 317 degrees.
            Assert.EndsWith("'As Shot'", Press(331, 800));
            Assert.EndsWith("'As Shot'", Press(800, 331));
            Assert.EndsWith("'Auto'", Press(331, -200));
            Assert.EndsWith("'Auto'", Press(-200, 331));
            // Offset from the centre 331,331 is -431,469, and atan2(-431, 469) is about -42.6
            // degrees, that is 317.4. Like 0 and 90 it gives As Shot, while 180 and 270 give Auto.
            Assert.EndsWith("'As Shot'", Press(-100, 800));
        }

        [Fact]
        public void ZoomWheelSendsShortcutsAndZooms()
        {
            using var session = new LightroomSession();
            Assert.Equal("image Icons.zalbevanct.lightroom-wheeltool-zoom.png (68 bytes)", session.Run("wheel WheelToolZoom"));
            // Horizontal holds send zoom shortcuts, vertical flicks send TAB or GRAVE, and a tap
            // sends no keys.
            Assert.Contains("[host] keys: Shift+MINUS", session.OutputOf("touch Hold 0 0 -5 0"));
            Assert.Contains("[host] keys: Shift+EQUAL", session.OutputOf("touch Hold 0 0 5 0"));
            Assert.Contains("[host] keys: Shift+TAB", session.OutputOf("touch Flick 0 0 0 -5"));
            Assert.Contains("[host] keys: Shift+GRAVE", session.OutputOf("touch Flick 0 0 0 5"));
            Assert.DoesNotContain("keys", session.OutputOf("touch Tap 0 0 0 0"));

            // A turn of 2 still yields a single zoomin request.
            Assert.Equal(new[] { "locSCRIPT zoomin" }, session.RequestsOf("encoder 2"));
            Assert.Equal(new[] { "locSCRIPT zoomout" }, session.RequestsOf("encoder -1"));
            // With fn, a turn zooms to one instead of zooming in.
            Assert.Equal(new[] { "locSCRIPT zoomone" }, session.RequestsOf("encoder 1 fn"));
        }
    }
}
