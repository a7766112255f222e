/*
 * Drives the built window one action at a time through Window.Ask, which starts it, posts a
 * message and parses the onBackendResult call it prints, then checks each payload; the long stress
 * test runs its PowerShell script directly through Window.Run. Scan and long stress read the hwmon
 * tree from SensorReaderTests.WriteTree, whose largest CPU reading in range, 45.678 °C, rounds to
 * the 45.7 they expect.
 */
using System.Text.Json;

namespace ObraDor.Tests;

public class BackendScriptTests
{
    private static double CpuMax(JsonElement sensors) => sensors.GetProperty("cpuMax").GetDouble();

    [Fact]
    public void ScanAnswersThisPcAndTheSensorReadersTemperatures()
    {
        // The tree's path becomes HWMON_ROOT for the window, so its scan reads these files rather
        // than the machine's sensors.
        var (ok, payload) = Window.Ask("scan", SensorReaderTests.WriteTree());
        Assert.True(ok);
        Assert.Equal(Environment.ProcessorCount, payload.GetProperty("logicalProcessors").GetInt32());
        Assert.Equal(45.7, CpuMax(payload.GetProperty("sensors")));
    }

    [Fact]
    public void ReportSavesTheSnapshotToTheFileItNames()
    {
        var (ok, payload) = Window.Ask("report");
        Assert.True(ok);
        var path = payload.GetProperty("path").GetString()!;
        Assert.True(JsonDocument.Parse(File.ReadAllText(path)).RootElement.TryGetProperty("logicalProcessors", out _));
        // The saved report is removed so repeated runs leave no files behind.
        File.Delete(path);
    }

    [Theory]
    [InlineData("memory", 256, 1)]
    [InlineData("memoryGame", 512, 3)]
    public void MemoryTestsReadBackWhatTheyWrote(string action, int megabytes, int passes)
    {
        var (ok, payload) = Window.Ask(action);
        Assert.True(ok);
        Assert.Equal(megabytes, payload.GetProperty("megabytes").GetInt32());
        Assert.Equal(passes, payload.GetProperty("passes").GetInt32());
        Assert.Equal(0, payload.GetProperty("errors").GetInt32());
        Assert.True(payload.GetProperty("ok").GetBoolean());
    }

    [Fact]
    public void TestMem5FailsNamingItsPathUntilItIsThereThenStartsIt()
    {
        var folder = Path.Combine(Window.Root, "tools", "TestMem5");
        var exe = Path.Combine(folder, "TM5.exe");
        // The folder is removed first so the first ask finds no TM5.exe, whatever an earlier run
        // left.
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
        var (ok, payload) = Window.Ask("testmem5");
        Assert.False(ok);
        Assert.Contains(exe, payload.GetProperty("error").GetString());

        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(Window.Root, "stubs", "TestMem5", "TM5.exe"), exe);
        (ok, payload) = Window.Ask("testmem5");
        Assert.True(ok);
        Assert.True(payload.GetProperty("started").GetBoolean());
        Assert.Equal(exe, payload.GetProperty("path").GetString());
        var log = Path.Combine(folder, "TM5.log");
        // A log in the folder containing "started" shows the launched program really ran; the wait
        // allows it ten seconds to appear.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllText(log).Contains("started"), TimeSpan.FromSeconds(10)));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void StressKeepsEveryProcessorBusy()
    {
        var (ok, payload) = Window.Ask("stress");
        Assert.True(ok);
        Assert.Equal(Environment.ProcessorCount, payload.GetProperty("threads").GetInt32());
        Assert.True(payload.GetProperty("operations").GetInt64() > 0);
    }

    [Fact]
    public void LongStressTakesTheTemperaturesBeforeAndAfter()
    {
        var script = Path.Combine(Window.Root, "scripts", "Invoke-LongStressJson.ps1");
        // Two seconds keep the run short; the script gets the same tree, whose files never change,
        // so the before and after maxima are both 45.7.
        var (exitCode, lines) = Window.Run("powershell", ["-NoProfile", "-File", script, "-Seconds", "2"], SensorReaderTests.WriteTree());
        Assert.Equal(0, exitCode);
        var json = JsonDocument.Parse(Assert.Single(lines)).RootElement;
        Assert.Equal(45.7, CpuMax(json.GetProperty("before")));
        Assert.Equal(45.7, CpuMax(json.GetProperty("after")));
        Assert.Equal(2, json.GetProperty("stress").GetProperty("seconds").GetInt32());
    }
}
