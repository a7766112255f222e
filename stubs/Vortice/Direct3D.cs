// Stand-in for Direct3D 11 and a GPU (a device these machines lack; the real Vortice package loads
// but fails at d3d11.dll). Only what the GPU stress tool calls, with the real package's signatures;
// the device's work is done in memory.
namespace Vortice.Direct3D;

public enum FeatureLevel
{
    Level_11_0 = 0xb000,
    Level_11_1 = 0xb100
}

public enum DriverType
{
    Hardware = 1
}

public readonly struct Result
{
    public static readonly Result Ok = new();

    // The stand-in fails no call, so there is never an error to throw.
    public void CheckError()
    {
    }
}

public abstract class ComObject : IDisposable
{
    public void Dispose()
    {
    }
}
