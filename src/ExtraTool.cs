/*
 * Three dialogs apply an audio change to every path in SetData.SelectList. Each run button
 * disables all of its form's controls. It then calls method1.CopyFolderWithSequentialName with
 * SetData.tmpPath and SetData.tmpBack and registers an undo menu label through method1.addText on
 * a pool thread, and it awaits that step before any file is touched. SpeedForm and PitchForm pass
 * the raw text box value to a helper exe in the tools folder and process one file at a time.
 * ChorusForm builds an ffmpeg audio filter, runs all files concurrently, and replaces each
 * original with its output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// The prompt gives 0.5, 1.0 and 2.0 as example values, and the text is passed on as typed, without
/// being parsed.
/// </summary>
public class SpeedForm : Form
{
    private Label lblPrompt;
    private TextBox txtInput;
    private Button btnOk;
    private Button btnCancel;

    public SpeedForm()
    {
        Text = "speed change";

        Size = new System.Drawing.Size(350, 200);
        StartPosition = FormStartPosition.CenterScreen;

        lblPrompt = new Label()
        {
            Text = "再生スピード: 0.5半減、1.0元、2.0倍速",
            Location = new System.Drawing.Point(20, 20),
            AutoSize = true
        };

        txtInput = new TextBox()
        {
            Location = new System.Drawing.Point(80, 18),
            Width = 200
        };
        txtInput.Text = "1.0";


        btnOk = new Button()
        {
            Text = "実行",
            Location = new System.Drawing.Point(80, 60),
            Size = new System.Drawing.Size(80, 30)
        };
        btnOk.Click += BtnOk_Click;

        btnCancel = new Button()
        {
            Text = "キャンセル",
            Location = new System.Drawing.Point(200, 60),
            Size = new System.Drawing.Size(80, 30)
        };
        btnCancel.Click += BtnCancel_Click;

        this.Controls.Add(lblPrompt);
        this.Controls.Add(txtInput);
        this.Controls.Add(btnOk);
        this.Controls.Add(btnCancel);
    }



    /// <summary>
    /// The controls are disabled before the first await so a second click cannot start another run;
    /// they are never re-enabled because the form closes once the files are done.
    /// </summary>
    private async void BtnOk_Click(object sender, EventArgs e)
    {
        foreach (Control ctrl in this.Controls)
            ctrl.Enabled = false;

        // The backup and undo entry are awaited first, so the snapshot exists before any file
        // changes.
        await Task.Run(() =>
        {
            method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
            method1.addText("スピード変更を元に戻す(&U)\tCtrl + Z");
        });


        string[] targetFiles = SetData.SelectList;
        // txtInput is read here on the UI thread, not in the pool threads below; quotes are removed
        // so the value cannot break the quoted path argument.
        string value = txtInput.Text.Replace("\"", "");

        foreach (string targetFile in targetFiles)
        {

            // Each file is awaited in turn, so with two files the second process starts only after
            // the first Task.Run returns.
            await Task.Run(() =>
            {
                // For the file C:\a.wav and the value 1.5, the arguments are "C:\a.wav" 1.5, with
                // the path quoted so spaces survive.
                Execute.process(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "speedChanger.exe"),
                    $"\"{targetFile}\" {value}", 0, 1);
            });
        }

        Close();
    }
    private void BtnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

}

/// <summary>
/// Same flow as SpeedForm, but the value goes to pitchChanger.exe; the prompt gives -12 to 12, with
/// 1 as a semitone.
/// </summary>
public class PitchForm : Form
{
    private Label lblPrompt;
    private TextBox txtInput;
    private Button btnOk;
    private Button btnCancel;


    public PitchForm()
    {
        Text = "pitch change";
        Size = new System.Drawing.Size(350, 200);
        StartPosition = FormStartPosition.CenterScreen;

        lblPrompt = new Label()
        {
            Text = "pitch変更: -12～12(1で半音、2で１音)",
            Location = new System.Drawing.Point(20, 20),
            AutoSize = true
        };

        txtInput = new TextBox()
        {
            Location = new System.Drawing.Point(80, 18),
            Width = 200
        };
        txtInput.Text = "0";


        btnOk = new Button()
        {
            Text = "実行",
            Location = new System.Drawing.Point(80, 60),
            Size = new System.Drawing.Size(80, 30)
        };
        btnOk.Click += BtnOk_Click;

        btnCancel = new Button()
        {
            Text = "キャンセル",
            Location = new System.Drawing.Point(200, 60),
            Size = new System.Drawing.Size(80, 30)
        };
        btnCancel.Click += BtnCancel_Click;

        this.Controls.Add(lblPrompt);
        this.Controls.Add(txtInput);
        this.Controls.Add(btnOk);
        this.Controls.Add(btnCancel);
    }


    private async void BtnOk_Click(object sender, EventArgs e)
    {
        foreach (Control ctrl in this.Controls)
            ctrl.Enabled = false;

        await Task.Run(() =>
        {
            method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
            method1.addText("pitch変更を元に戻す(&U)\tCtrl + Z");
        });


        string[] targetFiles = SetData.SelectList;
        // 入力欄は UI スレッドで読んでおく（プールスレッドからは読まない）
        string value = txtInput.Text.Replace("\"", "");

        foreach (string targetFile in targetFiles)
        {

            await Task.Run(() =>
            {
                // For the value -3, the arguments are the quoted path followed by -3.
                Execute.process(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "pitchChanger.exe"),
                    $"\"{targetFile}\" {value}", 0, 1);
            });
        }

        Close();
    }
    private void BtnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }
}

public class ChorusForm : Form
{
    /// <summary>
    /// Static and reassigned by every constructor call, so all open ChorusForm instances share the
    /// list from the most recently constructed one.
    /// </summary>
    public static string[] TargetFiles;

    public ChorusForm()
    {
        TargetFiles = SetData.SelectList;
        InitializeComponent();
    }


    private ComboBox effectComboBox;
    private TextBox inputGainBox;
    private TextBox outputGainBox;
    private TextBox delayBox;
    private TextBox decayBox;
    private TextBox cutoffFreqBox;

    private Label label1, label2, label3, label4, label5;
    private Button executeButton;
    private Button cancelButton;

    /// <summary>
    /// The handler is attached after SelectedIndex is set to 0, so it does not fire then; the
    /// direct call at the end applies the first visibility once all labels and boxes exist.
    /// </summary>
    private void InitializeComponent()
    {

        this.Text = "エフェクト適用";
        this.Width = 400;
        this.Height = 420;

        Label effectLabel = new Label();
        effectLabel.Text = "エフェクト選択";
        effectLabel.Top = 10;
        effectLabel.Left = 10;
        effectLabel.Width = 150;

        effectComboBox = new ComboBox();
        effectComboBox.Items.AddRange(new string[] { "Chorus", "Reverb", "Echo", "Lowpass", "Highpass" });
        effectComboBox.SelectedIndex = 0;
        effectComboBox.Top = 30;
        effectComboBox.Left = 10;
        effectComboBox.Width = 200;
        effectComboBox.SelectedIndexChanged += EffectComboBox_SelectedIndexChanged;

        label1 = new Label() { Text = "入力ゲイン (例: 0.8)", Top = 70, Left = 10, Width = 200 };
        inputGainBox = new TextBox() { Text = "0.8", Top = 90, Left = 10, Width = 150 };

        label2 = new Label() { Text = "出力ゲイン (例: 0.9)", Top = 120, Left = 10, Width = 200 };
        outputGainBox = new TextBox() { Text = "0.9", Top = 140, Left = 10, Width = 150 };

        label3 = new Label() { Text = "ディレイ (ms) |区切り可", Top = 170, Left = 10, Width = 300 };
        delayBox = new TextBox() { Text = "100|300|600", Top = 190, Left = 10, Width = 300 };

        label4 = new Label() { Text = "ディケイ (0.0〜1.0) |区切り可", Top = 220, Left = 10, Width = 300 };
        decayBox = new TextBox() { Text = "0.3|0.25|0.2", Top = 240, Left = 10, Width = 300 };

        label5 = new Label() { Text = "カットオフ周波数 (Hz)", Top = 270, Left = 10, Width = 200 };
        cutoffFreqBox = new TextBox() { Text = "1000", Top = 290, Left = 10, Width = 150 };

        executeButton = new Button() { Text = "実行", Top = 340, Left = 50, Width = 100 };
        executeButton.Click += ExecuteButton_Click;

        cancelButton = new Button() { Text = "キャンセル", Top = 340, Left = 180, Width = 100 };
        cancelButton.Click += CancelButton_Click;

        this.Controls.Add(effectLabel);
        this.Controls.Add(effectComboBox);
        this.Controls.Add(label1);
        this.Controls.Add(inputGainBox);
        this.Controls.Add(label2);
        this.Controls.Add(outputGainBox);
        this.Controls.Add(label3);
        this.Controls.Add(delayBox);
        this.Controls.Add(label4);
        this.Controls.Add(decayBox);
        this.Controls.Add(label5);
        this.Controls.Add(cutoffFreqBox);
        this.Controls.Add(executeButton);
        this.Controls.Add(cancelButton);

        EffectComboBox_SelectedIndexChanged(null, null);
    }

    /// <summary>
    /// Only Reverb, Echo and the filters load presets, so picking Chorus after Reverb keeps the
    /// Reverb values in the boxes.
    /// </summary>
    private void EffectComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        string selectedEffect = effectComboBox.SelectedItem.ToString();

        bool isDelayBased = (selectedEffect == "Chorus" || selectedEffect == "Reverb" || selectedEffect == "Echo");
        bool isFreqBased = (selectedEffect == "Lowpass" || selectedEffect == "Highpass");

        label1.Visible = inputGainBox.Visible = isDelayBased;
        label2.Visible = outputGainBox.Visible = isDelayBased;
        label3.Visible = delayBox.Visible = isDelayBased;
        label4.Visible = decayBox.Visible = isDelayBased;
        label5.Visible = cutoffFreqBox.Visible = isFreqBased;

        if (selectedEffect == "Reverb")
        {
            inputGainBox.Text = "0.6";
            outputGainBox.Text = "0.5";
            delayBox.Text = "1000|1800";
            decayBox.Text = "0.3|0.25";
        }
        else if (selectedEffect == "Echo")
        {
            inputGainBox.Text = "0.8";
            outputGainBox.Text = "0.9";
            delayBox.Text = "500";
            decayBox.Text = "0.4";
        }
        else if (selectedEffect == "Lowpass" || selectedEffect == "Highpass")
        {
            cutoffFreqBox.Text = "1000";
        }
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// The filter is built and quoted here on the UI thread; the tasks only capture the finished
    /// strings.
    /// </summary>
    private async void ExecuteButton_Click(object sender, EventArgs e)
    {
        string selectedEffect = effectComboBox.SelectedItem.ToString();

        string ffmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "ffmpeg.exe");

        // When ffmpeg is missing, the form closes before the backup, so no undo entry is added.
        if (!File.Exists(ffmpegPath))
        {
            MessageBox.Show("ffmpeg.exe が見つかりません。", "エラー");
            Close();
            return;
        }

        string filter = "";

        if (selectedEffect == "Lowpass")
        {
            filter = $"lowpass=f={cutoffFreqBox.Text.Trim()}";
        }
        else if (selectedEffect == "Highpass")
        {
            filter = $"highpass=f={cutoffFreqBox.Text.Trim()}";
        }
        else
        {
            string inputGain = inputGainBox.Text.Trim();
            string outputGain = outputGainBox.Text.Trim();
            string delay = delayBox.Text.Trim();
            string decay = decayBox.Text.Trim();
            // With the Chorus defaults this gives aecho=0.8:0.9:100|300|600:0.3|0.25|0.2, where
            // ffmpeg pairs each delay in milliseconds with the decay at the same position.
            filter = $"aecho={inputGain}:{outputGain}:{delay}:{decay}";
        }

        // Quotes are removed because the filter is placed inside double quotes in the ffmpeg
        // arguments.
        filter = filter.Replace("\"", "");

        foreach (Control ctrl in this.Controls)
            ctrl.Enabled = false;

        await Task.Run(() =>
        {
            method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
            method1.addText("chorusなどeffectを元に戻す(&U)\tCtrl + Z");
        });

        // Unlike the other two forms, every file gets its own task, and all of them run at once.
        Task[] tasks = new Task[TargetFiles.Length];

        for (int i = 0; i < TargetFiles.Length; i++)
        {
            // The path is copied into a per-iteration local because the loop variable i is shared
            // across iterations, and a lambda reading TargetFiles[i] could see a later index.
            string filePath = TargetFiles[i];
            tasks[i] = Task.Run(() =>
            {
                // A missing file is skipped without any message.
                if (!File.Exists(filePath)) return;

                string dir = Path.GetDirectoryName(filePath);
                // The GUID name keeps concurrent outputs in one folder from colliding, and staying
                // in the same directory keeps the later move on the same volume; the output is
                // always WAV, whatever the input extension.
                string tempFile = Path.Combine(dir, "temp_" + Guid.NewGuid().ToString() + ".wav");

                string args = $"-y -i \"{filePath}\" -af \"{filter}\" \"{tempFile}\"";

                var psi = new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = args,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };

                try
                {
                    int exitCode;
                    // Both redirected streams are read asynchronously so ffmpeg cannot stall on a
                    // full pipe while WaitForExit is waiting.
                    using (var proc = Process.Start(psi))
                    {
                        proc.BeginOutputReadLine();
                        proc.BeginErrorReadLine();
                        proc.WaitForExit();
                        exitCode = proc.ExitCode;
                    }

                    // A zero exit code alone is not trusted; the output file must also exist
                    // before the original is replaced. File.Delete does nothing when tempFile was
                    // never written, so this cleanup is harmless after a failed run, which is shown
                    // like any other error.
                    if (exitCode != 0 || !File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                        MessageBox.Show("エラー: ffmpeg.exe がエラーで終了しました（終了コード " + exitCode + "）。\nファイル: " + filePath);
                        return;
                    }

                    // The original is deleted only after the exit code and output checks pass,
                    // then the temp file takes its name.
                    File.Delete(filePath);
                    File.Move(tempFile, filePath);
                }
                catch (Exception ex)
                {
                    // An exception ends only this file's task; the other files keep running.
                    MessageBox.Show("エラー: " + ex.Message + "\nファイル: " + filePath);
                }
            });
        }

        // すべて完了するまで待つ
        await Task.WhenAll(tasks);

        // The form closes only after Task.WhenAll has seen every task finish, including any that
        // returned early.
        Close();
    }
}
