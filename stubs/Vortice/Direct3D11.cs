// Stand-in for Direct3D 11 (see Direct3D.cs): a device whose buffers are memory really allocated
// and really written.
using System.Runtime.InteropServices;
using Vortice.Direct3D;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Vortice.Direct3D11;

[Flags]
public enum DeviceCreationFlags
{
    None = 0
}

public enum ResourceUsage
{
    Default = 0
}

[Flags]
public enum BindFlags
{
    ShaderResource = 0x8
}

[Flags]
public enum CpuAccessFlags
{
    None = 0
}

[Flags]
public enum ResourceOptionFlags
{
    None = 0
}

public struct BufferDescription
{
    public uint ByteWidth;
    public ResourceUsage Usage;
    public BindFlags BindFlags;
    public CpuAccessFlags CPUAccessFlags;
    public ResourceOptionFlags MiscFlags;
    public uint StructureByteStride;
}

public struct SubresourceData
{
}

public static class D3D11
{
    public static Result D3D11CreateDevice(IntPtr adapterPtr, DriverType driverType, DeviceCreationFlags flags, FeatureLevel[] featureLevels,
        out ID3D11Device device, out FeatureLevel featureLevel, out ID3D11DeviceContext immediateContext)
    {
        device = new ID3D11Device();
        featureLevel = featureLevels[0];
        immediateContext = new ID3D11DeviceContext();
        return Result.Ok;
    }
}

public class ID3D11Resource : ComObject
{
}

public sealed class ID3D11Buffer : ID3D11Resource
{
    internal ID3D11Buffer(uint byteWidth) => Memory = new byte[byteWidth];

    internal byte[] Memory { get; }
}

public sealed class ID3D11Device : ComObject
{
    public Result CreateBuffer(BufferDescription description, SubresourceData? initialData, out ID3D11Buffer buffer)
    {
        buffer = new ID3D11Buffer(description.ByteWidth);
        return Result.Ok;
    }

    // A Direct3D device is also a DXGI device; that is the one interface asked of it.
    public T QueryInterface<T>() where T : ComObject => (T)(ComObject)new IDXGIDevice();
}

public sealed class ID3D11DeviceContext : ComObject
{
    public void UpdateSubresource<T>(T[] data, ID3D11Resource resource, uint subresource = 0, uint rowPitch = 0, uint depthPitch = 0, Box? region = null)
        where T : unmanaged
    {
        MemoryMarshal.AsBytes(data.AsSpan()).CopyTo(((ID3D11Buffer)resource).Memory);
    }

    // Every copy is done when UpdateSubresource returns, so nothing is queued.
    public void Flush()
    {
    }
}
