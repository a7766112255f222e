using System.Diagnostics;

namespace ElleBex;

// The SDK generates this class only for .NET 6+ Windows Forms projects; net48 gets it here.
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

internal static class ProcessExtensions
{
    // Process.WaitForExitAsync is .NET 5+; on net48 a pool thread does the blocking wait.
    public static Task WaitForExitAsync(this Process process) => Task.Run(() => process.WaitForExit());
}
