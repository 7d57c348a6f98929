/*
 * Tests for Strike7Applet, run through TestApplet and the Device helpers: each test opens an
 * applet, drives it with device events through the native entry points, and checks either the
 * lines the device logged or the events TestApplet wrote down. The log file and the static
 * TestApplet.Sessions list are shared by every test, so each test clears the log first and finds
 * its sessions by counting from what the list already holds. OpenApplet must come before any
 * drawing or device event, because the applet id it yields is what every later call carries.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Strike7API.Tests
{
    public class AppletTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and keeps lines
        /// logged by earlier tests out of its assertions.
        /// </summary>
        public AppletTests()
        {
            Device.ClearLog();
        }

        /// <summary>
        /// An applet opened for device 4660 with a 1x1 icon, and the log emptied after it.
        /// </summary>
        private static TestApplet OpenApplet()
        {
            TestApplet applet = new TestApplet();
            applet.AddSupportedDevice(4660);
            Assert.True(applet.Open("Test", new Bitmap(1, 1)));
            // Clearing after Open drops the OpenApplet line, so a test's log holds only the calls
            // it makes itself.
            Device.ClearLog();
            return applet;
        }

        /// <summary>
        /// An applet opened and activated on endpoint 1.
        /// </summary>
        private static TestApplet ActiveApplet()
        {
            TestApplet applet = OpenApplet();
            // Endpoint 1 is the one every drawing test expects to see right after the applet id in
            // its log line.
            Device.Active((ushort)applet.Id, 1, 4660);
            return applet;
        }

        // *** OPEN AND CLOSE ***

        [Fact]
        public void Open_SendsTheNameTheIconAndTheSupportedDevices()
        {
            TestApplet applet = new TestApplet();
            applet.AddSupportedDevice(4660);
            applet.AddSupportedDevice(22136);
            Bitmap icon = new Bitmap(2, 1);
            icon.SetPixel(0, 0, Color.FromArgb(255, 16, 32, 48));
            icon.SetPixel(1, 0, Color.FromArgb(128, 1, 2, 3));

            Assert.True(applet.Open("Clock", icon));

            Assert.NotEqual(0, applet.Id);
            Assert.True(applet.IsOpen);
            // The line holds the name, the icon's width and height, each pixel as 8 hex ARGB
            // digits, then the supported ids in the order they were added; the second pixel keeps
            // its alpha of 128 as 80 beside its unchanged 01 02 03.
            Assert.Equal(new[] { "OpenApplet Clock 2 1 FF102030 80010203 4660 22136" }, Device.Log());
        }

        [Fact]
        public void Open_LoadsTheIconFromAFile()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "strike7-icon.png");
            TestImages.Pattern(2, 1).Save(fileName, ImageFormat.Png);
            TestApplet applet = new TestApplet();
            applet.AddSupportedDevice(4660);

            Assert.True(applet.Open("Clock", fileName));

            // Pattern(2, 1) makes pixel (0, 0) ARGB (255, 0, 0, 0) = FF000000 and pixel (1, 0)
            // ARGB (255, 1, 0, 10) = FF01000A, so the icon read back from the PNG must match
            // these.
            Assert.Equal(new[] { "OpenApplet Clock 2 1 FF000000 FF01000A 4660" }, Device.Log());
        }

        [Fact]
        public void Open_WithNoSupportedDevice_IsRefusedEachTime()
        {
            TestApplet applet = new TestApplet();
            TestApplet other = new TestApplet();

            Assert.False(applet.Open("Clock", new Bitmap(1, 1)));
            // A second applet is refused as well, so an earlier refused Open leaves nothing behind
            // that would let a later one succeed.
            Assert.False(other.Open("Clock", new Bitmap(1, 1)));
            Assert.False(applet.IsOpen);
        }

        [Fact]
        public void AddSupportedDevice_TakesEachIdOnce()
        {
            TestApplet applet = new TestApplet();

            Assert.True(applet.AddSupportedDevice(7));
            Assert.False(applet.AddSupportedDevice(7));
            applet.Open("Clock", new Bitmap(1, 1));

            // Id 7 appears once although it was added twice, and the fresh 1x1 bitmap's pixel is
            // sent as 00000000.
            Assert.Equal(new[] { "OpenApplet Clock 1 1 00000000 7" }, Device.Log());
        }

        [Fact]
        public void Close_ClosesTheAppletAndStopsItsDrawing()
        {
            TestApplet applet = OpenApplet();
            int id = applet.Id;

            applet.Close();
            applet.Fill(0, 0, 1, 1, Color.Red);

            Assert.False(applet.IsOpen);
            // The Fill after Close adds no line, so only the close line is logged.
            Assert.Equal(new[] { "CloseApplet " + id + " 65535" }, Device.Log());
        }

        [Fact]
        public void Close_ClosesTheSessionsToo()
        {
            TestApplet applet = ActiveApplet();
            Device.Active((ushort)applet.Id, 2, 22136);
            // The session for endpoint 2 is the newest entry in the static list, which also holds
            // sessions from earlier tests.
            TestApplet session = TestApplet.Sessions[TestApplet.Sessions.Count - 1];

            applet.Close();

            Assert.False(session.IsOpen);
        }

        // *** DRAWING ***

        [Fact]
        public void Draw_SendsTheSectionsPixelsRowByRow()
        {
            TestApplet applet = ActiveApplet();
            // 5 pixels a row, so the bitmap's stride is longer than the section's rows.
            Bitmap image = TestImages.Pattern(5, 3);
            // Read first: Mono's libgdiplus writes a locked section back at 0,0 when it is unlocked.
            string pixels = string.Join(" ", TestImages.Hex(image.GetPixel(1, 1)), TestImages.Hex(image.GetPixel(2, 1)),
                TestImages.Hex(image.GetPixel(1, 2)), TestImages.Hex(image.GetPixel(2, 2)));

            applet.Draw(new Point(10, 20), new Rectangle(1, 1, 2, 2), image);

            // The section starts at (1, 1), so the expected pixels are (1,1), (2,1), (1,2), (2,2),
            // in that order, sent after the target point 10 20 and the size 2 2.
            Assert.Equal(new[] { "AppletDraw " + applet.Id + " 1 10 20 2 2 " + pixels }, Device.Log());
        }

        [Fact]
        public void Fill_SendsTheAreaAndTheColourAsArgb()
        {
            TestApplet applet = ActiveApplet();

            applet.Fill(new Rectangle(1, 2, 3, 4), Color.FromArgb(128, 16, 32, 48));

            // The rectangle goes out as x y width height, and the colour's alpha of 128 stays as
            // the leading 80.
            Assert.Equal(new[] { "AppletFill " + applet.Id + " 1 1 2 3 4 80102030" }, Device.Log());
        }

        [Fact]
        public void DrawText_SendsThePositionSizeColourAndText()
        {
            TestApplet applet = ActiveApplet();

            applet.DrawText(new Point(5, 6), 12, Color.Red, "Grüße 12:00");

            // The text goes last and unchanged, spaces and non-ASCII letters included, which is
            // why Log reads the file as UTF-8.
            Assert.Equal(new[] { "AppletDrawText " + applet.Id + " 1 5 6 12 FFFF0000 Grüße 12:00" }, Device.Log());
        }

        [Fact]
        public void Scroll_SendsTheAreaAndTheSignedDistances()
        {
            TestApplet applet = ActiveApplet();

            applet.Scroll(new Rectangle(0, 10, 100, 50), new Size(-3, 4));

            // The horizontal distance stays negative in the line, not wrapped to an unsigned
            // value.
            Assert.Equal(new[] { "AppletScroll " + applet.Id + " 1 0 10 100 50 -3 4" }, Device.Log());
        }

        [Fact]
        public void UpdateScreen_UpdatesTheBoundDevice()
        {
            TestApplet applet = ActiveApplet();

            applet.UpdateScreen();

            Assert.Equal(new[] { "AppletUpdateScreen " + applet.Id + " 1" }, Device.Log());
        }

        // *** DEVICE EVENTS ***

        [Fact]
        public void Active_RaisesAppletActiveAndBindsTheEndpoint()
        {
            TestApplet applet = OpenApplet();

            Device.Active((ushort)applet.Id, 5, 4660);

            Assert.Equal(new[] { "Active 4660" }, applet.Events);
            Assert.Equal(5, applet.EndPointId);
            Assert.Equal(4660, applet.EndPointType);
        }

        [Fact]
        public void ActiveOnASecondDevice_MakesASessionForIt()
        {
            TestApplet applet = ActiveApplet();
            // Counted first because the static list keeps growing across tests.
            int sessions = TestApplet.Sessions.Count;

            Device.Active((ushort)applet.Id, 2, 22136);
            TestApplet session = TestApplet.Sessions[sessions];
            Device.Touch((ushort)applet.Id, 2, 30, 40, true);
            session.UpdateScreen();

            Assert.Equal(sessions + 1, TestApplet.Sessions.Count);
            Assert.Equal(2, session.EndPointId);
            Assert.Equal(22136, session.EndPointType);
            Assert.Equal(new[] { "Active 22136", "Touch 30 40 True" }, session.Events);
            Assert.Equal(new[] { "Active 4660" }, applet.Events);
            // The touch on endpoint 2 reaches only the session, and the session draws with the
            // applet's own id but its own endpoint 2; the device events themselves log nothing.
            Assert.Equal(new[] { "AppletUpdateScreen " + applet.Id + " 2" }, Device.Log());
        }

        [Fact]
        public void ActiveAgainOnADeviceWithASession_GoesToThatSession()
        {
            TestApplet applet = ActiveApplet();
            Device.Active((ushort)applet.Id, 2, 22136);
            int sessions = TestApplet.Sessions.Count;

            Device.Active((ushort)applet.Id, 2, 22136);

            Assert.Equal(sessions, TestApplet.Sessions.Count);
            // A second Active on endpoint 2 adds no session and goes to the existing one, which
            // now holds both events.
            Assert.Equal(new[] { "Active 22136", "Active 22136" }, TestApplet.Sessions[sessions - 1].Events);
        }

        [Fact]
        public void Touch_RaisesAppletTouch()
        {
            TestApplet applet = ActiveApplet();

            Device.Touch((ushort)applet.Id, 1, 30, 40, true);

            Assert.Equal(new[] { "Active 4660", "Touch 30 40 True" }, applet.Events);
        }

        [Fact]
        public void ResetAndInactive_RaiseTheirEvents()
        {
            TestApplet applet = ActiveApplet();

            Device.Reset((ushort)applet.Id, 1);
            Device.Inactive((ushort)applet.Id, 1);

            Assert.Equal(new[] { "Active 4660", "Reset", "Inactive" }, applet.Events);
        }

        [Fact]
        public void EventsOfAnEndpointWithNoSession_RaiseNothing()
        {
            TestApplet applet = ActiveApplet();

            Device.Touch((ushort)applet.Id, 2, 30, 40, true);
            Device.Reset((ushort)applet.Id, 2);
            Device.Inactive((ushort)applet.Id, 2);

            // Endpoint 2 was never activated, so no session exists for it; its events are dropped
            // and the applet on endpoint 1 records nothing new.
            Assert.Equal(new[] { "Active 4660" }, applet.Events);
        }
    }
}
