using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;


namespace Strike7API
{
    /// <summary>
    /// Provides direct access to the underlying API and should be used for advanced operations.
    /// This class is a singleton instance
    /// </summary>
    internal sealed class Strike7API
    {
        /// <summary>
        /// volatile so that a reader outside the lock sees a fully built instance.
        /// </summary>
        private static volatile Strike7API m_instance = null;
        private static readonly object padlock = new object();

        // False singleton (hack!). I think I'm going ot hell for writing this class this way.
        internal static Strike7API Api
        {
            get
            {
                // Checked outside the lock so that later reads take no lock, and again inside it so
                // that only the first of two racing threads builds the instance and registers the
                // native callbacks.
                if (m_instance == null)
                    lock (padlock)
                        if (m_instance == null)
                            m_instance = new Strike7API();
                // Built on first use, so the native callbacks are registered by the first
                // OpenApplet call.
                return m_instance;
            }
        }

        /// <summary>
        /// Keyed by the server's applet ID; every API call and callback looks here first and does
        /// nothing when the ID is missing.
        /// </summary>
        private Dictionary<ushort, Strike7Applet> m_applets = new Dictionary<ushort, Strike7Applet>();

        // Holds references to the delegate objects to avoid them being garbage collected
        private SafeNativeMethods.AppletActiveEvent m_appletActiveDelegate;
        /// <summary>
        /// These fields must live as long as the native side can call back; a delegate that is
        /// collected leaves a dangling function pointer.
        /// </summary>
        private SafeNativeMethods.AppletInactiveEvent m_appletInactiveDelegate;
        /// <summary>
        /// Kept alive for the same reason as the fields above.
        /// </summary>
        private SafeNativeMethods.AppletResetEvent m_appletResetDelegate;
        /// <summary>
        /// Kept alive for the same reason as the fields above.
        /// </summary>
        private SafeNativeMethods.AppletTouchEvent m_appletTouchDelegate;

        /// <summary>
        /// Creates a new Strike7 API object
        /// </summary>
        private Strike7API()
        {
            // Generate our event handlers
            m_appletActiveDelegate = Event_AppletActive;
            // Each method group is turned into a delegate once and stored, so the same object is
            // both kept alive and registered.
            m_appletInactiveDelegate = Event_AppletInactive;
            // Stored before registration, as with the others.
            m_appletResetDelegate = Event_AppletReset;
            // Stored before registration, as with the others.
            m_appletTouchDelegate = Event_AppletTouch;

            // Register these events.
            // At the moment this done for all new connections.
            SafeNativeMethods.RegisterAppletActiveEvent(m_appletActiveDelegate, 0);
            // Passing 0 subscribes to events for all applets, so the callbacks must filter by ID
            // through m_applets.
            SafeNativeMethods.RegisterAppletInactiveEvent(m_appletInactiveDelegate, 0);
            // Passing 0 covers all applets, as above.
            SafeNativeMethods.RegisterAppletResetEvent(m_appletResetDelegate, 0);
            // Passing 0 covers all applets, as above.
            SafeNativeMethods.RegisterAppletTouchEvent(m_appletTouchDelegate, 0);
        }


        // *** UTILITY FUNCTIONS ***

        /// <summary>
        /// Converts a System.Drawing.Color into an ARGB value.
        /// </summary>
        /// <param name="colour">Colour to convert.</param>
        /// <returns>A uint containing the ARGB value.</returns>
        private static uint ColorToARGB(Color colour)
        {
            // Packs one byte per channel, e.g. A=255, R=16, G=32, B=48 gives 0xFF102030. The shift
            // on A is done as int and only then cast to uint.
            return ((uint)(colour.A << 24)) +
                   ((uint)(colour.R << 16)) +
                   ((uint)(colour.G << 8)) +
                   ((uint)colour.B);
        }

                
        // *** APPLET API FUNCTIONS ***        

        /// <summary>
        /// Create and open the applet.
        /// </summary>
        /// <param name="applet">The Applet object being opened.</param>
        /// <param name="name">Name of the applet.</param>
        /// <param name="image">Icon image of the applet.</param>
        /// <param name="supportedDevices">List of supported devices.</param>
        /// <returns>An ID representing this applet. If returned ID = 0 the API could not load the applet to the server.</returns>
        internal ushort OpenApplet(Strike7Applet applet, string name, Bitmap image, long[] supportedDevices)
        {
            // Set only by the native call; 0 means the applet was not opened.
            ushort appletId;

            // Copy the supported devices into a new uint[]
            uint[] endPointTypes = new uint[supportedDevices.Length + 1];
            // Device IDs are cut from long to uint, so values above uint.MaxValue lose their high
            // bits.
            for (int i = 0; i < supportedDevices.Length; i++)
                endPointTypes[i] = (uint)supportedDevices[i];
            // A trailing 0 ends the list for the native side, so 0 cannot be a device ID of its
            // own.
            endPointTypes[supportedDevices.Length] = 0;

            // The pixel data must be locked using Bitmap.LockBits so that it can actually be accessed.
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            // The icon is sent as 32bpp ARGB rows at the bitmap's own stride, and is read while
            // the bits are locked.
            appletId = SafeNativeMethods.OpenApplet(name, (uint)image.Width, (uint)image.Height,
                bitmapData.Scan0, endPointTypes);


            // We have the image, so now we unlock the image so it can be freed again.
            image.UnlockBits(bitmapData);

            // Add the applet to the helper collection, when the server gave it an ID.
            if (appletId != 0)
                m_applets.Add(appletId, applet);

            return appletId;
        }

        /// <summary>
        /// Close a previously opened Applet.
        /// This closes the Applet's icon from the Strike7 display and removes the Applet from the local collection of running Applets.
        /// If, for some reason, this function is called twice then nothing will happen the seconds time.
        /// </summary>
        /// <param name="appletId">Applet ID previously obtain from OpenApplet()</param>
        /// <param name="endPointId">Endpoint from AppletActivate event.</param>
        internal void CloseApplet(ushort appletId, ushort endPointId)
        {
            // Only if the Applet exists.
            if (!m_applets.ContainsKey(appletId)) return;

            // Remove from the local collection.
            m_applets.Remove(appletId);

            // Close the Applet.
            SafeNativeMethods.CloseApplet(appletId, endPointId);
        }

        /// <summary>
        /// Updates the screen on the device running the Applet.
        /// Note: this function causes the user's screen to go black on update, so using too often can
        /// cause unwanted results.
        /// </summary>
        /// <param name="appletId">The Applet ID</param>
        /// <param name="endPointId">Endpoint from AppletActivate event.</param>
        internal void UpdateScreen(ushort appletId, ushort endPointId)
        {
            // Only if the Applet exists.
            if (!m_applets.ContainsKey(appletId)) return;

            // Update the applet screen
            SafeNativeMethods.AppletUpdateScreen(appletId, endPointId);
        }

        /// <summary>
        /// Scrolls the screen in any direction.
        /// </summary>
        /// <param name="appletId">The Applet ID.</param>
        /// <param name="endPointId">Endpoint from AppletActivate event.</param>
        /// <param name="fromX">The X-axis point to scroll from.</param>
        /// <param name="fromY">The Y-axis point to scroll from.</param>
        /// <param name="width">The width of the area to scroll.</param>
        /// <param name="height">The height of the area to scroll.</param>
        /// <param name="distanceX">Number of pixels to scroll left or right.</param>
        /// <param name="distanceY">Number of pixels to scroll up or down.</param>
        internal void Scroll(ushort appletId, ushort endPointId, uint fromX, uint fromY, uint width, uint height, int distanceX, int distanceY)
        {
            // IDs not in m_applets, including after CloseApplet, are ignored.
            if (!m_applets.ContainsKey(appletId)) return;
            SafeNativeMethods.AppletScroll(appletId, endPointId, fromX, fromY, width, height, distanceX, distanceY);
        }

        /// <summary>
        /// Draw portion of image to the applet's frame buffer.
        /// </summary>
        /// <param name="appletId">The Applet ID.</param>
        /// <param name="endPointId">Endpoint from AppletActivate event.</param>
        /// <param name="x">X-axis point to draw to.</param>
        /// <param name="y">Y-axis point to draw to.</param>
        /// <param name="fromX">X-axis point to take from.</param>
        /// <param name="fromY">Y-axis point to take from.</param>
        /// <param name="width">The width of the image to take.</param>
        /// <param name="height">The height of the height to take.</param>
        /// <param name="image">The System.Drawing.Image to draw</param>
        internal void Draw(ushort appletId, ushort endPointId,
            int x, int y, int fromX, int fromY, uint width, uint height, Bitmap image)
        {
            // Nothing is locked or copied when the ID is unknown.
            if (!m_applets.ContainsKey(appletId)) return;

            // The pixel data must be locked using Bitmap.LockBits so that it can actually be accessed.
            BitmapData bitmapData = image.LockBits(new Rectangle(fromX, fromY, 
                (int)width, (int)height), 
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            // 4 bytes per 32bpp pixel with no row padding, e.g. width 10, height 3 gives stride 40
            // and a 120-byte buffer.
            int stride = (int)width * 4;
            // The bitmap's own stride may be larger than width*4, so rows are copied one at a time
            // to pack them tightly.
            int bufferSize = stride * (int)height;
            // Sized for width × height pixels only, whatever the size of the source bitmap.
            byte[] buffer = new byte[bufferSize];
            // Each row is read at Scan0 plus i × the locked stride, a step that holds for a
            // top-down lock.
            for (int i = 0; i < height; i++)
                Marshal.Copy(bitmapData.Scan0 + (i * bitmapData.Stride), buffer, i * stride, stride);

            // Pin the buffer to prevent GC when copying to frame buffer
            GCHandle pinHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            // The native call reads the packed buffer through this pointer while it is pinned.
            SafeNativeMethods.AppletDraw(appletId, endPointId, x, y, width, height, pinHandle.AddrOfPinnedObject());
            // The buffer may move once it is freed, so this must come after AppletDraw returns.
            pinHandle.Free();

            // We have the image, so now we unlock the image so it can be freed again.
            image.UnlockBits(bitmapData);
        }


        /// <summary>
        /// Fill an area of the frame buffer with the specified solid colour.
        /// </summary>
        /// <param name="appletId">The Applet ID.</param>
        /// <param name="endPointId">Endpoint from AppletActivate event.</param>
        /// <param name="x">The X-axis start point.</param>
        /// <param name="y">The Y-axis start point.</param>
        /// <param name="width">The width of the area to fill.</param>
        /// <param name="height">The height of the area to fill.</param>
        /// <param name="colour">The ARGB colour to fill the area with.</param>
        internal void Fill(ushort appletId, ushort endPointId, int x, int y, uint width, uint height, Color colour)
        {
            // Unknown IDs are ignored.
            if (!m_applets.ContainsKey(appletId)) return;

            // The colour is packed to a 0xAARRGGBB uint.
            SafeNativeMethods.AppletFill(appletId, endPointId, x, y, width, height,
                ColorToARGB(colour));
        }

        /// <summary>
        /// Draw text to the frame buffer.
        /// </summary>
        /// <param name="appletId">The Applet ID.</param>
        /// <param name="endPointId">Endpoint from AppletActivate event.</param>
        /// <param name="x">The X-axis start point.</param>
        /// <param name="y">The Y-axis start point.</param>
        /// <param name="size">The size of the font, in pixels.</param>
        /// <param name="colour">The ARGB colour of the font.</param>
        /// <param name="text">The text to draw.</param>
        internal void DrawText(ushort appletId, ushort endPointId,
            int x, int y, uint size, Color colour, string text)
        {
            // Unknown IDs are ignored.
            if (!m_applets.ContainsKey(appletId)) return;

            // The text goes out as UTF-16 through LPWStr marshalling.
            SafeNativeMethods.AppletDrawText(appletId, endPointId, x, y, size,
                ColorToARGB(colour), text);
        }

                
        // *** APPLET API CALLBACKS ***
        // This class receives the call from the SafeNativeMethods
        // class and forwards the API function to the correct Applet

        /// <summary>
        /// Callback function from Strike7 API.
        /// Used to forward the Applet Active events to the specific Applet class.
        /// </summary>
        /// <param name="appletId">ID of the Applet receiving the event.</param>
        /// <param name="endPointId">The device ID that the Applet is now active on.</param>
        /// <param name="endPointType">The device type (product ID).</param>
        private void Event_AppletActive(ushort appletId, ushort endPointId, uint endPointType)
        {
            // Events for applets that are not open here, or were closed, are dropped; the callback
            // runs on whatever thread the native side uses.
            if (!m_applets.ContainsKey(appletId)) return;
            // The uint type is widened to long for the public API.
            m_applets[appletId].OnAppletActive(endPointId, endPointType);
        }

        /// <summary>
        /// Callback function from Strike7 API.
        /// Used to forward the Applet Inactive events to the specific Applet class.
        /// </summary>
        /// <param name="appletId">ID of the Applet receiving the event.</param>
        /// <param name="endPointId">The devices ID that the applet has been made inactive on.</param>
        private void Event_AppletInactive(ushort appletId, ushort endPointId)
        {
            // Routes to the applet, which forwards to the session bound to this endpoint.
            if (!m_applets.ContainsKey(appletId)) return;
            // The ushort endpoint is widened to int.
            m_applets[appletId].OnAppletInactive(endPointId);
        }

        /// <summary>
        /// Callback from Strike7 API.
        /// Used to forward the reset event to the specific Applet class.
        /// </summary>
        /// <param name="appletId">ID of the Applet receiving the event.</param>
        /// <param name="endPointId">The device ID that the Applet is being reset on.</param>
        private void Event_AppletReset(ushort appletId, ushort endPointId)
        {
            // Unknown IDs are dropped.
            if (!m_applets.ContainsKey(appletId)) return;
            // The applet forwards to its own session for this endpoint.
            m_applets[appletId].OnAppletReset(endPointId);
        }

        /// <summary>
        /// Callback function from Strike7 API.
        /// Used to forward the Applet Touch event to the specific Applet class.
        /// </summary>
        /// <param name="appletId">ID of the Applet receiving the event.</param>
        /// <param name="endPointId">The device ID that the screen was touched on.</param>
        /// <param name="x">The X-axis of the touch event.</param>
        /// <param name="y">The Y-axis of the touch event.</param>
        /// <param name="pressed">True when finger pressed, false when finger released</param>
        private void Event_AppletTouch(ushort appletId, ushort endPointId, uint x, uint y, bool pressed)
        {
            // Unknown IDs are dropped.
            if (!m_applets.ContainsKey(appletId)) return;
            // Coordinates above int.MaxValue would turn negative in this cast.
            m_applets[appletId].OnAppletTouch(endPointId, (int)x, (int)y, pressed);
        }
    }
}
