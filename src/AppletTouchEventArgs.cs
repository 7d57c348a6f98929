using System;

namespace Strike7API
{
    /// <summary>
    /// Constains arguments for the Applet Touch event.
    /// This is returned in AppletTouchEventHandler events. See Strike7Applet.AppletTouch event.
    /// </summary>
    public class AppletTouchEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new AppletTouchEventArgs using the specified parameters.
        /// </summary>
        /// <param name="x">X-axis the touch occured.</param>
        /// <param name="y">Y-axis the touch occured.</param>
        /// <param name="pressed">Whether the user's finger was pressed or released.</param>
        public AppletTouchEventArgs(int x, int y, bool pressed)
        {
            // X and Y are screen pixels sent by the device.
            X = x;
            Y = y;
            // True on press, false on release.
            Pressed = pressed;
        }

        // X-axis the touch event occured.
        public int X { get; private set; }

        // Y-axis the touch event occured.
        public int Y { get; private set; }

        // Whether the user's finger was pressed or released.
        public bool Pressed { get; private set; }
    }
}
