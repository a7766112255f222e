/*
 * Runs the shell form, passing it the first command-line argument or null.
 */
namespace ElleBex;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        Application.Run(new ShellForm(args.FirstOrDefault()));
    }
}
