/*
 * Records the executable's folder and the raw command line in static fields, runs MyForm until it
 * closes, then stops any sound and plays a closing wave synchronously.
 */
using System;
using System.Windows.Forms;
using System.IO;


static class Program
{
    // 実行ファイルのpath
    public static string folder = "";
    public static string[] cmds;
    [STAThread]
    public static void Main(string[] args)
    {
        // 実行ファイルのpath
        folder = Path.GetDirectoryName(Application.ExecutablePath);
        // Element 0 is the executable path itself, unlike the args parameter.
        cmds = Environment.GetCommandLineArgs();

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MyForm());
        ending();
    }


    static void ending()
    {
        Scr.StopSound();

        // Relies on a "wav" folder next to the executable.
        // 終了音鳴らす
        Scr.PlaySound2(Path.Combine(folder, "wav", "s40.wav"));
    }
}
