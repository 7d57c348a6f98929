using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Strike7API
{
    /// <summary>
    /// Private class providing unsafe/native method calls to the Strike7API dll.
    /// This is NOT to be seen or accessed by external classes.
    /// </summary>
    internal static class SafeNativeMethods
    {
        // *** EVENT MANAGEMENT FUNCTIONS ***
        /// <summary>
        /// Managed callback for Applet Activate events.
        /// </summary>
        /// <param name="appletId">The Applet ID receiving the event (if same class used in multiple applets then this helps locate which was receiving it)</param>
        /// <param name="endPointId">The endpoint Id that the applet has become Active on</param>
        /// <param name="endPointType">The endpoint type</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void AppletActiveEvent(ushort appletId, ushort endPointId, uint endPointType);
        
        /// <summary>
        /// Managed callback for Applet Inactive events.
        /// </summary>
        /// <param name="appletId">The Applet ID receiving the event (if same class used in multiple applets then this helps locate which was receiving it)</param>
        /// <param name="endPointId">The endpoint Id that the applet has become Inactive on</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void AppletInactiveEvent(ushort appletId, ushort endPointId);

        /// <summary>
        /// Managed callback for Applet Reset events.
        /// </summary>
        /// <param name="appletId">The Applet ID receiving the event, useful for use in multiple Applet sessions.</param>
        /// <param name="endPointId">The endpoint ID that the applet is being reset on.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void AppletResetEvent(ushort appletId, ushort endPointId);

        /// <summary>
        /// Managed callback for Applet Touch events.
        /// </summary>
        /// <param name="appletId">The Applet ID receiving the event, useful for use in multiple Applet sessions.</param>
        /// <param name="endPointId">The endpoint ID that the screen was touched on.</param>
        /// <param name="x">X-axis of the touched position.</param>
        /// <param name="y">Y-axis of the touched position.</param>
        /// <param name="pressed">True = screen pressed, false = screen released.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void AppletTouchEvent(ushort appletId, ushort endPointId, uint x, uint y, bool pressed);


        /// <summary>
        /// Registers a event callback for the Applet Active events.
        /// </summary>
        /// <param name="callbackPointer">The managed delegate object to callback</param>
        /// <param name="id">The Applet ID, 0 means all Applets.</param>
        [DllImport("Strike7API.dll")]
        internal static extern void RegisterAppletActiveEvent([MarshalAs(UnmanagedType.FunctionPtr)]AppletActiveEvent callbackPointer, ushort id);

        /// <summary>
        /// Registers the call back for Applet Inactive events.
        /// </summary>
        /// <param name="callbackPointer">Pointer to the delegate object</param>
        /// <param name="id">Applet ID.</param>
        [DllImport("Strike7API.dll")]
        internal static extern void RegisterAppletInactiveEvent([MarshalAs(UnmanagedType.FunctionPtr)] AppletInactiveEvent callbackPointer, ushort id);

        /// <summary>
        /// Registers the call back for Applet Touch events.
        /// </summary>
        /// <param name="callbackPointer">Pointer to the delegate object</param>
        /// <param name="id">Applet ID.</param>
        [DllImport("Strike7API.dll")]
        internal static extern void RegisterAppletTouchEvent([MarshalAs(UnmanagedType.FunctionPtr)] AppletTouchEvent callbackPointer, ushort id);

        /// <summary>
        /// Registers the call back for Applet Reset events.
        /// </summary>
        /// <param name="callbackPointer">Pointer to the delegate object</param>
        /// <param name="id">Applet ID.</param>
        [DllImport("Strike7API.dll")]
        internal static extern void RegisterAppletResetEvent([MarshalAs(UnmanagedType.FunctionPtr)] AppletResetEvent callbackPointer, ushort id);


        // *** APPLET MANAGEMENT FUNCTIONS ***
        /// <summary>
        /// Create and open the applet.
        /// </summary>
        /// <param name="name">The applet's name (displayed underneath the icon on the user'd displays)</param>
        /// <param name="iconWidth">Icon image width.</param>
        /// <param name="iconHeight">Icon image height.</param>
        /// <param name="iconRGBA">Pointer to the icon RGBA values.</param>
        /// <param name="supportedDevices">List of device IDs that this Applet will run on.</param>
        /// <returns>An ID number that represents the Applet.</returns>
        [DllImport("Strike7API.dll")]
        internal static extern ushort OpenApplet([MarshalAs(UnmanagedType.LPWStr)] string name,
            uint iconWidth, uint iconHeight, IntPtr iconRGBA, uint[] supportedDevices);

        /// <summary>
        /// Close a previously opened Applet.
        /// </summary>
        /// <param name="appletId">Applet ID obtained from OpenApplet()</param>
        [DllImport("Strike7API.dll")]
        internal static extern void CloseApplet(ushort appletId, ushort endPointId);

        /// <summary>
        /// Scrolls the display area of the Applet in any direction.
        /// </summary>
        /// <param name="appletId">The Applet ID that should be scrolled.</param>
        /// <param name="endPointId">Endpoint ID from Applet event.</param>
        /// <param name="fromX">The left most X-axis to start the scroll</param>
        /// <param name="fromY">The very top Y-axis to start the scroll</param>
        /// <param name="width">The width of the area to scroll</param>
        /// <param name="height">The height of the area to scroll</param>
        /// <param name="distanceX">Number of pixels to scroll left (negative) or right (positive)</param>
        /// <param name="distanceY">Number of pixels to scroll up (negative) or down (positive)</param>
        [DllImport("Strike7API.dll")]
        internal static extern void AppletScroll(ushort appletId, ushort endPointId, uint fromX, uint fromY, uint width, uint height, int distanceX, int distanceY);

        /// <summary>
        /// Draws to the display of an applet.
        /// </summary>
        /// <param name="appletId">The Applet ID that should be painted to.</param>
        /// <param name="endPointId">Endpoint ID from Applet event.</param>
        /// <param name="x">The X-axis where the image should be drawn.</param>
        /// <param name="y">The Y-axis where the image should be drawn.</param>
        /// <param name="width">The width of the image to take from.</param>
        /// <param name="height">The height of the image to take from.</param>
        /// <param name="data">Pointer to the data to copy</param>
        [DllImport("Strike7API.dll")]
        internal static extern void AppletDraw(ushort appletId, ushort endPointId, int x, int y, uint width, uint height, IntPtr data);

        /// <summary>
        /// Fill a section of the applet's display with a specific solid colour.
        /// </summary>
        /// <param name="appletId">The Applet ID to fill.</param>
        /// <param name="endPointId">Endpoint ID from Applet event.</param>
        /// <param name="x">The X-axis where the Filling should occur.</param>
        /// <param name="y">The Y-axis where the Filling should occur.</param>
        /// <param name="width">The width of the area to Fill.</param>
        /// <param name="height">The height of the area to Fill.</param>
        /// <param name="colour">The ARGB colour to fill with.</param>
        [DllImport("Strike7API.dll")]
        internal static extern void AppletFill(ushort appletId, ushort endPointId, int x, int y, uint width, uint height, uint colour);

        /// <summary>
        /// Draws text to the display of an applet.
        /// </summary>
        /// <param name="appletId">The Applet ID that should be painted to.</param>
        /// <param name="endPointId">Endpoint ID from Applet event.</param>
        /// <param name="x">The X-axis of the text output.</param>
        /// <param name="y">The Y-axis of the text outpur.</param>
        /// <param name="size">The font size in pixels.</param>
        /// <param name="colour">The ARGB colour of the font.</param>
        /// <param name="text">The text to draw.</param>
        [DllImport("Strike7API.dll")]
        internal static extern void AppletDrawText(ushort appletId, ushort endPointId, int x, int y, uint size, uint colour, [MarshalAs(UnmanagedType.LPWStr)] string text);

        /// <summary>
        /// Updates all display for the specified applet.
        /// </summary>
        /// <param name="appletId">The Applet ID to update.</param>
        /// <param name="endPointId">Endpoint ID from Applet event.</param>
        [DllImport("Strike7API.dll")]
        internal static extern void AppletUpdateScreen(ushort appletId, ushort endPointId);
    }
}
