using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Strike7API.Tests
{
    /// <summary>
    /// The device side of the stand-in in stubs/, and the log of what the device received.
    /// </summary>
    internal static class Device
    {
        /// <summary>
        /// The log file that the stand-in appends a line to for each applet call.
        /// </summary>
        private static readonly string m_logPath = Path.Combine(Path.GetTempPath(), "strike7-tests-" + Guid.NewGuid() + ".log");

        static Device()
        {
            // The stand-in reads the variable at every line it writes.
            Environment.SetEnvironmentVariable("STRIKE7_LOG", m_logPath);
        }

        [DllImport("Strike7API.dll", EntryPoint = "Strike7Device_Active")]
        public static extern void Active(ushort appletId, ushort endPointId, uint endPointType);

        [DllImport("Strike7API.dll", EntryPoint = "Strike7Device_Inactive")]
        public static extern void Inactive(ushort appletId, ushort endPointId);

        [DllImport("Strike7API.dll", EntryPoint = "Strike7Device_Reset")]
        public static extern void Reset(ushort appletId, ushort endPointId);

        [DllImport("Strike7API.dll", EntryPoint = "Strike7Device_Touch")]
        public static extern void Touch(ushort appletId, ushort endPointId, uint x, uint y, bool pressed);

        /// <summary>
        /// Empties the log.
        /// </summary>
        public static void ClearLog()
        {
            File.WriteAllText(m_logPath, "");
        }

        /// <summary>
        /// The lines logged since the last ClearLog.
        /// </summary>
        public static string[] Log()
        {
            return File.ReadAllLines(m_logPath, Encoding.UTF8);
        }
    }
}
