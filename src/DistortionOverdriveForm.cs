/*
 * Shows a fixed-size dialog for picking a bit depth, a mix ratio and a mode, then runs ffmpeg's
 * acrusher filter over every path in SetData.SelectList. When the apply button is clicked, the
 * handler reads the three combo boxes, checks that files are selected and disables every control.
 * It then awaits method1.CopyFolderWithSequentialName on SetData.tmpPath and SetData.tmpBack, plus
 * method1.addText, before touching any file. Each file is converted in its own Task.Run into a
 * sibling "_tmp.wav" that replaces the original on success, and the dialog closes once all of them
 * finish.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

public class DistortionOverdriveForm : Form
{
    private Label _descriptionLabel;
    private Label _bitsLabel;
    private Label _mixLabel;
    private Label _modeLabel;

    private ComboBox _bitsComboBox;
    private ComboBox _mixComboBox;
    private ComboBox _modeComboBox;

    private Button _applyButton;
    private Button _cancelButton;

    /// <summary>
    /// True from the moment validation passes until every conversion has finished; the cancel
    /// handler checks it so that button cannot close the dialog mid-run.
    /// </summary>
    private bool _isProcessing = false;

    public DistortionOverdriveForm()
    {
        InitializeUI();
    }

    private void InitializeUI()
    {
        // -------------------------------
        // フォーム基本設定
        // -------------------------------
        this.Text = "Distortion / Overdrive";
        this.Width = 520;
        this.Height = 280;
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.StartPosition = FormStartPosition.CenterScreen;

        // Rows stack downward by rowH (35 pixels), with labels at x=20 and controls at x=300; each
        // combo box is raised 2 pixels to line up with its label's text.
        int labelLeft = 20;
        int ctrlLeft = 300;
        int top = 20;
        int rowH = 35;

        // 説明ラベル
        _descriptionLabel = new Label
        {
            Text = "選択されたWAVファイルにディストーション/オーバードライブ効果を適用します。",
            Left = labelLeft,
            Top = top,
            Width = 460,
            Height = 30
        };
        this.Controls.Add(_descriptionLabel);

        top += rowH;

        // -------------------------------
        // bits（4～16の偶数）
        // -------------------------------
        _bitsLabel = new Label
        {
            Text = "ディストーションの強さ（bits：小さいほど強い）: (4～16)",
            Left = labelLeft,
            Top = top,
            Width = 260
        };
        this.Controls.Add(_bitsLabel);

        _bitsComboBox = new ComboBox
        {
            Left = ctrlLeft,
            Top = top - 2,
            Width = 100,
            DropDownStyle = ComboBoxStyle.DropDownList
        };
        // Offers only the even depths 4, 6, ... 16 (seven items) as strings, so the default "8"
        // must match one of them exactly to be selected.
        for (int v = 4; v <= 16; v += 2)
            _bitsComboBox.Items.Add(v.ToString());
        _bitsComboBox.SelectedItem = "8";
        this.Controls.Add(_bitsComboBox);

        top += rowH;

        // -------------------------------
        // mix（0.0～1.0）
        // -------------------------------
        _mixLabel = new Label
        {
            Text = "原音とのミックス比率（0.0～1.0）:",
            Left = labelLeft,
            Top = top,
            Width = 260
        };
        this.Controls.Add(_mixLabel);

        _mixComboBox = new ComboBox
        {
            Left = ctrlLeft,
            Top = top - 2,
            Width = 100,
            DropDownStyle = ComboBoxStyle.DropDownList
        };
        for (int i = 0; i <= 10; i++)
        {
            double v = i / 10.0;
            // Items are stored as "0.0" strings in the current culture ("1,0" where the decimal
            // separator is a comma). The default is formatted the same way, since it must match one
            // of them exactly or nothing is selected.
            _mixComboBox.Items.Add(v.ToString("0.0"));
        }
        _mixComboBox.SelectedItem = 1.0.ToString("0.0");
        this.Controls.Add(_mixComboBox);

        top += rowH;

        // -------------------------------
        // mode（log / lin）
        // -------------------------------
        _modeLabel = new Label
        {
            Text = "エフェクトの種類（mode）:",
            Left = labelLeft,
            Top = top,
            Width = 260
        };
        this.Controls.Add(_modeLabel);

        _modeComboBox = new ComboBox
        {
            Left = ctrlLeft,
            Top = top - 2,
            Width = 100,
            DropDownStyle = ComboBoxStyle.DropDownList
        };
        _modeComboBox.Items.Add("log");
        _modeComboBox.Items.Add("lin");
        _modeComboBox.SelectedItem = "log";
        this.Controls.Add(_modeComboBox);

        top += rowH + 10;

        // -------------------------------
        // 実行ボタン
        // -------------------------------
        _applyButton = new Button
        {
            Text = "実行",
            Left = 120,
            Top = top,
            Width = 100
        };
        // The async lambda lets the click return to the message loop while conversions run, so the
        // dialog keeps repainting.
        _applyButton.Click += async (s, e) => await ApplyEffectAsync();
        this.Controls.Add(_applyButton);

        // -------------------------------
        // キャンセルボタン
        // -------------------------------
        _cancelButton = new Button
        {
            Text = "キャンセル",
            Left = 260,
            Top = top,
            Width = 100
        };
        _cancelButton.Click += (s, e) =>
        {
            if (!_isProcessing)
                this.Close();
        };
        this.Controls.Add(_cancelButton);
    }

    // -----------------------------------------------------
    // 実処理（Task化して並列・UI維持）
    // -----------------------------------------------------
    private async Task ApplyEffectAsync()
    {
        string modeStr = _modeComboBox.SelectedItem.ToString();

        int bits;
        double mix;
        // mix is parsed in the current culture, the same culture its items were formatted in;
        // under a comma culture the item "0,5" parses to 0.5. A failed parse returns before any
        // state changes.
        if (!int.TryParse(_bitsComboBox.SelectedItem.ToString(), out bits) || !double.TryParse(_mixComboBox.SelectedItem.ToString(), out mix))
        {
            MessageBox.Show("設定値が不正です。", "エラー");
            return;
        }
        if (SetData.SelectList == null || SetData.SelectList.Length == 0)
        {
            MessageBox.Show("対象ファイルが選択されていません。", "エラー");
            return;
        }

        _isProcessing = true;
        // The path is not checked here, so a missing exe surfaces through Process.Start as a
        // per-file error message.
        string ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "ffmpeg.exe");

        // UIロック
        foreach (Control c in this.Controls)
            c.Enabled = false;

		// This is awaited to completion off the UI thread, so the method1 calls finish before any
		// file is rewritten.
		await Task.Run(() => {method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);method1.addText("リストーション/オーバードライブを元に戻す(&U)\tCtrl + Z");});

        // === ファイル処理をTask化して並列に適用 ===
        var tasks = SetData.SelectList.Select(async file =>
        {
            await Task.Run(() =>
            {
                try
                {
                    // The output sits beside the input with "_tmp.wav" on the base name, so
                    // C:\a\song.wav gives C:\a\song_tmp.wav. The -y option lets ffmpeg overwrite a
                    // leftover file of that name.
                    string tmp = Path.Combine(
                        Path.GetDirectoryName(file),
                        Path.GetFileNameWithoutExtension(file) + "_tmp.wav");

                    // mix の小数点はカルチャによらず "." で書く（"," はフィルタの区切りになる）
                    string args =
                        $"-y -i \"{file}\" " +
                        $"-af \"acrusher=level_in=1:level_out=1:bits={bits}:mix={mix.ToString("0.0", CultureInfo.InvariantCulture)}:mode={modeStr}\" " +
                        $"\"{tmp}\"";

                    var psi = new ProcessStartInfo
                    {
                        FileName = ffmpeg,
                        Arguments = args,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    using (Process p = Process.Start(psi))
                    {
                        // ffmpeg writes its log and progress to standard error; draining it before
                        // WaitForExit keeps the process from blocking on a full pipe while this
                        // thread waits.
                        p.StandardError.ReadToEnd();
                        p.WaitForExit();
                        // 失敗した変換の出力（途中までのもの）は消し、エラーとして知らせる
                        if (p.ExitCode != 0)
                        {
                            File.Delete(tmp);
                            throw new Exception("ffmpeg.exe がエラーで終了しました（終了コード " + p.ExitCode + "）。");
                        }
                    }

                    // The original file is replaced only if the converter succeeded and produced
                    // output. A failed run leaves the original untouched but still covered by the
                    // backup.
                    if (File.Exists(tmp))
                    {
                        // File.Move will not overwrite an existing target, so the original is
                        // deleted first.
                        File.Delete(file);
                        File.Move(tmp, file);
                    }
                }
                catch (Exception ex)
                {
                    // Each file's failure is caught inside its own task, so one bad file shows a
                    // message without stopping the others.
                    MessageBox.Show("エラーが発生しました: " + ex.Message, "エラー");
                }
            });
        }).ToArray();

        // The per-file bodies catch every exception, so this await completes and the dialog closes
        // even when some conversions failed.
        await Task.WhenAll(tasks);

        // 全ファイル完了後に閉じる
        _isProcessing = false;
        this.Close();
    }
}
