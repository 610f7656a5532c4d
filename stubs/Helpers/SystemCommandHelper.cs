// Stand-in for the outside library's process helper: ends every process of a name (not this one).
using System.Diagnostics;
using System.IO;

namespace SoldeNiaTools.Helpers
{
    public static class SystemCommandHelper
    {
        /// <summary>The name may carry ".exe"; with waitForExit each end is awaited (up to 5 s). Processes already gone are skipped.</summary>
        public static void KillAllProcesses(string processName, bool waitForExit)
        {
            var name = processName.EndsWith(".exe", System.StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(processName) : processName;
            var self = Process.GetCurrentProcess().Id;
            foreach (var process in Process.GetProcessesByName(name)) {
                using (process) {
                    if (process.Id == self) continue;
                    try {
                        process.Kill();
                        if (waitForExit) process.WaitForExit(5000);
                    }
                    catch (System.InvalidOperationException) {
                    }
                    catch (System.ComponentModel.Win32Exception) {
                    }
                }
            }
        }
    }
}
