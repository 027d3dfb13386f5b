/*
 * Watches the clipboard and a URL box for http or https links, queues them, and runs yt-dlp.exe
 * from the program folder on each one in turn. A 500 ms timer passes new clipboard text through
 * ExtractLastUrl into EnqueueUrl. Only an enqueue into an empty queue calls StartNextDownload, and
 * DownloadAsync removes the head after its process ends and then starts the next one. The Cancel
 * button or Esc cancels the shared token source and clears the queue, and the worker loop then
 * kills the process. The list choice and the save folder are stored in DownVideo.xml.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

public class Form1 : Form
{
	string xmlPath;

	System.Windows.Forms.Timer clipTimer;
	/// <summary>
	/// Holds the last clipboard text seen, so text that stays on the clipboard is enqueued only
	/// once.
	/// </summary>
	string lastClip;

	/// <summary>
	/// The head of the queue is the URL being downloaded; it is removed only after its process
	/// ends.
	/// </summary>
	Queue<string> urlQueue;
	CancellationTokenSource cts;

	/// <summary>
	/// Assigned on the worker thread, which polls it until the process exits.
	/// </summary>
	Process currentProc;

	System.ComponentModel.IContainer components;
	Label labelUrl;
	TextBox textBoxUrl;
	Button buttonExec;
	Button buttonCancel;
	Label labelList;
	ListBox listBox1;
	Label labelSaveFolder;
	TextBox textBoxSaveFolder;
	Button buttonBrowse;
	Button buttonSet;

	public Form1()
	{
		InitializeComponent();
		xmlPath = Path.Combine(Application.StartupPath, "DownVideo.xml");
		urlQueue = new Queue<string>();
	}

	private void Form1_Load(object sender, EventArgs e)
	{
		LoadSetting();

		// ★ 起動時に表示状態を統一
		UpdateVisible();

		clipTimer = new System.Windows.Forms.Timer();
		clipTimer.Interval = 500;
		clipTimer.Tick += clipTimer_Tick;
		clipTimer.Start();

		buttonExec.Click += buttonExec_Click;
		buttonCancel.Click += buttonCancel_Click;  // ★追加
	}

	private void LoadSetting()
	{
		if (File.Exists(xmlPath))
		{
			try
			{
				XElement root = XElement.Load(xmlPath);
				XElement posElement = root.Element("ListPos");
				XElement folderElement = root.Element("SaveFolder");

				if (posElement != null)
				{
					// Setting the index raises SelectedIndexChanged and so calls UpdateVisible. A
					// non-numeric or out-of-range value throws into the catch below, which also
					// skips loading the folder.
					listBox1.SelectedIndex = int.Parse(posElement.Value);
					if (folderElement != null)
					{
						textBoxSaveFolder.Text = folderElement.Value;
					}
				}
			}
			catch
			{
				// 読み込み失敗時は何もしない
			}
		}
	}

	private void SaveSetting()
	{
		XElement root = new XElement("DownVideo");
		// Saved whether or not the folder box is visible.
		root.Add(new XElement("ListPos", listBox1.SelectedIndex));
		root.Add(new XElement("SaveFolder", textBoxSaveFolder.Text));

		root.Save(xmlPath);

		MessageBox.Show("設定を保存しました");
	}
	
	private void InitializeComponent()
	{
		this.labelUrl = new System.Windows.Forms.Label();
		this.textBoxUrl = new System.Windows.Forms.TextBox();
		this.buttonExec = new System.Windows.Forms.Button();
		this.buttonCancel = new System.Windows.Forms.Button();
		this.labelList = new System.Windows.Forms.Label();
		this.listBox1 = new System.Windows.Forms.ListBox();
		this.labelSaveFolder = new System.Windows.Forms.Label();
		this.textBoxSaveFolder = new System.Windows.Forms.TextBox();
		this.buttonBrowse = new System.Windows.Forms.Button();
		this.buttonSet = new System.Windows.Forms.Button();

		this.SuspendLayout();

		// 
		// labelUrl
		// 
		this.labelUrl.AutoSize = true;
		this.labelUrl.Location = new System.Drawing.Point(20, 20);
		this.labelUrl.Text = "URL";

		// 
		// textBoxUrl
		// 
		this.textBoxUrl.Location = new System.Drawing.Point(80, 17);
		this.textBoxUrl.Size = new System.Drawing.Size(260, 19);

		// 
		// buttonExec
		// 
		this.buttonExec.Location = new System.Drawing.Point(350, 15);
		this.buttonExec.Size = new System.Drawing.Size(80, 23);
		this.buttonExec.Text = "実行";

		// 
		// buttonCancel
		// 
		this.buttonCancel.Location = new System.Drawing.Point(350, 45);
		this.buttonCancel.Size = new System.Drawing.Size(80, 23);
		this.buttonCancel.Text = "キャンセル";

		// 
		// labelList
		// 
		this.labelList.Location = new System.Drawing.Point(20, 60);
		this.labelList.AutoSize = true;
		this.labelList.Text = "保存フォルダの選択";

		// 
		// listBox1
		// 
		this.listBox1.Location = new System.Drawing.Point(20, 80);
		this.listBox1.Size = new System.Drawing.Size(200, 40);
		this.listBox1.Items.Add("DownVideo フォルダ内の youtube フォルダ");
		this.listBox1.Items.Add("保存フォルダを設定");
		this.listBox1.SelectedIndex = 0;
		this.listBox1.SelectedIndexChanged += this.listBox1_SelectedIndexChanged;

		// 
		// labelSaveFolder
		// 
		this.labelSaveFolder.Location = new System.Drawing.Point(20, 140);
		this.labelSaveFolder.AutoSize = true;
		this.labelSaveFolder.Text = "保存するフォルダ";

		// 
		// textBoxSaveFolder
		// 
		this.textBoxSaveFolder.Location = new System.Drawing.Point(20, 160);
		this.textBoxSaveFolder.Size = new System.Drawing.Size(330, 19);

		// 
		// buttonBrowse
		// 
		this.buttonBrowse.Location = new System.Drawing.Point(360, 158);
		this.buttonBrowse.Size = new System.Drawing.Size(70, 23);
		this.buttonBrowse.Text = "参照";
		this.buttonBrowse.Click += this.buttonBrowse_Click;

		// 
		// buttonSet
		// 
		this.buttonSet.Location = new System.Drawing.Point(20, 200);
		this.buttonSet.Size = new System.Drawing.Size(120, 25);
		this.buttonSet.Text = "設定";
		this.buttonSet.Click += this.buttonSet_Click;

		// 
		// Form
		// 
		this.ClientSize = new System.Drawing.Size(450, 260);
		this.Controls.Add(this.labelUrl);
		this.Controls.Add(this.textBoxUrl);
		this.Controls.Add(this.buttonExec);
		this.Controls.Add(this.buttonCancel);
		this.Controls.Add(this.labelList);
		this.Controls.Add(this.listBox1);
		this.Controls.Add(this.labelSaveFolder);
		this.Controls.Add(this.textBoxSaveFolder);
		this.Controls.Add(this.buttonBrowse);
		this.Controls.Add(this.buttonSet);

		this.Load += new EventHandler(Form1_Load);
		this.Text = "DownVideo";

		this.ResumeLayout(false);
		this.PerformLayout();
	}

	// ★ 追加：SelectedIndexChanged
	void listBox1_SelectedIndexChanged(object sender, EventArgs e)
	{
		UpdateVisible();
	}

	// ★ 追加：表示制御
	void UpdateVisible()
	{
		// Index 1 is the "保存フォルダを設定" item, which chooses a custom folder.
		bool show = (listBox1.SelectedIndex == 1);

		labelSaveFolder.Visible = show;
		textBoxSaveFolder.Visible = show;
		buttonBrowse.Visible = show;

		// 設定ボタンは常に表示（好みで変更可）
		buttonSet.Visible = true;
	}

	void buttonBrowse_Click(object sender, EventArgs e)
	{
		FolderBrowserDialog dlg = new FolderBrowserDialog();
		dlg.Description = "保存フォルダを選択してください";
		dlg.ShowNewFolderButton = true;

		if (dlg.ShowDialog() == DialogResult.OK)
		{
			textBoxSaveFolder.Text = dlg.SelectedPath;
		}
	}

	void buttonSet_Click(object sender, EventArgs e)
	{
		SaveSetting();
	}

	// クリップボード監視部分
	void clipTimer_Tick(object sender, EventArgs e)
	{
		try
		{
			// テキスト以外は無視（起動保証）
			if (!Clipboard.ContainsText())
				return;

			string clip = Clipboard.GetText();

			// Unchanged text is ignored, so a copied URL does not requeue on every tick.
			if (clip == lastClip)
				return;

			lastClip = clip;

			string url = ExtractLastUrl(clip); // 複数URL対応
			if (url != "")
			{
				textBoxUrl.Text = url;
				EnqueueUrl(url);
			}
		}
		catch
		{
			// クリップボードアクセスエラーは無視
		}
	}

	string ExtractLastUrl(string s)
	{
		string[] parts = s.Split(new char[]{' '});
		string last = "";

		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].StartsWith("http://") || parts[i].StartsWith("https://"))
				last = parts[i];
		}

		return last;
	}

	void EnqueueUrl(string url)
	{
		urlQueue.Enqueue(url);

		// A count of 1 means the queue was empty, so nothing is running. Otherwise, the running
		// download starts this URL when it finishes.
		if (urlQueue.Count == 1)
			StartNextDownload();
	}

	void buttonExec_Click(object sender, EventArgs e)
	{
		string url = textBoxUrl.Text.Trim();
		if (url != "")
		{
			EnqueueUrl(url);
		}
	}

	void StartNextDownload()
	{
		if (urlQueue.Count == 0)
			return;

		// Peek rather than Dequeue keeps the queue non-empty during the download, so new URLs only
		// wait.
		string url = urlQueue.Peek();
		DownloadAsync(url);
	}

	async void DownloadAsync(string url)
	{
		string exe = Path.Combine(Application.StartupPath, "yt-dlp.exe");

		if (!File.Exists(exe))
		{
			urlQueue.Dequeue();
			MessageBox.Show("yt-dlp.exe が見つかりません。");
			return;
		}

		string saveFolder;

		if (listBox1.SelectedIndex == 0)
		{
			saveFolder = Path.Combine(Application.StartupPath, "youtube");
			if (!Directory.Exists(saveFolder))
			{
				Directory.CreateDirectory(saveFolder);
			}
		}
		else
		{
			saveFolder = textBoxSaveFolder.Text;
		}

		PlaySound("pi.wav");

		cts = new CancellationTokenSource();

		// ★ キャンセル対応（タスク内でプロセスを監視）
		Task downloadTask = Task.Run(() =>
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = exe;
				// Backslashes and quotes are percent-encoded, so the URL stays a single quoted
				// argument.
				string quotedUrl = "\"" + url.Replace("\\", "%5C").Replace("\"", "%22") + "\"";
				// The yt-dlp output template names each file by its title and extension inside
				// saveFolder.
				psi.Arguments = "-o \"" + Path.Combine(saveFolder, "%(title)s.%(ext)s") + "\" " + quotedUrl;
				psi.WorkingDirectory = Application.StartupPath;
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;

				currentProc = Process.Start(psi);

				// ★ ここで終了までブロック
				while (!currentProc.HasExited)
				{
					// Polled every 200 ms. After Kill, the loop ends once HasExited becomes true.
					if (cts.IsCancellationRequested)
					{
						try { currentProc.Kill(); } catch {}
					}
					Thread.Sleep(200);
				}
				currentProc.Dispose();
			}
			catch
			{
			}
		});

		// The code after this await resumes on the UI thread, where the queue and the controls are
		// used.
		await downloadTask;

		// ★ キャンセルされていたらキャンセル処理
		if (cts != null && cts.IsCancellationRequested)
		{
			PlaySound("s02.wav");
			urlQueue.Clear();
			return;
		}

		// ★ 正常完了
		urlQueue.Dequeue();
		PlaySound("chin.wav");

		if (urlQueue.Count > 0)
			StartNextDownload();
	}

	// ★ キャンセルボタン
	void buttonCancel_Click(object sender, EventArgs e)
	{
		CancelDownload();
	}

	// ★ 追加：共通キャンセル処理
	void CancelDownload()
	{
		if (cts != null)
		{
			cts.Cancel();
		}
		urlQueue.Clear();
		PlaySound("s02.wav");
	}

	// ★ Esc対応
	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		// Esc is caught before focused controls see it; returning true consumes the key.
		if (keyData == Keys.Escape)
		{
			CancelDownload();
			return true;
		}
		return base.ProcessCmdKey(ref msg, keyData);
	}

	void PlaySound(string file)
	{
		try
		{
			// Sounds are read from the wav subfolder. A missing file is skipped silently, and Play
			// does not block.
			string path = Path.Combine(Application.StartupPath, "wav", file);
			if (File.Exists(path))
			{
				new SoundPlayer(path).Play();
			}
		}
		catch
		{
		}
	}
}
