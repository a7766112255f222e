/*
 * Parses command-line options, opens a Direct3D 11 stress tester, and writes JSON records to
 * standard output. The tester holds one 1 MiB GPU buffer per requested megabyte. Each sample
 * copies a fixed 1 MiB byte pattern into every buffer and reports copies per second. Self-test
 * mode prints one sample tagged SELF_TEST_OK; otherwise a start record, one sample per loop
 * iteration and a complete record are printed. Any exception becomes a JSON error on standard
 * error with exit code 1.
 */
using System.Text.Json;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
internal static class Program
{
    private static int Main(string[] args)
    {
        try
        {
            var options = Options.Parse(args);
            // The using declaration disposes buffers, context and device when Main leaves the try
            // block, including by an exception.
            using var gpu = GpuStressTester.Create(options.VramMegabytes);

            if (options.SelfTest)
            {
                // Second 0 marks the self-test sample, since the timed loop starts at 1.
                var sample = gpu.RunSingleSample(0);
                Console.WriteLine("SELF_TEST_OK " + JsonSerializer.Serialize(sample));
                return 0;
            }

            Console.WriteLine(JsonSerializer.Serialize(new
            {
                type = "start",
                adapter = gpu.AdapterName,
                featureLevel = gpu.FeatureLevel.ToString(),
                vramMegabytes = options.VramMegabytes,
                durationSeconds = options.DurationSeconds
            }));

            for (int second = 1; second <= options.DurationSeconds; second++)
            {
                var sample = gpu.RunSingleSample(second);
                Console.WriteLine(JsonSerializer.Serialize(sample));
                // The sleep comes after each sample, so the run lasts DurationSeconds plus all
                // sample times, and Second is a loop count rather than measured time.
                Thread.Sleep(1000);
            }

            Console.WriteLine(JsonSerializer.Serialize(new { type = "complete", message = "OK" }));
            return 0;
        }
        catch (Exception ex)
        {
            // Errors go to standard error so standard output carries only start, sample and
            // complete records.
            Console.Error.WriteLine(JsonSerializer.Serialize(new { type = "error", status = "ERROR", message = ex.Message }));
            return 1;
        }
    }
}

internal sealed class Options
{
    public bool SelfTest { get; init; }
    public int DurationSeconds { get; init; } = 30;
    public int VramMegabytes { get; init; } = 256;

    public static Options Parse(string[] args)
    {
        var selfTest = args.Any(a => a.Equals("--self-test", StringComparison.OrdinalIgnoreCase));
        int duration = ReadInt(args, "--duration", 30, 1, 3600);
        // An explicit --vram-mb still overrides the smaller self-test default, clamped to 8..4096.
        int vram = ReadInt(args, "--vram-mb", selfTest ? 16 : 256, 8, 4096);
        return new Options { SelfTest = selfTest, DurationSeconds = duration, VramMegabytes = vram };
    }

    private static int ReadInt(string[] args, string name, int fallback, int min, int max)
    {
        // The loop stops one short of the end, so a trailing name with no value is ignored. A
        // value that does not parse is skipped and the search continues; for example "--duration
        // 9000" gives 3600 and "--duration x" gives 30.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i].Equals(name, StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(args[i + 1], out var value))
                return Math.Clamp(value, min, max);
        }
        return fallback;
    }
}

internal sealed partial class GpuStressTester : IDisposable
{
    private readonly ID3D11Device _device;
    private readonly ID3D11DeviceContext _context;
    private readonly List<ID3D11Buffer> _buffers = new();
    private readonly byte[] _pattern;

    private GpuStressTester(ID3D11Device device, ID3D11DeviceContext context, FeatureLevel featureLevel, string adapterName, int vramMegabytes)
    {
        _device = device;
        _context = context;
        FeatureLevel = featureLevel;
        AdapterName = adapterName;
        VramMegabytes = vramMegabytes;
        // The pattern is the same size as each buffer's ByteWidth.
        _pattern = BuildPattern(1024 * 1024);
        AllocateVramBuffers(vramMegabytes);
    }

    public string AdapterName { get; }
    public FeatureLevel FeatureLevel { get; }
    public int VramMegabytes { get; }

    public GpuSample RunSingleSample(int second)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        int updates = 0;

        foreach (var buffer in _buffers)
        {
            _context.UpdateSubresource(_pattern, buffer);
            updates++;
        }

        // Flush submits the queued copies without waiting for the GPU, so the timing covers
        // CPU-side submission.
        _context.Flush();
        watch.Stop();

        // The floor avoids division by zero; for example 256 copies in 0.05 s gives 5120.
        var opsPerSecond = updates / Math.Max(watch.Elapsed.TotalSeconds, 0.0001);

        return new GpuSample(
            Type: "sample",
            Second: second,
            Adapter: AdapterName,
            FeatureLevel: FeatureLevel.ToString(),
            Buffers: _buffers.Count,
            VramMegabytes: VramMegabytes,
            OperationsPerSecond: Math.Round(opsPerSecond, 2),
            Status: "OK",
            Message: "Direct3D buffer update completed");
    }

    public void Dispose()
    {
        // Buffers are released before the context and device that created them.
        foreach (var buffer in _buffers)
            buffer.Dispose();

        _context.Dispose();
        _device.Dispose();
    }

    private void AllocateVramBuffers(int vramMegabytes)
    {
        // One buffer is created per megabyte; Parse already guarantees at least 8.
        int count = Math.Max(1, vramMegabytes);

        for (int i = 0; i < count; i++)
        {
            var desc = new BufferDescription
            {
                ByteWidth = 1024 * 1024,
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.ShaderResource,
                CPUAccessFlags = CpuAccessFlags.None,
                MiscFlags = ResourceOptionFlags.None,
                StructureByteStride = 0
            };

            // CheckError throws on a failed HRESULT, so only created buffers reach the list.
            _device.CreateBuffer(desc, null, out ID3D11Buffer? buffer).CheckError();
            _buffers.Add(buffer!);
        }
    }

    private static byte[] BuildPattern(int length)
    {
        var data = new byte[length];
        for (int i = 0; i < data.Length; i++)
            data[i] = (byte)((i * 31) ^ (i >> 3));
        return data;
    }

    private static string GetAdapterName(ID3D11Device device)
    {
        // Any failure while querying the DXGI adapter falls back to a fixed name.
        try
        {
            using var dxgiDevice = device.QueryInterface<IDXGIDevice>();
            using var adapter = dxgiDevice.GetAdapter();
            return adapter.Description.Description;
        }
        catch
        {
            return "Direct3D Hardware Adapter";
        }
    }
}

/// <summary>
/// With default options, JsonSerializer writes these members under their declared PascalCase names.
/// </summary>
internal sealed record GpuSample(
    string Type,
    int Second,
    string Adapter,
    string FeatureLevel,
    int Buffers,
    int VramMegabytes,
    double OperationsPerSecond,
    string Status,
    string Message);
