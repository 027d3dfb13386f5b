using System;
using System.IO;

/// <summary>
/// Undo backups of the audio dialogs: each run copies the working folder to tmpBack/N and records
/// its undo label as line N of tmpBack/undo.txt. No UI access: called from worker threads.
/// </summary>
static class method1
{
	// 作業フォルダを backRoot\N (未使用の番号) にコピー
	public static void CopyFolderWithSequentialName(string src, string backRoot)
	{
		Directory.CreateDirectory(backRoot);
		int n = 1;
		while (Directory.Exists(Path.Combine(backRoot, n.ToString())))
		{
			n++;
		}
		SetFile.CopyDirectory(src, Path.Combine(backRoot, n.ToString()));
	}

	// 元に戻すラベルを一覧ファイルに追記
	public static void addText(string label)
	{
		File.AppendAllText(Path.Combine(SetData.tmpBack, "undo.txt"), label + Environment.NewLine);
	}
}
