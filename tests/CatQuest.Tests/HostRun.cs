/*
 * Each Run starts a fresh host process that saves into this instance's DataPath, so later Runs on
 * the same instance continue from the files earlier runs wrote; Dispose removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;

// Runs the built host (host/bin/<configuration>/net10.0/CatQuestHost.dll) as a process on its own
// CATQUEST_DATA_PATH, feeds it commands on standard input and returns what it printed.
public sealed class HostRun : IDisposable
{
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "catquest-" + Guid.NewGuid().ToString("N"));
    // The host's options for the next runs (e.g. "--platform Android").
    public string Options = "";

    static string HostDll()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // With the trailing separator trimmed, a base such as .../bin/Debug/net10.0 gives the
        // framework as its last segment and the configuration as the one before it, so the host
        // comes from the same build as the tests.
        string framework = dir.Name, configuration = dir.Parent.Name;
        while (!File.Exists(Path.Combine(dir.FullName, "CatQuest.sln"))) dir = dir.Parent;
        return Path.Combine(dir.FullName, "host", "bin", configuration, framework, "CatQuestHost.dll");
    }

    public string Run(params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + HostDll() + "\" " + Options)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        info.Environment["CATQUEST_DATA_PATH"] = DataPath;
        using var process = Process.Start(info);
        // Standard error is drained in the background while standard output is read to its end, so
        // neither pipe can fill up and block the host.
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        if (!process.WaitForExit(120000)) process.Kill();
        return output + error.Result;
    }

    public string Saved(string name) => Path.Combine(DataPath, name);

    public void Dispose()
    {
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }
}
