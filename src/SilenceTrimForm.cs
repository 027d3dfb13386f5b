/*
 * Collects two dB thresholds and two silence durations as text, validates them, and uses ffmpeg's
 * silenceremove filter to cut leading and trailing silence from every path in SetData.SelectList.
 * After validation, the run handler disables all controls and awaits
 * method1.CopyFolderWithSequentialName and method1.addText off the UI thread. It then starts one
 * Task.Run per file into TrimSilence. TrimSilence writes a sibling "_tmp.wav", replaces the
 * original only on success and reports its own errors, so the handler just waits for all tasks and
 * closes the dialog.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Linq;

public class SilenceTrimForm : Form
{
    private TextBox startThresholdBox;
    private TextBox stopThresholdBox;
    private TextBox startSilenceBox;
    private TextBox stopSilenceBox;
    private Button runButton;
    private Button cancelButton;
    private Label statusLabel;

    public SilenceTrimForm()
    {
        InitializeUI();
    }

    private void InitializeUI()
    {
        this.Width = 500;
        this.Height = 300;
        this.Text = "無音部分の自動トリミング";

        // Each row puts a 300-pixel label at x=20 and its text box at x=330; rows advance 30
        // pixels, with 40 before the status line and again before the buttons.
        int labelWidth = 300;
        int textWidth = 80;
        int top = 20;
        int left = 20;

        // 開始閾値
        Label lblStartTh = new Label() { Text = "開始閾値（dB）[-100～0]", Left = left, Top = top, Width = labelWidth };
        // The -50 default lies inside the -100 to 0 range that RunButton_Click enforces.
        startThresholdBox = new TextBox() { Left = left + labelWidth + 10, Top = top, Width = textWidth, Text = "-50" };
        top += 30;

        // 停止閾値
        Label lblStopTh = new Label() { Text = "停止閾値（dB）[-100～0]", Left = left, Top = top, Width = labelWidth };
        stopThresholdBox = new TextBox() { Left = left + labelWidth + 10, Top = top, Width = textWidth, Text = "-50" };
        top += 30;

        // 開始無音時間（既定値は入力と同じく現在のカルチャで書く）
        Label lblStartS = new Label() { Text = "開始無音時間（秒）[0.01～10]", Left = left, Top = top, Width = labelWidth };
        startSilenceBox = new TextBox() { Left = left + labelWidth + 10, Top = top, Width = textWidth, Text = 0.1.ToString() };
        top += 30;

        // 停止無音時間
        Label lblStopS = new Label() { Text = "停止無音時間（秒）[0.01～10]", Left = left, Top = top, Width = labelWidth };
        stopSilenceBox = new TextBox() { Left = left + labelWidth + 10, Top = top, Width = textWidth, Text = 0.1.ToString() };
        top += 40;

        // ステータス表示
        statusLabel = new Label() { Text = "", Left = 20, Top = top, Width = 440, Height = 30 };
        top += 40;

        // 実行ボタン
        runButton = new Button() { Text = "実行", Left = 100, Top = top, Width = 100 };
        runButton.Click += async (s, e) => await RunButton_Click(s, e);

        // キャンセルボタン
        cancelButton = new Button() { Text = "キャンセル", Left = 220, Top = top, Width = 100 };
        // This closes at once; during a run the button is disabled along with every other control.
        cancelButton.Click += (s, e) => this.Close();

        // 追加
        this.Controls.AddRange(new Control[]
        {
            lblStartTh, startThresholdBox,
            lblStopTh, stopThresholdBox,
            lblStartS, startSilenceBox,
            lblStopS, stopSilenceBox,
            statusLabel, runButton, cancelButton
        });
    }

    private async Task RunButton_Click(object sender, EventArgs e)
    {
        // Checks run in order, and the first failure shows its message and returns before anything
        // is disabled. Parsing uses the current culture, so typed values need that culture's
        // decimal separator, as the defaults have.
        if (!double.TryParse(startThresholdBox.Text.Trim(), out double startThreshold) || startThreshold < -100 || startThreshold > 0)
        {
            MessageBox.Show("開始閾値は -100 から 0 の間で指定してください。");
            return;
        }
        if (!double.TryParse(stopThresholdBox.Text.Trim(), out double stopThreshold) || stopThreshold < -100 || stopThreshold > 0)
        {
            MessageBox.Show("停止閾値は -100 から 0 の間で指定してください。");
            return;
        }
        if (!double.TryParse(startSilenceBox.Text.Trim(), out double startSilence) || startSilence < 0.01 || startSilence > 10)
        {
            MessageBox.Show("開始無音時間は 0.01 ～ 10 秒で指定してください。");
            return;
        }
        if (!double.TryParse(stopSilenceBox.Text.Trim(), out double stopSilence) || stopSilence < 0.01 || stopSilence > 10)
        {
            MessageBox.Show("停止無音時間は 0.01 ～ 10 秒で指定してください。");
            return;
        }

        // Unlike invalid settings, an empty selection also closes the dialog, since there is
        // nothing to process.
        if (SetData.SelectList == null || SetData.SelectList.Length == 0)
        {
            MessageBox.Show("対象のファイルが指定されていません。");
            this.Close();
            return;
        }

        // statusLabel is among the controls disabled next, so this text stays in the disabled
        // style until the dialog closes.
        statusLabel.Text = "無音部分を削除中...";
        string[] files = SetData.SelectList;

        foreach (Control c in this.Controls) c.Enabled = false;

		// This is awaited before any file task starts, so the method1 calls complete before a file
		// is rewritten.
		await Task.Run(() => {method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);method1.addText("無音を削除を元に戻す(&U)\tCtrl + Z");});

        // All files run concurrently, each on a thread-pool task, with the validated values
        // captured by the lambda.
        var tasks = files.Select(async file =>
        {
            await Task.Run(() => TrimSilence(file, startThreshold, stopThreshold, startSilence, stopSilence));
        }).ToArray();

        // TrimSilence catches every exception, so this completes normally even when some files
        // failed.
        await Task.WhenAll(tasks);
        this.Close();
    }

    private void TrimSilence(string inputPath, double startThreshold, double stopThreshold, double startSilence, double stopSilence)
    {
        try
        {
            // A missing input file or a missing ffmpeg.exe skips that file with no message shown.
            if (!File.Exists(inputPath)) return;

            string ffmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "ffmpeg.exe");
            if (!File.Exists(ffmpegPath)) return;

            string tempPath = Path.Combine(Path.GetDirectoryName(inputPath), Path.GetFileNameWithoutExtension(inputPath) + "_tmp.wav");
            // Values are written with at most two decimals and a "." in any culture, for example -50
            // gives "-50dB" and 0.1 gives "0.1". One period at each end trims only the leading and
            // the trailing silence.
            string args = FormattableString.Invariant($"-y -i \"{inputPath}\" -af \"silenceremove=start_periods=1:start_threshold={startThreshold:0.##}dB:start_silence={startSilence:0.##}:stop_periods=1:stop_threshold={stopThreshold:0.##}dB:stop_silence={stopSilence:0.##}\" \"{tempPath}\"");

            var psi = new ProcessStartInfo
            {
                FileName = ffmpegPath,
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var proc = new Process())
            {
                proc.StartInfo = psi;
                proc.Start();
                // Standard error is drained before WaitForExit so ffmpeg cannot stall on a full
                // pipe buffer.
                proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                // 失敗した実行の出力（途中までのもの）は消し、エラーとして知らせる
                if (proc.ExitCode != 0)
                {
                    File.Delete(tempPath);
                    throw new Exception("ffmpeg.exe がエラーで終了しました（終了コード " + proc.ExitCode + "）。");
                }
            }

            // The original file is replaced only when the tool succeeded and a temp output exists.
            if (File.Exists(tempPath))
            {
                // File.Move does not overwrite, so the original is deleted first; if the move then
                // fails, the catch reports it together with the input path.
                File.Delete(inputPath);
                File.Move(tempPath, inputPath);
            }
        }
        catch (Exception ex)
        {
            // ファイルごとにエラーを知らせ、ほかのファイルは続ける
            MessageBox.Show("エラー: " + ex.Message + "\nファイル: " + inputPath);
        }
    }
}
