using System.Collections.Generic;

namespace Strike7API.Tests
{
    /// <summary>
    /// An applet of the tests' own, which writes down the events it receives.
    /// </summary>
    internal class TestApplet : Strike7Applet
    {
        /// <summary>
        /// The events received, in order, e.g. "Active 4660" or "Touch 3 4 True".
        /// </summary>
        public readonly List<string> Events = new List<string>();

        public TestApplet()
        {
            AttachHandlers();
        }

        private void AttachHandlers()
        {
            AppletActive += (sender, e) => Events.Add("Active " + e.EndPointType);
            AppletTouch += (sender, e) => Events.Add("Touch " + e.X + " " + e.Y + " " + e.Pressed);
            AppletReset += (sender, e) => Events.Add("Reset");
            AppletInactive += (sender, e) => Events.Add("Inactive");
        }
    }
}
