using System.Diagnostics;

namespace VideoTrimWpf
{
    /// <summary>
    /// The program's runtime: the SDK engine and the shell.
    /// </summary>
    public static class MVRTL
    {
        /// <summary>
        /// The SDK engine object, an IMVVideoTrimer. The program sets it at start.
        /// </summary>
        public static object m_trimerEngine;

        /// <summary>
        /// Opens an address or a file through the shell.
        /// </summary>
        public static void SHExecOpen(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = "open" });
        }
    }
}
