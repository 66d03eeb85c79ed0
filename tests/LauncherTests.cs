/*
 * Runs the launcher as a separate process and checks its behaviour. Each test copies the built
 * launcher under a chosen name into a fresh temporary folder, optionally places JaldaviaVR.exe
 * beside it under a target name, then checks the exit code and the captured output or error text.
 * The cases show the launcher picking its target from its own file name and passing arguments on.
 * They also show it exiting with 1 and a message when the name, target or start is wrong.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using Xunit;

public class LauncherTests
{
    /// <summary>
    /// The build name of the launcher. Its .dll and .runtimeconfig.json keep this base name even
    /// when the launcher itself is copied under another name.
    /// </summary>
    private const string Built = "JaldaviaVR HMD App";

    // Lays the built launcher under the given name, with the stand-ins, in a new folder.
    private static string Lay(string launcherName, string target)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, Built), Path.Combine(folder, launcherName));
        foreach (string file in new[] { Built + ".dll", Built + ".runtimeconfig.json", "libuser32.dll.so" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
        }
        // A null target leaves no program beside the launcher, which the missing-target test
        // relies on.
        if (target != null)
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "JaldaviaVR.exe"), Path.Combine(folder, target));
        }
        return folder;
    }

    private static (int ExitCode, string Output, string Error) Run(string launcher, params string[] arguments)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(launcher, arguments);
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        using Process process = Process.Start(startInfo);
        // Both streams are read to the end before WaitForExit, so the returned text is complete.
        string output = process.StandardOutput.ReadToEnd();
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error);
    }

    [Fact]
    public void StartsTargetInVrModeWithEachArgumentUnchanged()
    {
        string folder = Lay("Other hmd app", "Other.exe");

        var result = Run(Path.Combine(folder, "Other hmd app"),
            "plain", "", "two words", "say \"hi\"", "-VR", "a\\\\\"b", "c:\\x y", "--vr", "end\\\\");

        Assert.Equal(0, result.ExitCode);
        // The folder comes first, then -vr is added at the front, and -VR and --vr are gone.
        // Empty, spaced, quoted and backslashed arguments arrive exactly as given.
        Assert.Equal(folder + "\n[-vr]\n[plain]\n[]\n[two words]\n[say \"hi\"]\n[a\\\\\"b]\n[c:\\x y]\n[end\\\\]\n", result.Output);
    }

    [Fact]
    public void RefusesNameWithoutSuffix()
    {
        string folder = Lay("JaldaviaVR Launcher", "JaldaviaVR.exe");

        var result = Run(Path.Combine(folder, "JaldaviaVR Launcher"));

        Assert.Equal(1, result.ExitCode);
        Assert.Contains("The HMD launcher has an unexpected file name.", result.Error);
    }

    [Fact]
    public void ReportsMissingTarget()
    {
        string folder = Lay(Built, null);

        var result = Run(Path.Combine(folder, Built));

        Assert.Equal(1, result.ExitCode);
        Assert.Contains("JaldaviaVR was not found next to the HMD launcher:\n\n" + Path.Combine(folder, "JaldaviaVR.exe"), result.Error);
    }

    [Fact]
    [UnsupportedOSPlatform("windows")]
    public void ReportsTargetThatCannotStart()
    {
        string folder = Lay(Built, "JaldaviaVR.exe");
        // Read permission only, with no execute bit, so the file exists but cannot be started.
        File.SetUnixFileMode(Path.Combine(folder, "JaldaviaVR.exe"), UnixFileMode.UserRead);

        var result = Run(Path.Combine(folder, Built));

        Assert.Equal(1, result.ExitCode);
        Assert.Contains("JaldaviaVR could not be started in virtual reality mode.\n\n", result.Error);
    }
}
