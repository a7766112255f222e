// Stand-in for the WebView2 control (the Edge renderer, which these machines lack): it shows
// nothing and hands each navigation to the stand-in CoreWebView2 in Core.cs.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms;

public class WebView2 : Control
{
    private Uri? _source;

    public Color DefaultBackgroundColor { get; set; } = Color.White;

    public CoreWebView2 CoreWebView2 { get; private set; } = null!;

    public Uri? Source
    {
        get => _source;
        set
        {
            _source = value;
            CoreWebView2.Navigate(value!.AbsoluteUri);
        }
    }

    public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
    {
        CoreWebView2 ??= new CoreWebView2(this);
        return Task.CompletedTask;
    }

    public void NavigateToString(string htmlContent) => CoreWebView2.Navigate(htmlContent);
}
