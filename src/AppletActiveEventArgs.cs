using System;

namespace Strike7API
{
    /// <summary>
    /// Contains arguments from the Applet Active Event.
    /// This is returned in AppletActiveEventHandler events. See Strike7Applet.AppletActive event.
    /// </summary>
    public class AppletActiveEventArgs : EventArgs
    {
        /// <summary>
        /// The product ID of the device that activated the applet.
        /// </summary>
        private long m_endPointType;

        /// <summary>
        /// Create a new AppletActivateEventArgs using the specified endpoint type.
        /// </summary>
        /// <param name="endPointType">The device endpoint type (product id).</param>
        public AppletActiveEventArgs(long endPointType)
        {
            // Stored as is.
            m_endPointType = endPointType;
        }

        /// <summary>
        /// The value comes from the native uint, widened to long.
        /// </summary>
        public long EndPointType
        {
            get
            {
                return m_endPointType;
            }
        }
    }
}
