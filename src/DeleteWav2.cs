/*
 * Two near-identical dialogs read a seconds value and run an external tool on every selected file:
 * DeleteWav1 runs tools\headCut.exe and DeleteWav2 runs tools\tailCut.exe, both located next to
 * the running executable. On confirm, each form first calls method1.CopyFolderWithSequentialName
 * from SetData.tmpPath to SetData.tmpBack and adds an undo menu entry through method1.addText.
 * Only then does it call the tool once per path in SetData.SelectList, one file at a time, and
 * close itself.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

public class DeleteWav1 : Form {
    private Label lblPrompt;
    private TextBox txtInput;
    private Button btnOk, btnCancel;

    /// <summary>
    /// The input is not parsed or checked here; whatever is typed, "0.0" by default, reaches the
    /// tool as text.
    /// </summary>
    public DeleteWav1() {
        this.Text = "先頭を削除";
        this.Size = new System.Drawing.Size(350, 200);
        this.StartPosition = FormStartPosition.CenterScreen;

        lblPrompt = new Label { Text = "削除する秒数: １秒(1.000)", Location = new System.Drawing.Point(20, 20), AutoSize = true };
        txtInput = new TextBox { Location = new System.Drawing.Point(80, 18), Width = 200 };
        txtInput.Text = "0.0"; // 初期値
        btnOk = new Button { Text = "実行", Location = new System.Drawing.Point(80, 60), Size = new System.Drawing.Size(80, 30) };
        btnOk.Click += BtnOk_Click;
        btnCancel = new Button { Text = "キャンセル", Location = new System.Drawing.Point(200, 60), Size = new System.Drawing.Size(80, 30) };
        btnCancel.Click += BtnCancel_Click;

        this.Controls.Add(lblPrompt);
        this.Controls.Add(txtInput);
        this.Controls.Add(btnOk);
        this.Controls.Add(btnCancel);
    }
    /// <summary>
    /// Strips every double quote and any trailing backslashes, then wraps the value in quotes, so a
    /// backslash cannot escape the closing quote on the command line. For example, 1.5\ becomes
    /// "1.5", a"b becomes "ab", and null becomes "".
    /// </summary>
    private static string QuoteArg(string value) {
        string v = (value ?? "").Replace("\"", "").TrimEnd('\\');
        return "\"" + v + "\"";
    }
    private async void BtnOk_Click(object sender, EventArgs e) {
        // Disabling every control blocks a second click and a cancel while the awaits below are
        // running.
        foreach (Control c in this.Controls) {
            c.Enabled = false;
        }
        // The copy and the undo entry are finished before any tool runs, so the copy holds the
        // files as they were before the cut.
        await Task.Run(() => {  // UI スレッド空け
            method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
            method1.addText("先頭から削除を元に戻す(&U)" + "\t" + "Ctrl + Z");
        });

        string arg = QuoteArg(this.txtInput.Text);
        // Each call is awaited before the next starts, so the tool processes one file at a time in
        // SetData.SelectList order.
        foreach (string filePath in SetData.SelectList) {
            await Task.Run(() => {
                Execute.process(@"""" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "headCut.exe") + @"""", @"""" + filePath + @""" " + arg, 0, 1);
            });
        }
        // The form closes only after the last tool call returns.
        this.Close();
        this.Dispose();
    }
    /// <summary>
    /// Cancel closes without copying anything or running the tool.
    /// </summary>
    private void BtnCancel_Click(object sender, EventArgs e) {
        this.Close();
        this.Dispose();
    }
}
/// <summary>
/// Same layout and flow as DeleteWav1, but the label and undo text name the tail, and the tool is
/// tailCut.exe.
/// </summary>
public class DeleteWav2 : Form {
    private Label lblPrompt;
    private TextBox txtInput;
    private Button btnOk, btnCancel;

    public DeleteWav2() {
        this.Text = "末尾を削除";
        this.Size = new System.Drawing.Size(350, 200);
        this.StartPosition = FormStartPosition.CenterScreen;

        lblPrompt = new Label { Text = "削除する位置: １秒(1.000)", Location = new System.Drawing.Point(20, 20), AutoSize = true };
        txtInput = new TextBox { Location = new System.Drawing.Point(80, 18), Width = 200 };
        txtInput.Text = "0.0"; // 初期値
        btnOk = new Button { Text = "実行", Location = new System.Drawing.Point(80, 60), Size = new System.Drawing.Size(80, 30) };
        btnOk.Click += BtnOk_Click;
        btnCancel = new Button { Text = "キャンセル", Location = new System.Drawing.Point(200, 60), Size = new System.Drawing.Size(80, 30) };
        btnCancel.Click += BtnCancel_Click;

        this.Controls.Add(lblPrompt);
        this.Controls.Add(txtInput);
        this.Controls.Add(btnOk);
        this.Controls.Add(btnCancel);
    }
    private static string QuoteArg(string value) {
        string v = (value ?? "").Replace("\"", "").TrimEnd('\\');
        return "\"" + v + "\"";
    }
    /// <summary>
    /// The undo text differs from DeleteWav1, but the order is the same: disable the controls,
    /// copy, run the tool on each file, then close.
    /// </summary>
    private async void BtnOk_Click(object sender, EventArgs e) {
        foreach (Control c in this.Controls) {
            c.Enabled = false;
        }
        await Task.Run(() => {  // UI スレッド空け
            method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
            method1.addText("末尾を削除を元に戻す(&U)" + "\t" + "Ctrl + Z");
        });

        string arg = QuoteArg(this.txtInput.Text);
        foreach (string filePath in SetData.SelectList) {
            await Task.Run(() => {
                Execute.process(@"""" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "tailCut.exe") + @"""", @"""" + filePath + @""" " + arg, 0, 1);
            });
        }
        this.Close();
        this.Dispose();
    }
    private void BtnCancel_Click(object sender, EventArgs e) {
        this.Close();
        this.Dispose();
    }
}
