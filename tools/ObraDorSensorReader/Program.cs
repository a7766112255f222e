/*
 * Reads hardware sensors through LibreHardwareMonitor and prints a single compact JSON line to
 * standard output. Main calls ReadSensors, which opens a Computer with network monitoring
 * disabled, refreshes each hardware item and its sub-hardware, and walks their sensors through
 * EnumerateSensors. The payload lists each sensor with a finite reading, plus the highest CPU, GPU
 * and motherboard temperature, which RoundOrNull turns into null when a category has none. If
 * anything throws, Main prints a failure object with available false and exits with 2 instead of
 * 0.
 */
using System.Text;
using System.Text.Json;
using LibreHardwareMonitor.Hardware;

namespace ObraDorSensorReader
{
    internal static class Program
    {
        private static int Main()
        {
            try
            {
                var payload = ReadSensors();
                // The encoding is set before writing so that non-ASCII hardware or sensor names
                // reach the reader as UTF-8.
                Console.OutputEncoding = Encoding.UTF8;
                var json = JsonSerializer.Serialize(
                    payload,
                    new JsonSerializerOptions
                    {
                        WriteIndented = false
                    });
                Console.WriteLine(json);
                return 0;
            }
            catch (Exception ex)
            {
                // The encoding is set again here because an exception from ReadSensors skips the
                // assignment in the try block.
                Console.OutputEncoding = Encoding.UTF8;
                var failure = new
                {
                    available = false,
                    error = ex.Message,
                    source = "LibreHardwareMonitorLib"
                };
                Console.WriteLine(JsonSerializer.Serialize(failure));
                // The failure JSON still goes to standard output, so a caller can check either the
                // exit code or the available field.
                return 2;
            }
        }

        private static object ReadSensors()
        {
            var computer = new Computer
            {
                IsCpuEnabled = true,
                IsGpuEnabled = true,
                IsMemoryEnabled = true,
                IsMotherboardEnabled = true,
                IsStorageEnabled = true,
                IsControllerEnabled = true,
                IsNetworkEnabled = false,
                IsPsuEnabled = true,
                IsBatteryEnabled = true
            };

            var sensors = new List<object>();
            var cpuTemperatures = new List<float>();
            var gpuTemperatures = new List<float>();
            var motherboardTemperatures = new List<float>();

            // Open must come before Hardware is enumerated, and the finally block closes the
            // Computer even when a read throws midway.
            computer.Open();
            try
            {
                foreach (var hardware in computer.Hardware)
                {
                    // Sub-hardware is updated explicitly so the sensors that EnumerateSensors
                    // yields from it carry fresh values.
                    hardware.Update();
                    foreach (var child in hardware.SubHardware)
                    {
                        child.Update();
                    }

                    foreach (var sensor in EnumerateSensors(hardware))
                    {
                        // Sensors with no reading are skipped. Readings of every sensor type, such
                        // as fan speed or load, still go into the list under the field name
                        // celsius.
                        if (sensor.Value is not { } celsius)
                        {
                            continue;
                        }

                        if (!float.IsFinite(celsius))
                        {
                            continue;
                        }

                        // Only Temperature readings strictly between 0 and 130 count toward the
                        // maxima, so 0 or 130 is listed but not counted. Storage and other
                        // hardware types are listed but get no maximum.
                        if (sensor.SensorType == SensorType.Temperature && celsius > 0 && celsius < 130)
                        {
                            if (hardware.HardwareType == HardwareType.Cpu)
                            {
                                cpuTemperatures.Add(celsius);
                            }
                            else if (hardware.HardwareType == HardwareType.GpuNvidia
                                || hardware.HardwareType == HardwareType.GpuAmd
                                || hardware.HardwareType == HardwareType.GpuIntel)
                            {
                                gpuTemperatures.Add(celsius);
                            }
                            else if (hardware.HardwareType == HardwareType.Motherboard)
                            {
                                motherboardTemperatures.Add(celsius);
                            }
                        }

                        sensors.Add(new
                        {
                            hardware = hardware.Name,
                            hardwareType = hardware.HardwareType.ToString(),
                            sensor = sensor.Name,
                            sensorType = sensor.SensorType.ToString(),
                            celsius = Math.Round(celsius, 1),
                            identifier = sensor.Identifier.ToString()
                        });
                    }
                }

                // For example, CPU readings of 41.2 and 67.46 give cpuMax 67.5, while an empty GPU
                // list gives null.
                return new
                {
                    available = true,
                    source = "LibreHardwareMonitorLib",
                    cpuMax = RoundOrNull(cpuTemperatures.Count > 0 ? cpuTemperatures.Max() : null),
                    gpuMax = RoundOrNull(gpuTemperatures.Count > 0 ? gpuTemperatures.Max() : null),
                    motherboardMax = RoundOrNull(motherboardTemperatures.Count > 0 ? motherboardTemperatures.Max() : null),
                    sensors
                };
            }
            finally
            {
                computer.Close();
            }
        }

        /// <summary>
        /// Yields the item's own sensors first, then each direct child's. Children of children are
        /// not visited.
        /// </summary>
        private static IEnumerable<ISensor> EnumerateSensors(IHardware hardware)
        {
            foreach (var sensor in hardware.Sensors)
            {
                yield return sensor;
            }

            foreach (var child in hardware.SubHardware)
            {
                foreach (var sensor in child.Sensors)
                {
                    yield return sensor;
                }
            }
        }

        private static double? RoundOrNull(float? value)
        {
            // The float is widened to double before rounding to one decimal place.
            return value is null ? null : Math.Round(value.Value, 1);
        }
    }
}
