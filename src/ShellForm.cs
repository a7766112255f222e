/*
 * Hosts an HTML user interface in a WebView2 control and runs backend jobs for it as child
 * processes. When the form is first shown, LoadUiAsync creates the browser environment, subscribes
 * to web messages and navigates to the file picked by ResolveHtmlPath, or shows an inline error
 * page when that file is absent. Each web message names an action, which ExecuteBackendAsync maps
 * to a PowerShell script or a dotnet assembly under the root found by ResolveRootPath, then runs
 * it and captures its output. The output, or an error object, goes back to the page through
 * window.obradorBridge.onBackendResult.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;

namespace ElleBex;

internal sealed class ShellForm : Form
{
    /// <summary>
    /// When non-blank, this overrides both default UI locations.
    /// </summary>
    private readonly string? _requestedPath;
    private readonly Microsoft.Web.WebView2.WinForms.WebView2 _webView = new()
    {
        Dock = DockStyle.Fill,
        DefaultBackgroundColor = Color.FromArgb(232, 227, 216)
    };

    public ShellForm(string? requestedPath)
    {
        _requestedPath = requestedPath;
        Text = "예시컴퓨터 PC 진단 프로그램";
        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = new Size(1280, 800);
        Size = new Size(1440, 920);
        BackColor = Color.FromArgb(17, 24, 32);
        Controls.Add(_webView);

        // The handler is async void, so LoadUiAsync catches every exception itself.
        Shown += async (_, _) => await LoadUiAsync();
    }

    private async Task LoadUiAsync()
    {
        try
        {
            // A per-user folder under the temp directory keeps separate Windows accounts from
            // sharing one WebView2 profile.
            var userDataFolder = Path.Combine(Path.GetTempPath(), "ObraDorDiagnosticsWebView2", Environment.UserName);
            Directory.CreateDirectory(userDataFolder);
            var environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            await _webView.EnsureCoreWebView2Async(environment);
            _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
            _webView.CoreWebView2.Settings.AreDevToolsEnabled = true;
            // Subscribing before navigation means messages sent while the page loads are not lost.
            _webView.CoreWebView2.WebMessageReceived += WebMessageReceived;

            var htmlPath = ResolveHtmlPath();
            if (!File.Exists(htmlPath))
            {
                ShowMissingUi(htmlPath);
                return;
            }

            _webView.Source = new Uri(htmlPath);
            Activate();
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "화면 엔진(WebView2)을 시작하지 못했습니다.\r\n\r\n" + ex.Message,
                Text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// The message must be a JSON object with a string "action". A non-object, a missing property
    /// or a non-string value throws, and the failure is reported under the action "error". A JSON
    /// null gives "", which later fails as an unsupported action.
    /// </summary>
    private async void WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        string action;
        try
        {
            using var doc = JsonDocument.Parse(e.WebMessageAsJson);
            action = doc.RootElement.GetProperty("action").GetString() ?? "";
        }
        catch
        {
            await PostBackendResultAsync("error", false, "잘못된 UI 요청입니다.");
            return;
        }

        try
        {
            // Backend stdout is spliced in unparsed, so a script must print exactly one JSON value
            // or the injected call is malformed.
            var json = await ExecuteBackendAsync(action);
            await PostBackendJsonAsync(action, json);
        }
        catch (Exception ex)
        {
            await PostBackendResultAsync(action, false, ex.Message);
        }
    }

    private async Task<string> ExecuteBackendAsync(string action)
    {
        var root = ResolveRootPath();
        // An unknown action throws here, before any process starts.
        var scriptPath = action switch
        {
            "scan" => Path.Combine(root, "scripts", "Get-DiagnosticSnapshotJson.ps1"),
            "report" => Path.Combine(root, "scripts", "Save-DiagnosticReportJson.ps1"),
            "memory" => Path.Combine(root, "scripts", "Invoke-MemoryQuickTestJson.ps1"),
            "memoryGame" => Path.Combine(root, "scripts", "Invoke-MemoryGameFaultTestJson.ps1"),
            "testmem5" => Path.Combine(root, "scripts", "Start-TestMem5Json.ps1"),
            "stress" => Path.Combine(root, "scripts", "Invoke-CpuStressJson.ps1"),
            "stressLong" => Path.Combine(root, "scripts", "Invoke-LongStressJson.ps1"),
            "gpu" => Path.Combine(root, "tools", "ObraDorGpuStress", "bin", "Release", "net8.0", "ObraDorGpuStress.dll"),
            _ => throw new InvalidOperationException("지원하지 않는 작업입니다: " + action)
        };
        if (!File.Exists(scriptPath))
        {
            throw new FileNotFoundException("실행 파일을 찾을 수 없습니다.", scriptPath);
        }

        // "gpu" runs the built assembly through dotnet with a fixed duration of 3 and 128 MB of
        // VRAM. Every other action goes through powershell.
        var startInfo = action == "gpu"
            ? new ProcessStartInfo("dotnet", "\"" + scriptPath + "\" --duration 3 --vram-mb 128")
            : new ProcessStartInfo("powershell", BuildPowerShellArguments(scriptPath));
        startInfo.WorkingDirectory = root;
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        startInfo.StandardOutputEncoding = Encoding.UTF8;
        startInfo.StandardErrorEncoding = Encoding.UTF8;
        startInfo.CreateNoWindow = true;

        using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("백엔드 프로세스를 시작하지 못했습니다.");
        // Both pipes are drained before waiting for exit, because a child that fills an unread
        // pipe buffer would block and never exit.
        var stdoutTask = process.StandardOutput.ReadToEndAsync();
        var stderrTask = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        var stdout = await stdoutTask;
        var stderr = await stderrTask;
        if (process.ExitCode != 0)
        {
            // stderr is preferred as the error text, and stdout is used when stderr is blank.
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(stderr) ? stdout : stderr);
        }
        if (action == "gpu")
        {
            return WrapGpuOutput(stdout);
        }
        return stdout;
    }

    private static string BuildPowerShellArguments(string script)
    {
        // Doubling quotes keeps the path literal inside a single-quoted PowerShell string, so
        // C:\a'b becomes 'C:\a''b'.
        var escaped = script.Replace("'", "''");
        // UTF-8 without BOM makes the script's output match the UTF-8 decoding set on the
        // redirected stream.
        var command = "[Console]::OutputEncoding = [System.Text.UTF8Encoding]::new($false); " +
            "$OutputEncoding = [Console]::OutputEncoding; " +
            "& '" + escaped + "'";
        // -EncodedCommand takes Base64 of UTF-16LE text, which Encoding.Unicode produces, so the
        // command needs no command-line quoting.
        var encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(command));
        return "-NoProfile -ExecutionPolicy Bypass -EncodedCommand " + encodedCommand;
    }

    private static string WrapGpuOutput(string output)
    {
        // "a\r\n\r\nb\n" becomes {"ok":true,"lines":["a","b"]}, because empty lines are dropped.
        var lines = output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        return JsonSerializer.Serialize(new { ok = true, lines });
    }

    private async Task PostBackendJsonAsync(string action, string json)
    {
        // The guard skips the call if the page defines no bridge. Serializing the action turns it
        // into a quoted JavaScript string literal.
        var script = "window.obradorBridge && window.obradorBridge.onBackendResult(" +
            JsonSerializer.Serialize(action) + ",true," + json + ");";
        await _webView.CoreWebView2.ExecuteScriptAsync(script);
    }

    private async Task PostBackendResultAsync(string action, bool ok, string message)
    {
        // Serializing the message keeps quotes or newlines in exception text from breaking the
        // script.
        var payload = JsonSerializer.Serialize(new { ok, error = message });
        var script = "window.obradorBridge && window.obradorBridge.onBackendResult(" +
            JsonSerializer.Serialize(action) + "," + (ok ? "true" : "false") + "," + payload + ");";
        await _webView.CoreWebView2.ExecuteScriptAsync(script);
    }

    private string ResolveHtmlPath()
    {
        // The order is the explicit path, resolved against the current directory, then
        // ui/index.html beside the executable, then a mockup under the root.
        if (!string.IsNullOrWhiteSpace(_requestedPath))
        {
            return Path.GetFullPath(_requestedPath);
        }
        var bundled = Path.Combine(AppContext.BaseDirectory, "ui", "index.html");
        if (File.Exists(bundled))
        {
            return bundled;
        }
        return Path.Combine(ResolveRootPath(), "docs", "mockups", "pc-diagnostics-layout.html");
    }

    private static string ResolveRootPath()
    {
        // Walks up from the executable's directory to the first ancestor that holds both src and
        // scripts.
        DirectoryInfo? dir = new(AppContext.BaseDirectory);
        while (dir is not null)
        {
            if (Directory.Exists(Path.Combine(dir.FullName, "src")) && Directory.Exists(Path.Combine(dir.FullName, "scripts")))
            {
                return dir.FullName;
            }
            dir = dir.Parent;
        }
        // Without such an ancestor, the folder four levels above the base directory is returned
        // without checking that it exists.
        return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
    }

    private void ShowMissingUi(string htmlPath)
    {
        // The path is HTML-encoded before it replaces __PATH__, so characters such as < or &
        // display as text.
        var encoded = System.Net.WebUtility.HtmlEncode(htmlPath);
        var html = """
<!doctype html>
<html lang="ko">
<head>
<meta charset="utf-8">
<style>
body{font-family:'Malgun Gothic',sans-serif;background:#17202c;color:white;padding:32px}
.box{border:1px solid #506070;padding:24px;max-width:760px}
</style>
</head>
<body>
<div class="box">
<h1>예시컴퓨터 PC 진단 프로그램</h1>
<p>UI 파일을 찾지 못했습니다.</p>
<p>__PATH__</p>
</div>
</body>
</html>
""".Replace("__PATH__", encoded);
        _webView.NavigateToString(html);
    }
}
