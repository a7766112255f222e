// Stand-in for LibreHardwareMonitorLib and the sensors it reads (no registry here serves it). It
// reads the Linux hwmon files under HWMON_ROOT (default /sys/class/hwmon): each hwmon* folder is
// one hardware and each tempN_input one temperature sensor.
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType
{
    Motherboard,
    Cpu,
    GpuNvidia,
    GpuAmd,
    GpuIntel,
    Storage
}

public enum SensorType
{
    Temperature
}

public interface IHardware
{
    string Name { get; }
    HardwareType HardwareType { get; }
    IHardware[] SubHardware { get; }
    ISensor[] Sensors { get; }
    void Update();
}

public interface ISensor
{
    string Name { get; }
    SensorType SensorType { get; }
    float? Value { get; }
    Identifier Identifier { get; }
}

public sealed class Identifier
{
    private readonly string[] _parts;

    public Identifier(params string[] parts) => _parts = parts;

    public override string ToString() => "/" + string.Join("/", _parts);
}

public sealed class Computer
{
    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }
    public bool IsStorageEnabled { get; set; }
    public bool IsControllerEnabled { get; set; }
    public bool IsNetworkEnabled { get; set; }
    public bool IsPsuEnabled { get; set; }
    public bool IsBatteryEnabled { get; set; }

    public IList<IHardware> Hardware { get; private set; } = Array.Empty<IHardware>();

    // A root that does not exist throws here, as the real library does when it cannot open.
    public void Open()
    {
        var root = Environment.GetEnvironmentVariable("HWMON_ROOT") ?? "/sys/class/hwmon";
        Hardware = Directory.GetDirectories(root, "hwmon*").Order(StringComparer.Ordinal)
            .Select(folder => (IHardware)new HwmonHardware(folder)).ToList();
    }

    public void Close() => Hardware = Array.Empty<IHardware>();
}

internal sealed class HwmonHardware : IHardware
{
    public HwmonHardware(string folder)
    {
        Name = File.ReadAllText(Path.Combine(folder, "name")).Trim();
        HardwareType = Name switch
        {
            "coretemp" or "k10temp" => HardwareType.Cpu,
            "amdgpu" => HardwareType.GpuAmd,
            "nouveau" => HardwareType.GpuNvidia,
            "i915" => HardwareType.GpuIntel,
            "nvme" or "drivetemp" => HardwareType.Storage,
            _ => HardwareType.Motherboard
        };
        // tempN_input: N sits between "temp" and "_input".
        Sensors = Directory.GetFiles(folder, "temp*_input")
            .Select(file => int.Parse(Path.GetFileName(file)[4..^6]))
            .Order()
            .Select(index => (ISensor)new HwmonSensor(folder, index))
            .ToArray();
    }

    public string Name { get; }
    public HardwareType HardwareType { get; }
    public IHardware[] SubHardware { get; } = [];
    public ISensor[] Sensors { get; }

    public void Update()
    {
        foreach (HwmonSensor sensor in Sensors)
        {
            sensor.Read();
        }
    }
}

internal sealed class HwmonSensor : ISensor
{
    private readonly string _input;

    public HwmonSensor(string folder, int index)
    {
        _input = Path.Combine(folder, $"temp{index}_input");
        var label = Path.Combine(folder, $"temp{index}_label");
        Name = File.Exists(label) ? File.ReadAllText(label).Trim() : "Temperature " + index;
        Identifier = new Identifier(Path.GetFileName(folder), "temperature", index.ToString());
    }

    public string Name { get; }
    public SensorType SensorType => SensorType.Temperature;
    public float? Value { get; private set; }
    public Identifier Identifier { get; }

    internal void Read()
    {
        try
        {
            // hwmon gives millidegrees Celsius.
            Value = int.TryParse(File.ReadAllText(_input), out var millidegrees) ? millidegrees / 1000f : null;
        }
        catch (IOException)
        {
            // hwmon answers a read of a sensor that is asleep or gone with an error: no reading.
            Value = null;
        }
    }
}
