/*
 * Runs the built GPU stress tool under dotnet and checks the JSON lines it prints: a run's start,
 * per-second samples and completion, the self-test line, option clamping, and the window's gpu
 * action that relays those lines. RunTool puts the tool's path before the given options, requires
 * exit code 0 and parses every output line as JSON.
 */
using System.Text.Json;

namespace ObraDor.Tests;

public class GpuStressTests
{
    private static readonly string _tool = Path.Combine(Window.Root, "tools", "ObraDorGpuStress", "bin", "Release", "net8.0", "ObraDorGpuStress.dll");

    private static JsonElement[] RunTool(params string[] args)
    {
        var (exitCode, lines) = Window.Run("dotnet", args.Prepend(_tool));
        Assert.Equal(0, exitCode);
        return lines.Select(line => JsonDocument.Parse(line).RootElement).ToArray();
    }

    [Fact]
    public void RunPrintsStartASampleEachSecondAndComplete()
    {
        // Two seconds give four lines: start, a sample for seconds 1 and 2, then complete.
        var lines = RunTool("--duration", "2", "--vram-mb", "8");
        Assert.Equal(4, lines.Length);
        Assert.Equal("start", lines[0].GetProperty("type").GetString());
        Assert.False(string.IsNullOrEmpty(lines[0].GetProperty("adapter").GetString()));
        // Create lists Level_11_1 first and device creation returns the first level it is given,
        // so 11_1 is expected.
        Assert.Equal("Level_11_1", lines[0].GetProperty("featureLevel").GetString());
        Assert.Equal(8, lines[0].GetProperty("vramMegabytes").GetInt32());
        Assert.Equal(2, lines[0].GetProperty("durationSeconds").GetInt32());
        for (var second = 1; second <= 2; second++)
        {
            // Sample lines use capitalised property names, unlike the start and complete lines.
            Assert.Equal("sample", lines[second].GetProperty("Type").GetString());
            Assert.Equal(second, lines[second].GetProperty("Second").GetInt32());
            Assert.Equal(8, lines[second].GetProperty("Buffers").GetInt32());
            Assert.Equal("OK", lines[second].GetProperty("Status").GetString());
        }
        Assert.Equal("complete", lines[3].GetProperty("type").GetString());
    }

    [Fact]
    public void SelfTestPrintsOnlyItsOneSample()
    {
        var (exitCode, lines) = Window.Run("dotnet", [_tool, "--self-test"]);
        Assert.Equal(0, exitCode);
        var line = Assert.Single(lines);
        Assert.StartsWith("SELF_TEST_OK ", line);
        Assert.Equal(16, JsonDocument.Parse(line["SELF_TEST_OK ".Length..]).RootElement.GetProperty("Buffers").GetInt32());
    }

    [Fact]
    public void OptionsOutOfRangeAreClamped()
    {
        // Zero seconds is raised to 1 and 1 MB to 8, the smallest values the tool allows.
        var start = RunTool("--duration", "0", "--vram-mb", "1")[0];
        Assert.Equal(1, start.GetProperty("durationSeconds").GetInt32());
        Assert.Equal(8, start.GetProperty("vramMegabytes").GetInt32());
    }

    [Fact]
    public void GpuActionAnswersTheToolsLines()
    {
        var (ok, payload) = Window.Ask("gpu");
        Assert.True(ok);
        var types = payload.GetProperty("lines").EnumerateArray()
            .Select(line => JsonDocument.Parse(line.GetString()!).RootElement)
            .Select(line => line.TryGetProperty("type", out var type) ? type.GetString() : line.GetProperty("Type").GetString());
        Assert.Equal(["start", "sample", "sample", "sample", "complete"], types);
    }
}
