/*
 * A dialog that reads an insertion position and a duration as text. It calls method1 with
 * SetData.tmpPath and SetData.tmpBack, adds an undo label, then runs tools/insertSilent.exe once
 * for each file in SetData.SelectList, one after another, and closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime;
using System.IO;
using System.IO.Pipes;

public class InsertSilent : Form
{
	private Label label1;
	private TextBox textBox1;
	private Label label2;
	private TextBox textBox2;
	private Button button1;
	private Button button2;

	public InsertSilent()
	{
		// Windowsフォーム デザイナ サポートに必要です。
		InitializeComponent();
	}
	// フォームの初期化コード
	private void InitializeComponent()
	{
		//--------------------------------------------
		this.label1 = new Label();
		this.textBox1 = new TextBox();

		this.label2 = new Label();
		this.textBox2 = new TextBox();
		this.button1 = new Button();
		this.button2 = new Button();

		//---------------------------------------------
		// Form
		this.Text = "無音の挿入";
		this.Size = new System.Drawing.Size(300, 200);
		this.StartPosition = FormStartPosition.CenterScreen;

		//---------------------------------------------
		// label1
		this.label1.Text = "挿入位置: １秒(1.000)";
		this.label1.Location = new System.Drawing.Point(10, 20);

		// textBox1
		this.textBox1.Location = new System.Drawing.Point(80, 18);
		this.textBox1.Width = 180;
		this.textBox1.Text = "0.0";

		//-----------------------------------------
		// label2
		this.label2.Text = "挿入時間:１秒(1.000)";
		this.label2.Location = new System.Drawing.Point(10, 60);

		// textBox2
		this.textBox2.Location = new System.Drawing.Point(80, 58);
		this.textBox2.Width = 180;
		this.textBox2.Text = "0.0";

		//--------------------------------------
		// button1
		this.button1.Text = "実行";
		this.button1.Location = new System.Drawing.Point(40, 100);
		this.button1.Click += new EventHandler(Button1_Click);

		// button2
		this.button2.Text = "cancel";
		this.button2.Location = new System.Drawing.Point(140, 100);
		this.button2.Click += new EventHandler(Button2_Click);

		//---------------------------------
		// Formにコントロールを追加
		this.Controls.Add(label1);
		this.Controls.Add(this.textBox1);

		this.Controls.Add(label2);
		this.Controls.Add(this.textBox2);
		this.Controls.Add(this.button1);
		this.Controls.Add(this.button2);
	}
	private async void Button1_Click(object sender, EventArgs e)
	{
		foreach (Control control in Controls)
		{
			control.Enabled = false;
		}

		await Task.Run(() =>
		{
			method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
			method1.addText("無音を挿入を元に戻す(&U)\tCtrl + Z");
		});

		foreach (string filePath in SetData.SelectList)
		{
			await Task.Run(() =>
			{
				// Double quotes are stripped from both boxes so the text cannot end its quoted
				// argument early; the values are not parsed or range-checked here.
				Execute.process(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "insertSilent.exe"), "\"" + filePath + "\" \"" + this.textBox1.Text.Replace("\"", "") + "\" \"" + this.textBox2.Text.Replace("\"", "") + "\"", 0, 1);
			});
		}

		base.Close();
		base.Dispose();
	}
	private void Button2_Click(object sender, EventArgs e)
	{
		this.Close();
		this.Dispose();
	}
}
