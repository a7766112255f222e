using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace ObraDor.Tests;

// The built window started as a user starts it (mono ElleBex.exe [page]), talked to over the
// WebView2 stand-in's standard input and output.
internal sealed class Window : IDisposable
{
    public static readonly string Root = FindRoot();
    private readonly Process _process;
    private readonly BlockingCollection<string> _lines = new();

    public Window(string? page = null, string? hwmonRoot = null)
    {
        var startInfo = new ProcessStartInfo("mono")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8
        };
        startInfo.ArgumentList.Add(Path.Combine(Root, "src", "bin", "Release", "net48", "ElleBex.exe"));
        if (page is not null)
        {
            startInfo.ArgumentList.Add(page);
        }
        if (hwmonRoot is not null)
        {
            startInfo.Environment["HWMON_ROOT"] = hwmonRoot;
        }
        _process = Process.Start(startInfo)!;
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data is not null)
            {
                _lines.Add(e.Data);
            }
        };
        _process.BeginOutputReadLine();
    }

    // Sends one message as the page posts it and returns the window's answer to that action.
    public static (bool Ok, JsonElement Payload) Ask(string action, string? hwmonRoot = null, string? message = null)
    {
        using var window = new Window(hwmonRoot: hwmonRoot);
        window._process.StandardInput.WriteLine(message ?? JsonSerializer.Serialize(new { action }));
        const string call = "window.obradorBridge && window.obradorBridge.onBackendResult(";
        var line = window.WaitFor(call + JsonSerializer.Serialize(action) + ",");
        // The call's arguments are JSON values: action, ok, payload.
        using var args = JsonDocument.Parse("[" + line[call.Length..^2] + "]");
        return (args.RootElement[1].GetBoolean(), args.RootElement[2].Clone());
    }

    // Runs a program to its end, as a script or the window runs it: its exit code and output lines.
    public static (int ExitCode, string[] Lines) Run(string fileName, IEnumerable<string> args, string? hwmonRoot = null)
    {
        var startInfo = new ProcessStartInfo(fileName, args) { RedirectStandardOutput = true, WorkingDirectory = Root };
        if (hwmonRoot is not null)
        {
            startInfo.Environment["HWMON_ROOT"] = hwmonRoot;
        }
        using var process = Process.Start(startInfo)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }

    // The first line that starts with the given text, within two minutes.
    public string WaitFor(string start)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
        while (true)
        {
            var line = _lines.Take(timeout.Token);
            if (line.StartsWith(start, StringComparison.Ordinal))
            {
                return line;
            }
        }
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
        _process.Dispose();
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "ObraDor.slnx")))
        {
            dir = dir.Parent!;
        }
        return dir.FullName;
    }
}
