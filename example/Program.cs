using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Strike7API;
using Strike7API.Helpers;

namespace Example
{
    /// <summary>
    /// An applet that shows its name and icon, marks each touch and clears the screen on reset.
    /// </summary>
    public class ExampleApplet : Strike7Applet
    {
        public const string AppletName = "Example";

        /// <summary>
        /// The icon, made by Main and drawn on each device that activates the applet.
        /// </summary>
        public static Bitmap Icon;

        public ExampleApplet()
        {
            AttachHandlers();
        }

        // Used by the library to make a session for each further device.
        public ExampleApplet(ushort id)
            : base(id)
        {
            AttachHandlers();
        }

        private void AttachHandlers()
        {
            AppletActive += (sender, e) =>
            {
                Fill(0, 0, 800, 480, Color.Navy);
                DrawText(10, 10, 24, Color.White, AppletName);
                Draw(10, 50, Icon);
                UpdateScreen();
            };
            AppletTouch += (sender, e) =>
            {
                if (!e.Pressed) return;
                Fill(e.X - 2, e.Y - 2, 5, 5, Color.Yellow);
                UpdateScreen();
            };
            AppletReset += (sender, e) =>
            {
                Fill(0, 0, 800, 480, Color.Black);
                UpdateScreen();
            };
            AppletInactive += (sender, e) => Console.WriteLine("Inactive on endpoint " + EndPointId);
        }
    }

    public static class Program
    {
        // The device's side of the stand-in in stubs/.
        [DllImport("Strike7API.dll")]
        private static extern void Strike7Device_Active(ushort appletId, ushort endPointId, uint endPointType);
        [DllImport("Strike7API.dll")]
        private static extern void Strike7Device_Touch(ushort appletId, ushort endPointId, uint x, uint y, bool pressed);
        [DllImport("Strike7API.dll")]
        private static extern void Strike7Device_Reset(ushort appletId, ushort endPointId);
        [DllImport("Strike7API.dll")]
        private static extern void Strike7Device_Inactive(ushort appletId, ushort endPointId);

        /// <summary>
        /// Opens the applet, then hands each line of standard input to the device as an event:
        /// "active ENDPOINT TYPE", "touch ENDPOINT X Y 1|0", "reset ENDPOINT" or "inactive ENDPOINT".
        /// </summary>
        public static int Main()
        {
            ExampleApplet applet = new ExampleApplet();
            applet.AddSupportedDevice(1);

            // The icon: two squares of one bitmap put onto another.
            Bitmap square = new Bitmap(8, 8);
            using (Graphics canvas = Graphics.FromImage(square))
                canvas.Clear(Color.Orange);
            ExampleApplet.Icon = new Bitmap(16, 16);
            Gfx.CopyImage(square, ExampleApplet.Icon, 0, 0);
            Gfx.CopyImage(square, ExampleApplet.Icon, 8, 8);

            bool opened = applet.Open(ExampleApplet.AppletName, ExampleApplet.Icon);
            Console.WriteLine(opened ? "Opened applet " + applet.Id : "The applet was not opened");
            if (!opened) return 1;

            ushort id = (ushort)applet.Id;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "active")
                    Strike7Device_Active(id, ushort.Parse(words[1]), uint.Parse(words[2]));
                else if (words[0] == "touch")
                    Strike7Device_Touch(id, ushort.Parse(words[1]), uint.Parse(words[2]), uint.Parse(words[3]), words[4] == "1");
                else if (words[0] == "reset")
                    Strike7Device_Reset(id, ushort.Parse(words[1]));
                else if (words[0] == "inactive")
                    Strike7Device_Inactive(id, ushort.Parse(words[1]));
                else
                    Console.WriteLine("Unknown event: " + line);
            }

            applet.Close();
            return 0;
        }
    }
}
