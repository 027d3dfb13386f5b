/*
 * Shows the stored input history for text box SetData.Num and lets the user pick one entry. Return
 * or Right picks the selected line with Cursor set to 1, and Left picks it with Cursor set to 2.
 * The chosen entry moves to the top of the history in the ini file and is passed to
 * Area2.insertHistory, after which Area2 is shown again. Escape returns without changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

//-------------------------------------------------
// Area2Historyクラス
//-------------------------------------------------
class Area2History : Form
{
	private Area2		a2;
	private Label		ll;
	private ListView	lv;
	private string[]	lines;
	private IniFile		ini;
	private bool		userClosingFlag = true;
	//-------------------------------------------------
	// Area2Historyクラスメイン
	//-------------------------------------------------
	public Area2History(Area2 _a2)
	{
		a2 = _a2;

		SetForm();

		ini = new IniFile(SetData.Source);

		ll = new Label();
		ll.Location = new Point(20, 20);
		ll.Name     = "ll";
		ll.Size     = new Size(300, 30);
		ll.Text     = "キーワード履歴";
		ll.TextAlign = ContentAlignment.MiddleCenter;

		lv = new ListView();
		lv.Location = new Point(20, 50);
		lv.Name = "lv";
		lv.Size = new Size(620, 400);
		lv.FullRowSelect = true;
		lv.MultiSelect = false;
		lv.GridLines = true;
		lv.View = View.Details;

		this.Controls.AddRange(new Control[] { ll, lv });

		add();

		KeyPreview = true;
		KeyDown += new KeyEventHandler(FormKeyDown);
	}
	private void add()
	{
		string text = "";
		// Reads keys 1 to 10 until the first empty one, the same order conclude writes them in.
		for (int i = 1; i < 11; i++)
		{
			if (ini["history" + SetData.Num, i.ToString()] == "") { break; }
			text = text +  ini["history" + SetData.Num, i.ToString()] + "\r\n"; 
		}
		text = text.TrimEnd();
		lines = text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
		lv.Clear();
		lv.View = View.Details;
		lv.Columns.Add("検索履歴");
		lv.BeginUpdate();
		for (int i = 0; i < lines.Length; i++)
		{
			lv.Items.Add(lines[i]);
		}
		lv.EndUpdate();
		lv.Refresh();
		// Area2 opens this window only when key 1 is set, so the list has at least one item.
		lv.Items[0].Selected = true;
		lv.Items[0].Focused = true;
		lv.Focus();
	}
	//-------------------------------------------------
	// form上で発生したイベントごとの処理
	//-------------------------------------------------
	private void FormKeyDown(object sender, KeyEventArgs e)
	{
		// 前画面に戻る
		if (e.KeyCode == Keys.Escape)
		{
			back();
		}
		// 挿入
		if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
		{
			// Cursor tells insertHistory where to put the caret: 1 after the text, 2 at its start.
			SetData.Cursor = 1;
			insert();
		}
		if (e.KeyCode == Keys.Left)
		{
			SetData.Cursor = 2;
			insert();
		}
	}
	//-------------------------------------------------
	// 前画面へ戻る
	//-------------------------------------------------
	private void back()
	{
		userClosingFlag = false;

		a2.Show();
		Close();
		Dispose();
	}


	// 挿入する
	private void insert()
	{
		// 選択がなければ何もしない
		if (lv.SelectedItems.Count == 0) { return; }
		int i = lv.SelectedItems[0].Index;
		// 該当項目は消す
		string chosen = lines[i];
		// The chosen line is blanked and then rebuilt in front of the others, e.g. a, b, c with b
		// chosen gives b, a, c.
		lines[i] = "";
		string all = chosen + "\r\n";
		foreach(string s in lines)
		{
			if (s == "") { continue; }
			all = all + s + "\r\n";
		}
		all = all.TrimEnd();
		lines = all.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

		// The line count is unchanged, so keys 1 to n are all rewritten and none keep stale
		// entries.
		for (int j = 0; j < lines.Length; j++)
		{
			ini["history"+SetData.Num, (j + 1).ToString()] = lines[j];
		}

		userClosingFlag = false;

		// Area2 is still waiting in ShowDialog, so the text box is filled before this window
		// closes.
		a2.insertHistory(chosen);
		a2.Show();
		Close();
		Dispose();
	}
	//-------------------------------------------------
	// フォームの設定
	//-------------------------------------------------
	void SetForm()
	{
		Text                = "NetSearch";
		BackColor           = Color.Aqua;
		FormBorderStyle     = FormBorderStyle.Fixed3D;
		Width               = 800;
		Height              = 600;
		MaximizeBox         = true;
		Font                = new Font("ＭＳ Ｐ明朝", 14);
	}


	//-------------------------------------------------
	// フォーム閉じる時の処理
	//-------------------------------------------------
	protected override void OnFormClosing(FormClosingEventArgs e)
	{

		base.OnFormClosing(e);

		if (e.CloseReason == CloseReason.UserClosing)
		{
			if (!userClosingFlag)
			{
				e.Cancel = true;
			}
			else
			{
				Application.ExitThread();
			}
		}
		else
		{
			Application.ExitThread();
		}
	}
}
