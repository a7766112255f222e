using Vortice.Direct3D;
using Vortice.Direct3D11;

internal sealed partial class GpuStressTester
{
    public static GpuStressTester Create(int vramMegabytes)
    {
        // Level 11_1 first, so a device that has it gets it; 11_0 is the least the tester needs.
        D3D11.D3D11CreateDevice(
            IntPtr.Zero,
            DriverType.Hardware,
            DeviceCreationFlags.None,
            new[] { FeatureLevel.Level_11_1, FeatureLevel.Level_11_0 },
            out var device,
            out var featureLevel,
            out var context).CheckError();
        return new GpuStressTester(device, context, featureLevel, GetAdapterName(device), vramMegabytes);
    }
}
