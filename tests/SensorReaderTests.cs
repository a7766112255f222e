/*
 * Builds a fake hwmon tree and runs the sensor reader tool over it through HWMON_ROOT, checking
 * the one JSON line it prints: the per-kind maxima and each reading, or the failure object and
 * exit code 2 when the root is missing. BackendScriptTests uses the same tree, so its expected
 * values follow from here.
 */
using System.Text.Json;

namespace ObraDor.Tests;

public class SensorReaderTests
{
    private static readonly string _reader = Path.Combine(Window.Root, "tools", "ObraDorSensorReader", "bin", "Release", "net8.0", "ObraDorSensorReader.dll");

    // A hwmon tree: a CPU with a reading that needs rounding and one above 130 °C, an AMD GPU, an
    // NVMe drive and a board chip.
    internal static string WriteTree()
    {
        var root = Directory.CreateTempSubdirectory("hwmon").FullName;
        // Each row is a chip name followed by its tempN_input values in millidegrees, N counting
        // from 1; the folders are hwmon0 to hwmon3 in row order.
        string[][] chips = [["coretemp", "45678", "131000"], ["amdgpu", "61000"], ["nvme", "38000"], ["nct6798", "52000"]];
        for (var i = 0; i < chips.Length; i++)
        {
            var folder = Directory.CreateDirectory(Path.Combine(root, "hwmon" + i)).FullName;
            File.WriteAllText(Path.Combine(folder, "name"), chips[i][0] + "\n");
            for (var n = 1; n < chips[i].Length; n++)
            {
                File.WriteAllText(Path.Combine(folder, $"temp{n}_input"), chips[i][n] + "\n");
            }
        }
        // Only the CPU's first sensor gets a label; every other sensor is named "Temperature N".
        File.WriteAllText(Path.Combine(root, "hwmon0", "temp1_label"), "Package id 0\n");
        return root;
    }

    [Fact]
    public void ReaderPrintsTheMaximaAndEveryReading()
    {
        var (exitCode, lines) = Window.Run("dotnet", [_reader], WriteTree());
        Assert.Equal(0, exitCode);
        var json = JsonDocument.Parse(Assert.Single(lines)).RootElement;
        Assert.True(json.GetProperty("available").GetBoolean());
        // 45678 millidegrees is 45.678 °C, rounded to 45.7; the 131 °C reading is listed below yet
        // left out of this maximum.
        Assert.Equal(45.7, json.GetProperty("cpuMax").GetDouble());
        Assert.Equal(61, json.GetProperty("gpuMax").GetDouble());
        // The board chip's reading is the motherboard maximum; the drive's counts toward none.
        Assert.Equal(52, json.GetProperty("motherboardMax").GetDouble());
        var sensors = json.GetProperty("sensors").EnumerateArray()
            .Select(s => (s.GetProperty("hardwareType").GetString(), s.GetProperty("sensor").GetString(), s.GetProperty("celsius").GetDouble()));
        Assert.Equal(
            [("Cpu", "Package id 0", 45.7), ("Cpu", "Temperature 2", 131), ("GpuAmd", "Temperature 1", 61), ("Storage", "Temperature 1", 38), ("Motherboard", "Temperature 1", 52)],
            sensors);
    }

    [Fact]
    public void MissingRootGivesTheFailureObjectAndExitCode2()
    {
        // The folder does not exist, so listing hwmon folders under it fails.
        var (exitCode, lines) = Window.Run("dotnet", [_reader], Path.Combine(Path.GetTempPath(), "no-hwmon-here"));
        Assert.Equal(2, exitCode);
        var json = JsonDocument.Parse(Assert.Single(lines)).RootElement;
        Assert.False(json.GetProperty("available").GetBoolean());
        Assert.Contains("no-hwmon-here", json.GetProperty("error").GetString());
        Assert.Equal("LibreHardwareMonitorLib", json.GetProperty("source").GetString());
    }
}
