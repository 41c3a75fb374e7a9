/*
 * Starts the WinForms launcher, using its own folder as the game folder and the skin loaded from
 * there.
 */
using MHAutoPatchNet.Config;

namespace MHAutoPatchNet;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // The game folder is the launcher's own folder.
        var gameDir = AppDomain.CurrentDomain.BaseDirectory;
        Application.Run(new MainForm(gameDir, ConfigLoader.LoadSkin(gameDir)));
    }
}
