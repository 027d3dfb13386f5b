/*
 * Builds an input screen from the "area2" section of the source settings file and turns what the
 * user enters into a query string. setup reads each numbered entry "n=type;label;...", and the
 * builder methods add one labelled control per entry, stacked 40 pixels apart. Each text box keeps
 * up to ten past entries in the ini file under "history" plus its one-based field number.
 * Area2History shows that list on Down arrow and hands the chosen entry back through
 * insertHistory. conclude walks the entries in order and URL-encodes text, then stores the query
 * in SetData and either returns to Area1, opens Area3, or only leaves the query for the clipboard.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Web;

// Area2クラス
class Area2 : Form
{
	private Area1           a1;
	private Label[]         tl = new Label[10];
	private TextBox[]       tb = new TextBox[10];
	private Label[]         tls = new Label[5];
	private TextBox[]       tbs = new TextBox[5];
	private Label[]         ll = new Label[10];
	private ListBox[]       lb = new ListBox[10];
	private CheckBox[]      cb = new CheckBox[10];
	private Button          btn1;
	private Button          btn2;
	private string          param = "";
	/// <summary>
	/// Top edge for the next control; each builder adds 40, so the cancel button added last sits
	/// below every entry.
	/// </summary>
	private int		y = 20;
	/// <summary>
	/// Raw text after "n=" for entry n, indexed from 1; listbox may rewrite an entry, and conclude
	/// reads these same strings.
	/// </summary>
	private string[]	iniList  = new string[20];
	/// <summary>
	/// controlIndex[n] holds the slot of entry n's control within the array of its kind (tb, lb or
	/// cb), so conclude can read the value back; entries count from 1.
	/// </summary>
	private int[]		controlIndex = new int[20];
	/// <summary>
	/// Number of the entry being built or read; setup and conclude reset it to 1, and the builder
	/// methods read iniList[cc].
	/// </summary>
	private int		cc;
	/// <summary>
	/// ct, cts, cl and cx count the controls made so far of each kind, which is also the next free
	/// slot in its array.
	/// </summary>
	private int		ct;
	private int		cts;
	private int		cl;
	private int		cx;
	private int		copyOnly;
	private IniFile         ini;
	/// <summary>
	/// While false, a close with reason UserClosing is cancelled rather than ending the thread;
	/// screen changes set it false first.
	/// </summary>
	private bool		userClosingFlag = true;

	//-------------------------------------------------
	// Area2クラスメイン
	//-------------------------------------------------
	public Area2(Area1 _a1)
	{
		// Records in shared state which screen is active.
		SetData.Area = 2;

		a1 = _a1;

		SetForm();				// フォームの初期化

		ini = new IniFile(SetData.Source);

		// setup must run before the cancel button is placed, because it advances y past all
		// generated rows.
		setup();

		btn2 = new Button();
		btn2.Location = new Point(400,y);
		btn2.Name = "btn2";
		btn2.Size = new Size(180,30);
                btn2.Text = "キャンセル";
		btn2.UseVisualStyleBackColor = true;		
		this.Controls.Add(btn2);
		btn2.Click += new EventHandler(btn2Click);

		// Lets the form see keys before the focused control does, so Escape and Return
		// combinations work from any text box.
		KeyPreview = true;
		KeyDown += new KeyEventHandler(FormKeyDown);
	}

	//-------------------------------------------------
	// form上で発生したイベントごとの処理
	//-------------------------------------------------

	// key click
	private void FormKeyDown(object sender, KeyEventArgs e)
	{

		// 前画面に戻る 
		if (e.KeyCode == Keys.Escape)
		{
			Scr.PlaySound0(Program.folder + "\\wav\\se_30105.wav");
			back();
		}
		// パラメータをクリップボードへコピー
		if (e.Control && e.Shift && e.KeyCode == Keys.Return)
		{
			// copyOnly set to 1 makes conclude build the query and stop before it moves to another
			// screen. It is reset so that a later button click does navigate.
			copyOnly = 1;
			conclude();
			copyOnly = 0;
			// conclude has just left the full query in SetData.Param.
			Clipboard.SetText(SetData.Param);
			e.Handled = true;
			return;
		}
		// パラメータをクリップボードへコピー
		if (e.Shift && e.KeyCode == Keys.Return)
		{
			copyOnly = 1;
			conclude();
			copyOnly = 0;
			Clipboard.SetText(SetData.Param);
			e.Handled = true;
			return;
		}
		// パラメータをクリップボードへコピー
		if (e.Control && e.KeyCode == Keys.Return)
		{
			copyOnly = 1;
			conclude();
			copyOnly = 0;
			Clipboard.SetText(SetData.Param);
			e.Handled = true;
			return;
		}
		// Only controls whose name contains "tb" open the history, which matches the names textbox
		// gives its boxes.
		if ((e.KeyCode == Keys.Down))
		{
			Control c = this.ActiveControl;
			if (c.Name.IndexOf("tb") == -1)
			{
				return;
			}
			history();
		}
		if ((e.Control && e.KeyCode == Keys.Delete))
		{
			Control c = this.ActiveControl;
			if (c == null || c.Name.IndexOf("tb") == -1)
			{
				return;
			}
			// The field number comes from the name, e.g. "tb3" gives 3, and Num becomes 4 because
			// history sections are one-based.
			SetData.Num = int.Parse(c.Name.Substring(2))+1;
			if (ini["history"+SetData.Num,"1"] == "") { return; }
			// Clears keys 1 to 10 up to the first empty one; conclude and insert write history
			// from key 1 without gaps.
			for (int i = 1; i < 11; i++)
			{
				if (ini["history" + SetData.Num, i.ToString()] == "") { break; }
				ini["history" + SetData.Num, i.ToString()] = "";
			}
		}
	}
	// 決定ボタンクリック
	void btn1Click(object sender, EventArgs e)
	{
		conclude();
	}
	// キャンセルボタンクリック
	void btn2Click(object sender, EventArgs e)
	{
		back();
	}
	// 前画面へ戻る
	private void back()
	{
		userClosingFlag = false;
		a1.Show();
		Close(); 
		Dispose();
	}
	// 入力履歴
	private void history()
	{
		Control c = this.ActiveControl;
		SetData.Num = int.Parse(c.Name.Substring(2)) + 1;

		// With no stored history nothing opens.
		if (ini["history" + SetData.Num, "1"] == "") { return; }

		// ShowDialog blocks until the history window closes, and insertHistory may run before it
		// returns.
		this.Hide();
		new Area2History(this).ShowDialog();
		Enabled = true;
	}
	// 選択履歴を挿入
	public void insertHistory(string keyword)
	{

		// Num was set by history() before the dialog opened, so Num-1 is the text box that asked
		// for history.
		tb[SetData.Num-1].Text = keyword;
		// Cursor 1 (Return or Right in the history window) puts the caret after the text;
		// otherwise it goes to the start.
		if (SetData.Cursor == 1)
		{
			tb[SetData.Num - 1].Select(tb[SetData.Num - 1].Text.Length, 0);
		}
		else
		{
			tb[SetData.Num- 1].SelectionStart = 0;
			tb[SetData.Num- 1].ScrollToCaret();
		}
	}
	// 次画面へ
	private void next()
	{
		userClosingFlag = false;
		this.Hide();
		new Area3(this).ShowDialog();
		Enabled = true;
		// Area3 is modal, so this runs only after it closes.
		userClosingFlag = true;		// 戻った画面は閉じるボタンで閉じられる
	}
	//	------------------------------------------------
	//	二画面目で来たフォームを２でなく１で閉じてくる
	//	------------------------------------------------
	public void back2()
	{
		userClosingFlag = false;
		this.Hide();
		// Hands the return to Area1 so it can close this form as well.
		a1.back2();
		Close(); 
	}

	//-------------------------------------------------
	// フォームの設定
	//-------------------------------------------------
	void SetForm()
	{
		Text                = "NetSearch";
		BackColor           = Color.Aqua;
		FormBorderStyle     = FormBorderStyle.Fixed3D;
		Width               = 640;
		Height              = 560;
		MaximizeBox         = true;
		Font                = new Font("ＭＳ Ｐ明朝", 14);
	}


	//-------------------------------------------------
    	// フォーム閉じる時の処理
    	//-------------------------------------------------
	protected override void OnFormClosing( FormClosingEventArgs e ) {
	
        	base.OnFormClosing(e);

        	// A user close with the flag set, or any other close reason, ends the message loop of
        	// this thread.
        	if(e.CloseReason == CloseReason.UserClosing ) {
        		if(!userClosingFlag ) {
            			e.Cancel = true;
        		} else {
            			Application.ExitThread();
        		}
        	} else {
            		Application.ExitThread();
        	}
    	}

	private void listbox()
	{
		// Fields: sp[0] type, sp[1] label, sp[2] query prefix, sp[3] index selected by default,
		// sp[4] comma-separated "value:text" items.
		string[] sp = iniList[cc].Split(new char[] {';'});

		controlIndex[cc] = cl;

		ll[cl] = new Label();
		ll[cl].Location = new Point(20, y);
		ll[cl].Name     = "ll" + cl.ToString();
		ll[cl].Size     = new Size(170, 30);
		ll[cl].Text     = sp[1];
		ll[cl].TextAlign = ContentAlignment.MiddleCenter;
		this.Controls.Add(ll[cl]);

		lb[cl] = new ListBox();
		lb[cl].Location = new Point(200, y);
		lb[cl].Name     = "lb" + cl.ToString();
		lb[cl].Size     = new Size(420, 30);
		this.Controls.Add(lb[cl]);

		// 年・月・日・時デフォルトの既定値
		DateTime dt = DateTime.Now;

		// 年デフォルト
		if (sp[1] == "年")
		{
			// The year list keeps only its item count: with three items and current year Y it
			// becomes Y, Y+1 and Y+2, each written as value:Y年. The new string is written back so
			// conclude maps the index to these values.
			sp[4] = sp[4].TrimEnd();
			int count = sp[4].Split(new char[] {','}).Length;
			string ys = "";
			for (int i = 0; i < count; i++)
			{
				ys = ys + (dt.Year+i) + ":" + (dt.Year + i) + "年,";
			}
			ys = ys.TrimEnd(new char[] { ',' });
			sp[4] = ys;
			iniList[this.cc] = string.Join(";", sp);
		}
		// 月デフォルト
		if (sp[1] == "月") { sp[3] = (dt.Month - 1).ToString(); }
		// 日
		if (sp[1] == "日") { sp[3] = (dt.Day - 1).ToString(); }
		// 時
		if (sp[1] == "時") { sp[3] = dt.Hour.ToString(); }

		string[] items = sp[4].Split(new char[] { ',' });
		
		lb[cl].BeginUpdate();
		for (int j = 0; j < items.Length; j++)
		{
			// Empty items such as one after a trailing comma are skipped, and only the display
			// text after the colon is shown.
			if (items[j] == "") { continue; }
			string[] pair = items[j].Split(new char[] { ':' });
			lb[cl].Items.Add(pair[1]);
		}
		lb[cl].EndUpdate();
		// sp[3] must be a valid index into the items just added.
		lb[cl].SetSelected(int.Parse(sp[3]), true);

		lb[cl].Refresh();
		cl++;
		y += 40;
	}

	private void textbox()
	{
		string[] sp = iniList[cc].Split(new char[] {';'});

		controlIndex[cc] = ct;

		tl[ct] = new Label();
		tl[ct].Location = new Point(20, y);
		tl[ct].Name     = "tl" + ct.ToString();
		tl[ct].Size     = new Size(170, 30);
		tl[ct].Text     = sp[1];
		tl[ct].TextAlign = ContentAlignment.MiddleCenter;
		this.Controls.Add(tl[ct]);

		tb[ct] = new TextBox();
		tb[ct].Location = new Point(200, y);
		// FormKeyDown and history parse this name back to a field number.
		tb[ct].Name     = "tb" + ct.ToString();
                tb[ct].Size = new Size(420, 30);
		this.Controls.Add(tb[ct]);
		ct++;
		y += 40;
	}

	private void textboxs()
	{
		string[] sp = iniList[cc].Split(new char[] {';'});

		controlIndex[cc] = cts;

		tls[cts] = new Label();
		tls[cts].Location = new Point(20, y);
		tls[cts].Name = "tls" + cts.ToString();
		tls[cts].Size = new Size(170, 30);
		tls[cts].Text = sp[1];
		tls[cts].TextAlign = ContentAlignment.MiddleCenter;
		this.Controls.Add(tls[cts]);

		tbs[cts] = new TextBox();
		tbs[cts].Location = new Point(200, y);
		tbs[cts].Name = "ts" + cts.ToString();
		tbs[cts].Size = new Size(420, 30);
		this.Controls.Add(tbs[cts]);
		cts++;
		y += 40;
	}


	private void checkbox()
	{
		string[] sp = iniList[cc].Split(new char[] {';'});

		controlIndex[cc] = cx;

		cb[cx] = new CheckBox();
		cb[cx].Location = new Point(200, y);
		cb[cx].Size = new Size(300, 30);
		cb[cx].Text = sp[1];
		// A default of "1" starts the box checked.
		if (sp[3] == "1") { cb[cx].Checked = true; }
		else              { cb[cx].Checked = false; }
		this.Controls.Add(cb[cx]);
		cx++;
		y += 40;
	}

	private void button()
	{
		string[] sp = iniList[cc].Split(new char[] {';'});
		btn1 = new Button();
		btn1.Location = new Point(400, y);
		btn1.Name     = "btn1";
		btn1.Size     = new Size(180, 30);
		btn1.Text     = sp[1];
		btn1.UseVisualStyleBackColor = true;
		this.Controls.Add(btn1);
		// The button caption comes from sp[1], and clicking it builds the query through conclude.
		btn1.Click += new EventHandler(btn1Click);
		y += 40;
	}

	private void setup()
	{
		string text = SetFile.ReadTextFile(SetData.Source);

		// Splitting on '[' cuts the file into sections; the last one whose text contains "area2"
		// is used.
		string[] lines = text.Split(new char[] { '[' });

		// sourceからareaを検索
		string section = "";
		foreach (string s in lines)
		{
			if (s.IndexOf("area2") >= 0)
			{
				section = s;
			}
		}

		section = section.TrimEnd();
		lines = section.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

		cc = 1;
		// 配列をiniListにインポートしたのち、inputタグ処理
		foreach (string s in lines)
		{
			if (s == "") { continue; }
			// Only a line containing the current number followed by "=" is taken, so entries must
			// be numbered 1, 2, 3 in order, and other lines are skipped without advancing cc.
			if (s.IndexOf(cc.ToString() + "=") < 0) { continue; }

			// The value is everything after "n=", assuming the line starts with it.
			int start = (cc.ToString() + "=").Length;
			int length = s.Length - start;

			text = s.Substring(start,length);

			iniList[cc] = text;

			string[] sp = text.Split(new char[] {';'});

			if (sp[0] == "text") { textbox(); }
			if (sp[0] == "select" || sp[0] == "radio") { listbox(); }
			if (sp[0] == "checkbox") { checkbox(); }
			if (sp[0] == "submit") { button(); }
			cc++;
		}
	}

	private void conclude()
	{
		param = "";
		string code = ini["source", "code"];
		// The query uses the character encoding named by the code key of the source section.
		Encoding encoding = Encoding.GetEncoding(code);

		cc = 1;

		foreach (string s in iniList)	// iniListから取得
		{
			if (string.IsNullOrEmpty(s)) { continue; }
			string[] sp = iniList[cc].Split(new char[] {';'});		// ini-list
			// The first submit entry ends the walk, and its sp[2] later chooses the next screen.
			if (sp[0] == "submit")
			{
				SetData.Submit = sp[2];
				break;
			}
			if (sp[0] == "text")
			{
				// ／＼textの場合／＼-------------------------------------
				string text = tb[controlIndex[cc]].Text;

				if (text != "")
				{
					//------------------------------------------//
					// 同じ内容がhistoryにあった場合、削除する
					//------------------------------------------//
					string save = "";
					// found becomes 1 when the entered text is already in this field's history. The
					// history then stays unchanged.
					int found = 0;
					for (int i = 0; i < 10; i++)
					{
						// The history section number is the text box slot plus 1, matching Num in
						// history().
						string keyword = ini["history" + (controlIndex[cc]+1), (i + 1).ToString()];

						if (keyword == "") { break; }
						if(keyword == text) { found = 1; }
						save = save + keyword + "\r\n";
					}
					//------------------------------------------//
					// マッチしなければ・・・
					//------------------------------------------//
					if (found == 0)
					{
						// New text goes first and older entries follow, e.g. history a, b plus new
						// c gives c, a, b; writing stops after 10, dropping the oldest.
						save = text + "\r\n" + save;
						save = save.TrimEnd();
						string[] keywords = save.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
						for (int i = 0; i < keywords.Length; i++)
						{
							if (i == 10) { break; }
							ini["history" + (controlIndex[cc]+1), (i + 1).ToString()] = keywords[i];
						}
					}
				}
				text = HttpUtility.UrlEncode(text, encoding);
				// With three fields the value follows sp[2]; with a fourth it appears twice, e.g.
				// "q=", "&r=" and x give "q=x&r=x".
				if (sp.Length == 3) { param += sp[2] + text; }
				else { param += sp[2] + text + sp[3] + text; }
			}
			if (sp[0] == "select" || sp[0] == "radio")
			{
				int i = lb[controlIndex[cc]].SelectedIndex;
				string[] items = sp[4].Split(new char[]{','});
				// The query gets the value before the colon of the selected item, not the text
				// shown.
				string[] pair = items[i].Split(new char[] {':'});
				param += sp[2] + pair[0];
			}
			if (sp[0] == "checkbox")
			{
				if (cb[controlIndex[cc]].Checked) { param += sp[2] + "1"; }
				else                     { param += sp[2] + "0"; }
			}
			if (sp[0] == "blank")
			{
				// A blank entry adds its second field to the query as written.
				param += sp[1];
			}

			cc++;

		}
		SetData.Param2 = param;
		SetData.Param = SetData.Param1 + SetData.Param2;

		// 以降、どの画面でも変わらない分
		if (copyOnly == 1) { return; }

		// A submit value of "search" returns to Area1; any other value opens Area3.
		if (SetData.Submit == "search")
		{
			back2();         // Area1へ戻る
		}
		else
		{
			next();          // 次画面へ
		}
	}
}
