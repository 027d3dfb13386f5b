/*
 * A dialog that removes the span between two times, given in seconds, from each file in
 * SetData.SelectList using tools/ffmpeg.exe. After the inputs are checked it disables the
 * controls, calls method1 with SetData.tmpPath and SetData.tmpBack, and adds an undo label. Each
 * file then gets its own task: ffmpeg copies the part before the start and the part after the end,
 * joins them through a concat list file, and the joined file replaces the source. The form closes
 * once all tasks have ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;

public class TrimWavForm : Form
{
	private TextBox _startBox;
	private TextBox _endBox;
	private Button _executeButton;
	private Button _cancelButton;


	public TrimWavForm()
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		this.Text = "範囲削除";
		this.Width = 300;
		this.Height = 180;

		Label lblStart = new Label() { Text = "再生位置1（開始秒）", Left = 10, Top = 20, Width = 120 };
		_startBox = new TextBox() { Left = 140, Top = 15, Width = 100, Text = "0.0" };

		Label lblEnd = new Label() { Text = "再生位置2（終了秒）", Left = 10, Top = 60, Width = 120 };
		_endBox = new TextBox() { Left = 140, Top = 55, Width = 100, Text = "0.0" };

		_executeButton = new Button() { Text = "実行", Left = 40, Top = 100, Width = 80 };
		_executeButton.Click += async (s, e) =>
		{
			await ExecuteAsync();
		};

		_cancelButton = new Button() { Text = "キャンセル", Left = 150, Top = 100, Width = 80 };
		_cancelButton.Click += (s, e) => this.Close();

		this.Controls.Add(lblStart);
		this.Controls.Add(_startBox);
		this.Controls.Add(lblEnd);
		this.Controls.Add(_endBox);
		this.Controls.Add(_executeButton);
		this.Controls.Add(_cancelButton);
	}

	private async Task ExecuteAsync()
	{
		// 入力チェック
		if (!double.TryParse(_startBox.Text.Trim(), out double startSec))
		{
			MessageBox.Show("再生位置1に正しい数値を入力してください。");
			return;
		}
		if (!double.TryParse(_endBox.Text.Trim(), out double endSec))
		{
			MessageBox.Show("再生位置2に正しい数値を入力してください。");
			return;
		}
		// Equal values are rejected as well, so the span to remove is never empty.
		if (startSec >= endSec)
		{
			MessageBox.Show("再生位置1は再生位置2より前である必要があります。");
			return;
		}

		string ffmpegPath = Path.Combine(Application.StartupPath, "tools", "ffmpeg.exe");
		if (!File.Exists(ffmpegPath))
		{
			MessageBox.Show("ffmpeg.exe が tools フォルダに存在しません。");
			return;
		}

		foreach (Control control in Controls)
		{
			control.Enabled = false;
		}

		await Task.Run(() =>
		{
			method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
			method1.addText("指定した範囲を削除を元に戻す(&U)\tCtrl + Z");
		});

		// 並列処理
		var tasks = SetData.SelectList.Select(filePath => Task.Run(() =>
		{
			try
			{
				string baseName = Path.GetFileNameWithoutExtension(filePath);
				string tempBefore = Path.Combine(Path.GetDirectoryName(filePath), baseName + "_temp_before.wav");
				string tempAfter = Path.Combine(Path.GetDirectoryName(filePath), baseName + "_temp_after.wav");
				string tempFinal = Path.Combine(Path.GetDirectoryName(filePath), baseName + "_temp_final.wav");

				// 最初の部分（後ろの部分と同じく元の形式のままコピーし、結合する二つの形式をそろえる。
				// 切れ目はパケット単位なので数ミリ秒ずれる）。秒数の小数点はカルチャによらず "." で書く
				RunFFmpeg(ffmpegPath, FormattableString.Invariant($"-y -i \"{filePath}\" -ss 0 -t {startSec} -acodec copy \"{tempBefore}\""));

				// 後ろの部分
				RunFFmpeg(ffmpegPath, FormattableString.Invariant($"-y -i \"{filePath}\" -ss {endSec} -acodec copy \"{tempAfter}\""));

				// concatリスト作成
				string listFile = Path.Combine(Path.GetDirectoryName(filePath), baseName + "_concat.txt");
				// For example, with start 2.5 and end 4, the two parts are 0 to 2.5 s and 4 s to
				// the end, so 1.5 s is removed.
				File.WriteAllText(listFile, $"file '{tempBefore}'\nfile '{tempAfter}'");

				// wavファイルを1つに結合
				RunFFmpeg(ffmpegPath, $"-y -f concat -safe 0 -i \"{listFile}\" -c copy \"{tempFinal}\"");

				// 元のファイルを上書き
				File.Copy(tempFinal, filePath, true);

				// 一時ファイル削除
				File.Delete(tempBefore);
				File.Delete(tempAfter);
				File.Delete(tempFinal);
				File.Delete(listFile);
			}
			catch (Exception ex)
			{
				MessageBox.Show($"ファイル: {filePath}\nエラー: {ex.Message}");
			}
		}));

		// Each task catches its own exceptions, so WhenAll waits for every file and does not throw
		// when one file fails.
		await Task.WhenAll(tasks);

		this.Close();
	}

	/// <summary>
	/// A nonzero exit code throws, so the calling task skips the overwrite for that file.
	/// </summary>
	private void RunFFmpeg(string exePath, string arguments)
	{
		ProcessStartInfo psi = new ProcessStartInfo
		{
			FileName = exePath,
			Arguments = arguments,
			CreateNoWindow = true,
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};

		using (var proc = Process.Start(psi))
		{
			// 標準エラーを最後まで読む（読まないとパイプが埋まり ffmpeg が止まる）
			proc.StandardError.ReadToEnd();
			proc.WaitForExit();
			// 失敗した手順の出力で元のファイルを上書きしない
			if (proc.ExitCode != 0) throw new Exception($"ffmpeg.exe がエラーで終了しました（終了コード {proc.ExitCode}）。");
		}
	}
}
