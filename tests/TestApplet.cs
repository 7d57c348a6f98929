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

        /// <summary>
        /// The sessions that the library made for further devices, in order.
        /// </summary>
        public static readonly List<TestApplet> Sessions = new List<TestApplet>();

        public TestApplet()
        {
            AttachHandlers();
        }

        // Private, so the library must find it as it finds a public one.
        private TestApplet(ushort id)
            : base(id)
        {
            AttachHandlers();
            Sessions.Add(this);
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
