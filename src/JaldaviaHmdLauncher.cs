/*
 * Starts a sibling executable in virtual reality mode, locating it by stripping the " HMD App"
 * suffix from this program's own file name. Main derives the target path from its own module path,
 * checks the suffix and that the target exists, then starts it in the launcher's folder. The
 * target gets "-vr" followed by this process's own arguments, re-quoted. Every failure goes
 * through ShowError, which shows a message box and returns exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal static class JaldaviaHmdLauncher
{
    private const string LauncherSuffix = " HMD App";

    [DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Unicode)]
    private static extern int MessageBox(IntPtr windowHandle, string text, string caption, uint type);

    [STAThread]
    private static int Main()
    {
        try
        {
            string currentExecutable = Process.GetCurrentProcess().MainModule.FileName;
            string folder = Path.GetDirectoryName(currentExecutable);
            string launcherName = Path.GetFileNameWithoutExtension(currentExecutable);

            // The case-insensitive check ensures the Substring below can remove exactly the
            // suffix's length; any other name has no target to derive.
            if (!launcherName.EndsWith(LauncherSuffix, StringComparison.OrdinalIgnoreCase))
            {
                return ShowError("The HMD launcher has an unexpected file name.");
            }

            // The target name is the launcher name minus the suffix, so "JaldaviaVR HMD App.exe"
            // starts "JaldaviaVR.exe" in the same folder.
            string targetName = launcherName.Substring(0, launcherName.Length - LauncherSuffix.Length);
            string targetExecutable = Path.Combine(folder, targetName + ".exe");

            if (!File.Exists(targetExecutable))
            {
                return ShowError("JaldaviaVR was not found next to the HMD launcher:\n\n" + targetExecutable);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = targetExecutable;
            startInfo.Arguments = BuildArguments();
            startInfo.WorkingDirectory = folder;
            startInfo.UseShellExecute = false;

            Process process = Process.Start(startInfo);
            if (process == null)
            {
                return ShowError("JaldaviaVR could not be started in virtual reality mode.");
            }

            // The launcher returns 0 as soon as the target starts and does not wait for it to
            // exit.
            return 0;
        }
        catch (Exception error)
        {
            return ShowError("JaldaviaVR could not be started in virtual reality mode.\n\n" + error.Message);
        }
    }

    private static string BuildArguments()
    {
        // Index 0 holds the program path, so the loop starts at 1; "-vr" and "--vr" in any case
        // are dropped so the flag appears once, first, as in --VR "save file" becoming -vr "save
        // file".
        string[] originalArguments = Environment.GetCommandLineArgs();
        StringBuilder result = new StringBuilder("-vr");
        for (int i = 1; i < originalArguments.Length; i++)
        {
            string argument = originalArguments[i];
            if (string.Equals(argument, "-vr", StringComparison.OrdinalIgnoreCase)
                || string.Equals(argument, "--vr", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            result.Append(' ');
            result.Append(QuoteArgument(argument));
        }

        return result.ToString();
    }

    private static string QuoteArgument(string argument)
    {
        // An empty argument falls through and is quoted so it survives as "".
        if (argument.Length > 0 && argument.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
        {
            return argument;
        }

        StringBuilder result = new StringBuilder();
        result.Append('"');

        // Backslashes are held back until the next character shows whether they precede a quote.
        int pendingBackslashes = 0;
        foreach (char character in argument)
        {
            if (character == '\\')
            {
                pendingBackslashes++;
            }
            else if (character == '"')
            {
                // Before a quote, each backslash is doubled and one more escapes the quote: a\"b
                // becomes "a\\\"b".
                result.Append('\\', pendingBackslashes * 2 + 1);
                result.Append('"');
                pendingBackslashes = 0;
            }
            else
            {
                result.Append('\\', pendingBackslashes);
                pendingBackslashes = 0;
                result.Append(character);
            }
        }

        // Trailing backslashes are doubled so the closing quote stays unescaped: my dir\ becomes
        // "my dir\\".
        result.Append('\\', pendingBackslashes * 2);
        result.Append('"');
        return result.ToString();
    }

    private static int ShowError(string message)
    {
        // 0x10 is MB_ICONERROR, giving an error icon with no owner window.
        MessageBox(IntPtr.Zero, message, "JaldaviaVR HMD (for Virtual Reality)", 0x00000010);
        return 1;
    }
}
