// Stand-in for the WebView2 runtime (the Edge renderer, which these machines lack). It renders
// nothing and runs no script: navigations and scripts go to standard output, and from the first
// navigation on each line of standard input is raised as WebMessageReceived, as the page's
// chrome.webview.postMessage would send it.
using System.Text;

namespace Microsoft.Web.WebView2.Core;

public sealed class CoreWebView2Environment
{
    public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null, string? userDataFolder = null) =>
        Task.FromResult(new CoreWebView2Environment());
}

public sealed class CoreWebView2Settings
{
    public bool AreDefaultContextMenusEnabled { get; set; } = true;
    public bool AreDevToolsEnabled { get; set; } = true;
}

public sealed class CoreWebView2WebMessageReceivedEventArgs : EventArgs
{
    internal CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson) => WebMessageAsJson = webMessageAsJson;

    public string WebMessageAsJson { get; }
}

public sealed class CoreWebView2
{
    // UTF-8 whatever the locale, so Korean text reaches a reader undamaged.
    private static readonly TextWriter _output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
    private readonly Control _host;
    private bool _listening;

    internal CoreWebView2(Control host) => _host = host;

    public CoreWebView2Settings Settings { get; } = new();

    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

    public Task<string> ExecuteScriptAsync(string javaScript)
    {
        // One line a script, so a reader can take the answers line by line.
        _output.WriteLine(javaScript.Replace("\r", "").Replace('\n', ' '));
        return Task.FromResult("null");
    }

    internal void Navigate(string target)
    {
        _output.WriteLine("navigate: " + target);
        if (_listening)
        {
            return;
        }
        _listening = true;
        new Thread(() =>
        {
            string? line;
            while ((line = Console.ReadLine()) is not null)
            {
                var message = line;
                // Raised on the UI thread, as the real control raises its events.
                _host.BeginInvoke(new Action(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message))));
            }
        }) { IsBackground = true }.Start();
    }
}
