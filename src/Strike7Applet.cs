using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Strike7API
{
    /// <summary>
    /// Provide a base class for Strike7 Applets.
    /// Derive from this class to create a Strike7 Applet.
    /// To create an Applet, create an instance of the derived class and call 
    /// Open() to start the Applet.
    /// </summary>
    public class Strike7Applet
    {
        /// <summary>
        /// Zero means not open; a spawned session carries the parent's ID, so several Strike7Applet
        /// objects can share one value.
        /// </summary>
        public int Id
        {
            get
            {
                return m_id;
            }
        }

        /// <summary>
        /// 0xFFFF until the first OnAppletActive call binds this object to a device; after that it
        /// never changes.
        /// </summary>
        public int EndPointId
        {
            get
            {
                return m_endPointId;
            }
        }

        /// <summary>
        /// The type (product ID) of the device this object is bound to, set by its activations;
        /// 0 until the first.
        /// </summary>
        public long EndPointType
        {
            get
            {
                return m_endPointType;
            }
        }

        /// <summary>
        /// True after a successful Open or for a spawned session, false again after Close.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return m_id != 0;
            }
        }

        /// <summary>
        /// Event handler for when the applet is active on a device
        /// </summary>
        public event EventHandler<AppletActiveEventArgs> AppletActive;
        /// <summary>
        /// Event handler for when the applet is inactive/closed on a device
        /// </summary>
        public event EventHandler AppletInactive;
        /// <summary>
        /// Event handler for when the applet is reset on a device
        /// </summary>
        public event EventHandler AppletReset;
        /// <summary>
        /// Event handler for when the screen is touch on a device running the applet
        /// </summary>
        public event EventHandler<AppletTouchEventArgs> AppletTouch;
                
        // List of all supported device (product) IDs
        // Must have list of supported devices before calling OpenApplet()
        private List<long> m_supportedDevices = new List<long>();

        // Unique Strike7 ID for  Applet
        // This is assigned when calling OpenApplet()
        private ushort m_id = 0;

        // ID provided by Strike7 Server which represents the users handset.
        // Will be 0xFFFF if no handset is connected.
        private ushort m_endPointId = 0xFFFF;

        // Type of handset connected
        // Type will be 0 if no proper handset is connected.
        private long m_endPointType = 0;
        
        // Monitors all active sessions belonging to this applet.
        private Dictionary<int, Strike7Applet> m_sessions = new Dictionary<int, Strike7Applet>();

        /// <summary>
        /// Primary constructor for Strike7 Applet class.
        /// This type of constructor is used to create an Applet.
        /// You will need one instance of the Applet derived class at the start of your program.
        /// </summary>
        public Strike7Applet()
        {
        }

        /// <summary>
        /// Protected constructor which is used to create a new sessions for a specific device.
        /// This should only be called when a second device is connected and assigned a new sessions ID from the Strike7 Server.
        /// </summary>
        /// <param name="id">The ID of the Applet being spawned.</param>
        protected Strike7Applet(ushort id)
        {
            // A spawned session is built already open with the parent's applet ID, so its drawing
            // calls pass the m_id check and reach the shared applet on its own endpoint.
            m_id = id;
        }

        /// <summary>
        /// Add a supported device (product) ID.
        /// </summary>
        /// <param name="deviceType">Device (product) ID to support.</param>
        /// <returns>Returns true if support was added or false if it has already been added.</returns>
        public bool AddSupportedDevice(long deviceType)
        {
            // Duplicates are ignored so the list handed to OpenApplet holds each product ID once;
            // call this before Open, as later additions are not sent.
            bool ret = false;
            if (!m_supportedDevices.Contains(deviceType))
            {
                ret = true;
                m_supportedDevices.Add(deviceType);
            }
            return ret;
        }
        
        /// <summary>
        /// Open this applet on the Strike 7 server, making it visible to all users.
        /// If this method succeeds then you should be able to see your Applet's icon and text on the device.
        /// </summary>
        /// <param name="name">The text that will be displayed on the device under the Applet's icon.</param>
        /// <param name="image">The Image object representing the Applet's icon.</param>
        /// <returns>Returns true of the Applet was created and opened successfully, otherwise returns false.</returns>
        public virtual bool Open(string name, Bitmap image)
        {
            // A zero ID means the server refused the applet, and every drawing call then returns
            // early because of the m_id check.
            m_id = Strike7API.Api.OpenApplet(this, name, image, m_supportedDevices.ToArray());
            return m_id != 0;
        }
        
        /// <summary>
        /// Open this applet on the Strike 7 server, making it visible to all users.
        /// If this method succeeds then you should be able to see your Applet's icon and text on the device.
        /// </summary>
        /// <param name="name">The text that will be displayed on the device under the Applet's icon.</param>
        /// <param name="fileName">The filename (directory optional) to load for the icon.</param>
        /// <returns>Returns true of the Applet was created and opened successfully, otherwise returns false.</returns>
        public virtual bool Open(string name, string fileName)
        {
            // The Bitmap is created here and not disposed by this method.
            return Open(name, new Bitmap(fileName));
        }
        
        /// <summary>
        /// Close the applet, removing it from the Strike7 server.
        /// All resources uses by this applet been released and the applet effectively removed.
        /// This also clsoes all sessions associated with this applet.
        /// </summary>
        public virtual void Close()
        {
            // Only close this applet if it hasn't already been closed
            if (m_id == 0) return;

            // Close the applet
            Strike7API.Api.CloseApplet(m_id, m_endPointId);

            // Reset the applet ID
            m_id = 0;

            // Close all related spawned applets.
            foreach (Strike7Applet applet in m_sessions.Values)
                applet.Close();
        }

        /// <summary>
        /// Update the screen of the device running this applet.
        /// Should not use too often as this will constantly update the user's screen.
        /// </summary>
        public virtual void UpdateScreen()
        {
            // Every drawing method returns early while closed, so calls before Open or after Close
            // do nothing and never throw.
            if (m_id == 0) return;

            // Sends the frame buffer for this applet to the one device in m_endPointId; each
            // session pushes its own screen.
            Strike7API.Api.UpdateScreen(m_id, m_endPointId);
        }

        /// <summary>
        /// Scroll the screen in any direction.
        /// </summary>
        /// <param name="fromX">X-axis to scroll from.</param>
        /// <param name="fromY">Y-axis to scroll from.</param>
        /// <param name="width">Width of the area to scoll.</param>
        /// <param name="height">Height of the area to scoll.</param>
        /// <param name="distanceX">The number of pixels to scroll left or right.</param>
        /// <param name="distanceY">The numberof pixels to scoll up or down.</param>
        public virtual void Scroll(int fromX, int fromY, int width, int height, int distanceX, int distanceY)
        {
            // Unlike the others below, every coordinate here goes out unsigned, so a negative
            // position or size wraps to a large value, e.g. -1 becomes 4294967295; only the
            // distances keep their sign.
            if (m_id == 0) return;

            // Negative distanceX scrolls left and negative distanceY scrolls up, positive values
            // go right and down.
            Strike7API.Api.Scroll(m_id, m_endPointId, (uint)fromX, (uint)fromY, (uint)width, (uint)height, distanceX, distanceY);
        }

        /// <summary>
        /// Scroll the screen in any direction.
        /// </summary>
        /// <param name="from">Point to start scrolling from.</param>
        /// <param name="size">Area of the screen to scroll.</param>
        /// <param name="distance">The number of pixals to scroll in the X and Y axis.</param>
        public virtual void Scroll(Point from, Size size, Size distance)
        {
            // The Size holding distance is used only as a signed X/Y pair, not as a true size.
            Scroll(from.X, from.Y, size.Width, size.Height, distance.Width, distance.Height);
        }

        /// <summary>
        /// Scroll the screen in any direction.
        /// </summary>
        /// <param name="rectangle">Represents the screen area to scroll.</param>
        /// <param name="distance">The number of pixals to scroll in the X and Y axis.</param>
        public virtual void Scroll(Rectangle rectangle, Size distance)
        {
            // The rectangle gives the area; distance is applied separately and may be negative.
            Scroll(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, distance.Width, distance.Height);
        }

        /// <summary>
        /// Draw a portion of an image to the applets frame buffer.
        /// Only this applet, or one of the spawned sessions from this applet will be updated.
        /// </summary>
        /// <param name="x">X-axis where the section of the image will be drawn.</param>
        /// <param name="y">Y-axis where the section of the image will be drawn.</param>
        /// <param name="fromX">X-axis to start taking the section of the image from.</param>
        /// <param name="fromY">Y-axis to start taking the section of the image from.</param>
        /// <param name="width">Width of the area to take the image from.</param>
        /// <param name="height">Height of the area to take the image from.</param>
        /// <param name="image">The image to take the section from.</param>
        public virtual void Draw(int x, int y, int fromX, int fromY, int width, int height, Bitmap image)
        {
            // Only width and height are cast to uint; x, y, fromX and fromY stay signed.
            if (m_id == 0) return;

            // The source section must lie inside the image, since LockBits on it throws when it
            // does not.
            Strike7API.Api.Draw(m_id, m_endPointId, x, y, fromX, fromY, (uint)width, (uint)height, image);
        }

        /// <summary>
        /// Draw an image to the applets frame buffer.
        /// Only this applet, or one of the spawned sessions from this applet will be updated.
        /// </summary>
        /// <param name="x">X-axis where the image will be drawn.</param>
        /// <param name="y">Y-axis where the image will be drawn.</param>
        /// <param name="image">The image to take the section from.</param>
        public virtual void Draw(int x, int y, Bitmap image)
        {
            // Draws the whole image from its top-left corner.
            Draw(x, y, 0, 0, image.Width, image.Height, image);
        }

        /// <summary>
        /// Draw an image to the applets frame buffer.
        /// Only this applet, or one of the spawned sessions from this applet will be updated.
        /// </summary>
        /// <param name="position">Point at which the image will be drawn.</param>
        /// <param name="image">The image to take the section from.</param>
        public virtual void Draw(Point position, Bitmap image)
        {
            // Same as the x/y overload, taking the position from a Point.
            Draw(position.X, position.Y, 0, 0, image.Width, image.Height, image);
        }

        /// <summary>
        /// Draw an image to the applets frame buffer.
        /// Only this applet, or one of the spawned sessions from this applet will be updated.
        /// </summary>
        /// <param name="position">Point at which the image will be drawn.</param>
        /// <param name="gfxSection">Area of the image to take the image from.</param>
        /// <param name="image">The image to take the section from.</param>
        public virtual void Draw(Point position, Rectangle gfxSection, Bitmap image)
        {
            // gfxSection picks the part of the image; position places it on the screen.
            Draw(position.X, position.Y, gfxSection.X, gfxSection.Y, gfxSection.Width, gfxSection.Height, image);
        }


        /// <summary>
        /// Fill an area of the frame buffer with the specified colour.
        /// Only this applet, or one of the spawned sessions from this applet will be updated.
        /// </summary>
        /// <param name="x">X-axis where the area will be filled.</param>
        /// <param name="y">Y-axis where the area will be filled.</param>
        /// <param name="width">The width of the area to be filled.</param>
        /// <param name="height">The height of the area to be filled.</param>
        /// <param name="colour">The ARGB colour the area will be filled with</param>
        public virtual void Fill(int x, int y, int width, int height, Color colour)
        {
            // width and height are cast to uint, so negative sizes wrap to very large values.
            if (m_id == 0) return;

            // The colour is packed to ARGB inside Strike7API, and its alpha byte is sent as well.
            Strike7API.Api.Fill(m_id, m_endPointId, x, y, (uint)width, (uint)height, colour);
        }

        /// <summary>
        /// Fill an area of the frame buffer with the specified colour.
        /// Only this applet, or one of the spawned sessions from this applet will be updated.
        /// </summary>
        /// <param name="position">Point where the area will be filled.</param>
        /// <param name="size">Size of the area to be filled.</param>
        /// <param name="colour">The ARGB colour to fill the area with.</param>
        public virtual void Fill(Point position, Size size, Color colour)
        {
            // Forwards to the x/y overload.
            Fill(position.X, position.Y, size.Width, size.Height, colour);
        }

        /// <summary>
        /// Fill an area of the frame buffer with the specified colour.
        /// Only this applet, or one of the spawned sessions from this applet will be updated.
        /// </summary>
        /// <param name="rectangle">Rectangle area to be filled.</param>
        /// <param name="colour">The ARGB colour to fill the area with.</param>
        public virtual void Fill(Rectangle rectangle, Color colour)
        {
            // Forwards to the x/y overload.
            Fill(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, colour);
        }

        /// <summary>
        /// Draw text to the screen.        
        /// </summary>
        /// <param name="x">X-axis where the text will be drawn.</param>
        /// <param name="y">Y-axis where the text will be drawn.</param>
        /// <param name="size">Font size.</param>
        /// <param name="colour">ARGB colour of the font.</param>
        /// <param name="text">The text to draw to the screen.</param>
        public virtual void DrawText(int x, int y, int size, Color colour, string text)
        {
            // A negative size wraps when cast to uint.
            if (m_id == 0) return;

            // The text is passed to the native side as a UTF-16 string.
            Strike7API.Api.DrawText(m_id, m_endPointId, x, y, (uint)size, colour, text);
        }

        /// <summary>
        /// Draw text to the screen.        
        /// </summary>
        /// <param name="position">Location where the text will be drawn.</param>
        /// <param name="size">Font size.</param>
        /// <param name="colour">ARGB colour of the font.</param>
        /// <param name="text">The text to draw to the screen.</param>
        public virtual void DrawText(Point position, int size, Color colour, string text)
        {
            // Forwards to the x/y overload.
            DrawText(position.X, position.Y, size, colour, text);
        }

        /// <summary>
        /// Sets up the Applet by firing the correct events when a device running the applet becomes active.
        /// If multiple devices run this Applet then many sessions will be started and failure to do this can cause undefined and unexpected behaviour.
        /// </summary>
        /// <param name="endPointId">ID that represents the device.</param>
        /// <param name="endPointType">Type of device (product ID)</param>
        public virtual void OnAppletActive(int endPointId, long endPointType)
        {
            // The first device to activate binds this object; the same device activating again
            // falls through and only raises the event.
            if (m_endPointId == 0xFFFF)
            {
                // endPointId arrives as a ushort widened to int, so this cast loses nothing.
                m_endPointId = (ushort)endPointId;
            }
            else if (m_sessions.ContainsKey(endPointId))
            {
                // A device that has a session activates that session again.
                m_sessions[endPointId].OnAppletActive(endPointId, endPointType);
                return;
            }
            else if (m_endPointId != (ushort)endPointId)
            {
                // New session required 
                Type type = this.GetType();
                // The derived type must declare a constructor taking one ushort, private or not;
                // Activator finds constructors by argument type, so without one this throws
                // MissingMethodException.
                Strike7Applet applet = (Strike7Applet)Activator.CreateInstance(type,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { m_id }, null);
                // Binds the new session to this device and raises AppletActive on the session, not
                // on this object; handlers must be attached by the derived constructor to see it.
                applet.OnAppletActive(endPointId, endPointType);

                // Store the newly started session.
                m_sessions.Add(endPointId, applet);
                
                return;
            }

            // Keeps the type of the device this object is bound to.
            m_endPointType = endPointType;
            // Raised only for the device this object is bound to.
            if (AppletActive != null)
                AppletActive(this, new AppletActiveEventArgs(endPointType));
        }

        /// <summary>
        /// Closes the Applet sessions by firing the correct events and disconnecting the device from the server.
        /// </summary>
        /// <param name="endPointId">The device ID of the device that becomes inactive.</param>
        public virtual void OnAppletInactive(int endPointId)
        {
            // Fire event for main thread
            if (endPointId == m_endPointId)
            {
                // The sender is this session and the event args are null; the session stays in
                // m_sessions and its endpoint binding is kept.
                if (AppletInactive != null)
                    AppletInactive(this, null);
            }
            // Fire event in correct sessions
            else if (m_sessions.ContainsKey(endPointId))
                m_sessions[endPointId].OnAppletInactive(endPointId);
        }

        /// <summary>
        /// Resets the applet on the device.
        /// </summary>
        /// <param name="endPointId">The device ID to reset</param>
        public virtual void OnAppletReset(int endPointId)
        {
            // Fire event for main thread
            if (endPointId == m_endPointId)
            {
                // The sender is this session and the event args are null; an endpoint with no
                // session is ignored.
                if (AppletReset != null)
                    AppletReset(this, null);
            }
            // Fire event in correct sessions
            else if (m_sessions.ContainsKey(endPointId))
                m_sessions[endPointId].OnAppletReset(endPointId);
        }

        /// <summary>
        /// This handles the touch event on the screens.
        /// </summary>
        /// <param name="endPointId">The device ID where that touch event happened.</param>
        /// <param name="x">The X-axis where the touch occured.</param>
        /// <param name="y">The Y-axis where the touch occured.</param>
        /// <param name="pressed">Indicates whether the user just pressed or released the users finger.</param>
        public virtual void OnAppletTouch(int endPointId, int x, int y, bool pressed)
        {
            // Fire for main thread
            if (endPointId == m_endPointId)
            {
                // Touches from unknown endpoints are dropped without an event.
                if (AppletTouch != null)
                    AppletTouch(this, new AppletTouchEventArgs(x, y, pressed));
            }
            // Forward to correct session if required
            else if (m_sessions.ContainsKey(endPointId))
                m_sessions[endPointId].OnAppletTouch(endPointId, x, y, pressed);
        }
    }
}
