// Stand-in for DXGI (see Direct3D.cs): the adapter it names is this stand-in.
using Vortice.Direct3D;

namespace Vortice.DXGI;

public struct AdapterDescription
{
    public string Description;
}

public sealed class IDXGIAdapter : ComObject
{
    public AdapterDescription Description => new() { Description = "Direct3D 11 stand-in (memory, no GPU)" };
}

public sealed class IDXGIDevice : ComObject
{
    public IDXGIAdapter GetAdapter() => new();
}
