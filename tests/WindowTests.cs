/*
 * Starts the built window and checks its refusals and where it navigates, reading the lines it
 * writes for each script and navigation.
 */
using System.Text.Json;

namespace ObraDor.Tests;

public class WindowTests
{
    [Fact]
    public void MessageThatIsNotJsonIsAnsweredAsABadRequest()
    {
        // The window answers a message it cannot parse under the action "error", which is what Ask
        // waits for.
        var (ok, payload) = Window.Ask("error", message: "hello");
        Assert.False(ok);
        Assert.Equal("잘못된 UI 요청입니다.", payload.GetProperty("error").GetString());
    }

    [Fact]
    public void UnknownActionIsRefusedByName()
    {
        var (ok, payload) = Window.Ask("nope");
        Assert.False(ok);
        Assert.Equal("지원하지 않는 작업입니다: nope", payload.GetProperty("error").GetString());
    }

    [Fact]
    public void WindowGoesToThePageInItsBuildOutput()
    {
        using var window = new Window();
        var page = Path.Combine(Window.Root, "src", "bin", "Release", "net48", "ui", "index.html");
        Assert.Equal("navigate: " + new Uri(page).AbsoluteUri, window.WaitFor("navigate: "));
    }

    [Fact]
    public void MissingPageShowsTheMissingUiPageNamingItsPath()
    {
        var page = Path.Combine(Path.GetTempPath(), "no page & such.html");
        using var window = new Window(page);
        window.WaitFor("navigate: ");
        Assert.Equal("<p>UI 파일을 찾지 못했습니다.</p>", window.WaitFor("<p>UI"));
        // The path's & is escaped for HTML, and the line starts with "/" because the temp path
        // does.
        Assert.Equal("<p>" + page.Replace("&", "&amp;") + "</p>", window.WaitFor("<p>/"));
    }
}
