/*
 * A dialog that applies a pan value from 0 to 100 to each file in SetData.SelectList with
 * tools/ffmpeg.exe. After validation it disables the controls, calls method1 with SetData.tmpPath
 * and SetData.tmpBack on a worker thread and adds an undo label. It then processes the files in
 * parallel: each file is converted to two channels in a temporary file and written back through a
 * pan filter. The form closes after every file has been processed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

public class PanForm : Form
{
	private TextBox panTextBox;
	private Button applyButton;
	private Button cancelButton;

	public PanForm()
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		// 説明ラベル
		Label label = new Label();
		label.Text = "パン (0=左, 50=中央, 100=右)";
		label.AutoSize = true;
		label.Top = 20;
		label.Left = 20;

		// 入力欄
		panTextBox = new TextBox();
		panTextBox.Text = "50";
		panTextBox.Top = label.Bottom + 10;
		panTextBox.Left = 20;
		panTextBox.Width = 100;

		// 実行ボタン
		applyButton = new Button();
		applyButton.Text = "実行";
		applyButton.Top = panTextBox.Bottom + 20;
		applyButton.Left = 20;
		applyButton.Click += ApplyButton_Click;

		// キャンセルボタン
		cancelButton = new Button();
		cancelButton.Text = "キャンセル";
		cancelButton.Top = panTextBox.Bottom + 20;
		cancelButton.Left = applyButton.Right + 10;
		cancelButton.Click += (s, e) => this.Close();

		// フォーム
		this.Controls.Add(label);
		this.Controls.Add(panTextBox);
		this.Controls.Add(applyButton);
		this.Controls.Add(cancelButton);

		this.Text = "パンの設定";
		this.StartPosition = FormStartPosition.CenterParent;
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.ClientSize = new System.Drawing.Size(300, cancelButton.Bottom + 20);
	}

	private async void ApplyButton_Click(object sender, EventArgs e)
	{
		// Text that is not an integer, such as 50.5, fails TryParse and gets the same message as
		// values outside the range.
		if (!int.TryParse(panTextBox.Text, out int panValue) || panValue < 0 || panValue > 100)
		{
			MessageBox.Show("パンの値は 0 から 100 の間で指定してください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return;
		}

		string ffmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "ffmpeg.exe");
		if (!File.Exists(ffmpegPath))
		{
			MessageBox.Show("ffmpeg.exe が見つかりません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return;
		}

		// ファイル一覧の取得
		var wavFiles = SetData.SelectList;
		if (wavFiles == null || wavFiles.Length == 0)
		{
			MessageBox.Show(".wavファイルが指定されていません。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return;
		}

		foreach (Control control in Controls)
		{
			control.Enabled = false;
		}

		await Task.Run(() =>
		{
			method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
			method1.addText("panの変更を元に戻す(&U)\tCtrl + Z");
		});


		// This task is not awaited, so the handler returns while the files are still being
		// processed. Close goes through Invoke because it runs on a pool thread.
		Task.Run(() =>
		{
			// Files run in parallel, and an exception in one file shows its own message without
			// stopping the others.
			Parallel.ForEach(wavFiles, wavFile =>
			{
				try
				{
					string tempWav = Path.ChangeExtension(wavFile, ".tmp.wav");

					// FFmpegでモノラル/ステレオを整える（auto）
					string tmpArgs = $"-y -i \"{wavFile}\" -ac 2 \"{tempWav}\"";
					RunFFmpeg(ffmpegPath, tmpArgs);

					// パン処理（pan=stereo|c0=x|c1=1-x）
					float leftGain = (100 - panValue) / 100f;
					float rightGain = panValue / 100f;

					// 小数点はカルチャによらず "." で書く（"," はフィルタの区切りになる）
					string panArgs = FormattableString.Invariant($"-y -i \"{tempWav}\" -af \"pan=stereo|c0={leftGain}*c0|c1={rightGain}*c1\" \"{wavFile}\"");
					RunFFmpeg(ffmpegPath, panArgs);

					if (File.Exists(tempWav)) File.Delete(tempWav);
				}
				catch (Exception ex)
				{
					MessageBox.Show($"ファイル: {wavFile}\nエラー: {ex.Message}", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			});

			this.Invoke(new Action(() => this.Close()));
		});

	}

	private void RunFFmpeg(string ffmpegPath, string arguments)
	{
		ProcessStartInfo psi = new ProcessStartInfo
		{
			FileName = ffmpegPath,
			Arguments = arguments,
			CreateNoWindow = true,
			UseShellExecute = false,
			RedirectStandardError = true,
			RedirectStandardOutput = true
		};

		using (Process process = new Process())
		{
			process.StartInfo = psi;
			process.Start();
			// 標準エラーを最後まで読む（読まないとパイプが埋まり ffmpeg が止まる）
			process.StandardError.ReadToEnd();
			process.WaitForExit();
			// 失敗した ffmpeg の出力は使わない
			if (process.ExitCode != 0) throw new Exception($"ffmpeg.exe がエラーで終了しました（終了コード {process.ExitCode}）。");
		}
	}
}
