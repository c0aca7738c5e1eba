using System;
using System.Diagnostics;

namespace FourPillarsOfWisdom
{
    /// <summary>
    /// Opens files and URLs with the system's handler: the Windows shell there, xdg-open under Mono.
    /// </summary>
    public class WindowsShell
    {
        public enum ShowCommands
        {
            SW_SHOW = 5
        }

        public static void ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, ShowCommands showCommand)
        {
            ProcessStartInfo startInfo;
            // Mono's shell execute does not reach the desktop's handler, so xdg-open is started.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                startInfo = new ProcessStartInfo("xdg-open", "\"" + file + "\" " + parameters);
                startInfo.UseShellExecute = false;
            }
            else
            {
                startInfo = new ProcessStartInfo(file, parameters);
                startInfo.UseShellExecute = true;
                startInfo.Verb = operation;
                startInfo.WorkingDirectory = directory;
            }
            Process.Start(startInfo);
        }
    }
}
