using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Does the audio editor's part for one audio dialog: sets the work folder, the backup folder and
/// the selected tracks, then shows the dialog named first.
///   AudioDialogs.exe <Dialog> <tmpPath> <tmpBack> <track.wav>...
///   AudioDialogs.exe EditForm <helpN>
/// </summary>
static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Application.EnableVisualStyles();
		if (args[0] == "EditForm")
		{
			Application.Run(new EditForm(args[1]));
			return;
		}
		// トラックは作業フォルダ内のファイル名で指定
		SetData.tmpPath = Path.GetFullPath(args[1]);
		SetData.tmpBack = Path.GetFullPath(args[2]);
		SetData.SelectList = args.Skip(3).Select(t => Path.Combine(SetData.tmpPath, t)).ToArray();
		Application.Run((Form)Activator.CreateInstance(typeof(SetData).Assembly.GetType(args[0], true)));
	}
}
