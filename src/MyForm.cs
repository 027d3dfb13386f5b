/*
 * Builds a fixed-size window that lists the *.ini files of the "source" folder under
 * Program.folder by file name, then opens a search form for the chosen one. A choice is made with
 * the first button or with Return on the list, and both go through open. Open stores the file's
 * full path in SetData.Source, hides this window and shows Area1 modally. The second button hides
 * the window and shows Setup modally instead.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// Main window: lists the site definition files of the source folder; the chosen one becomes
/// SetData.Source and its search form opens.
/// </summary>
class MyForm : Form
{
	//宣言--------------------------------------
	Label ll;
	ListBox lb;
	Button bt1;
	Button bt2;
	/// <summary>
	/// Holds the full paths in the same sorted order as the list items, so lb.SelectedIndex can
	/// index this array directly.
	/// </summary>
	string[] files;

	//コンストラクタ--------------------------------------
	public MyForm()
	{
		// The window's size and font are set here before the controls are created and positioned.
		SetForm();

		ll = new Label();
			ll.Location = new Point (20,20);
			ll.Name = "ll";
			ll.Size = new Size(300,30);
			ll.Text = "サイト選択";
			ll.TextAlign =  ContentAlignment.MiddleCenter;

		lb = new ListBox();
			lb.Location = new Point (20,50);
			lb.Name = "lb";
			lb.Size = new Size(580,400);

		bt1 = new Button();
			bt1.Location = new Point(350, 460);
			bt1.Name = "bt1";
			bt1.Size = new Size(120, 30);
			bt1.Text = "決定";
			bt1.UseVisualStyleBackColor = true;

		bt2 = new Button();
			bt2.Location = new Point(470, 460);
			bt2.Name = "bt2";
			bt2.Size = new Size(120, 30);
			bt2.Text = "設定";
			bt2.UseVisualStyleBackColor = true;

		Controls.AddRange(new Control[]{ll,lb,bt1,bt2});
		// Runs after the controls are added, so the list is already on the form when it is filled
		// and its first item selected.
		add();

		//イベント----------------------------------------
		bt1.Click += new EventHandler( bt1Event );
		bt2.Click += new EventHandler( bt2Event );
		// The form sees each key before the focused control does, so Escape closes the window from
		// any control.
		KeyPreview = true;

		KeyDown += FormKeyDown;
	}

	void add()
	{
		string dir = Path.Combine(Program.folder, "source");
		// A missing folder gives an empty list: nothing is selected, and open returns without
		// doing anything.
		files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.ini") : new string[0];
		// Sorting comes before the list is filled, so item i and files[i] stay the same file.
		Array.Sort(files);
		foreach(string file in files)
		{
			lb.Items.Add(Path.GetFileNameWithoutExtension(file));
		}
		if(lb.Items.Count > 0)
		{
			// Selects the first site so that Return or the first button works at once.
			lb.SetSelected(0,true);
		}
	}

	void FormKeyDown(object sender, KeyEventArgs e)
	{
//Escape-------------------------------------------
		if(e.KeyCode == Keys.Escape) {
			Close();
			return;
		}
//Return-------------------------------------------
		if(e.KeyCode == Keys.Return && ActiveControl == lb) {
			// Marks Return as handled so the ListBox does not also act on it.
			e.Handled = true;
			open();
		}
	}
	//---------------------------------------------
	public void bt1Event(object sender, System.EventArgs e)
	{
		open();
	}
	//---------------------------------------------
	public void bt2Event(object sender, System.EventArgs e)
	{
		Hide();
		new Setup(this).ShowDialog();
		// The dialogs end by Dispose; under Mono this window stays disabled after that.
		Enabled = true;
	}
	//---------------------------------------------
	void open()
	{
		// An empty list leaves SelectedIndex at -1, which would otherwise index outside files.
		if(lb.SelectedIndex < 0)
		{
			return;
		}
		// Area1 is shown after this, so the chosen site's path is already in SetData.Source when
		// it opens.
		SetData.Source = files[lb.SelectedIndex];
		Hide();
		new Area1(this).ShowDialog();
		Enabled = true;
	}
	//---------------------------------------------
	public void AreaReturn()
	{
		new Result1(this).ShowDialog();
	}
	//---------------------------------------------
	public void SetupReturn()
	{
		// Puts the focus back on the list, so Return opens the selected site again.
		ActiveControl = lb;
	}

	//ウィンドウ設定------------------------------------------------------
	void SetForm()
	{
		Text        = "NetSearch";
		BackColor    = Color.Aqua;
		FormBorderStyle  = FormBorderStyle.Fixed3D;
		Width  = 640;
		Height  = 560;
		MaximizeBox = true;
		Font = new Font("ＭＳ Ｐ明朝", 14);
	}
}
