/*
 * Enables visual styles, then runs Form1's message loop on an STA thread until the form closes.
 */
using System;
using System.Windows.Forms;

// DownVideo の起動: Form1 を作って走らせるだけ。
static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new Form1());
    }
}
