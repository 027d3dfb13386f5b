/*
 * Builds a search query in three forms that share static state through SetData and read an
 * ini-style settings file at SetData.Source. Area3 reads the numbered entries of the section that
 * contains "area3" and turns each into a row of controls. Its conclude() reads those rows back in
 * entry order, URL-encodes text, keeps a ten-item keyword history per text box, and joins the
 * result onto the query parts held in SetData. Area3History lists one box's history and writes the
 * chosen keyword back to the front. Result1 downloads SetData.Param, cuts a title, list and page
 * block out of the HTML using the [result1] patterns, and shows lines of the form
 * "label&&url&&type". In each form, a close made by the user while userClosingFlag is still true
 * ends the application thread.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

/// <summary>
/// Form whose rows come from the "area3" section; closing it in code hands control back to the
/// Area2 it was opened from.
/// </summary>
class Area3 : Form
{
    /// <summary>
    /// The parent form, shown again by back() and asked to close itself by back2().
    /// </summary>
    Area2 a2;

    //-----------------
    Button btn1, btn2;
    /// <summary>
    /// cc is the 1-based number of the entry being handled. ct, cts, cl and cx count the text
    /// boxes, second text boxes, list boxes and check boxes made so far, so each is also the next
    /// free index in its array.
    /// </summary>
    int cc, ct, cts, cl, cx;

    /// <summary>
    /// Set to 1 only for the length of a clipboard copy, so that conclude() returns before it can
    /// navigate.
    /// </summary>
    int copyOnly;

    IniFile ini;
    /// <summary>
    /// Stays true until code closes or hides the form, which tells OnFormClosing whether to end the
    /// application thread.
    /// </summary>
    bool userClosingFlag = true;

    Label[] tl = new Label[10];
    /// <summary>
    /// Boxes are named "tb0", "tb1" and so on. history() and Ctrl+Delete parse that number, so
    /// "tb2" uses the ini section "history3".
    /// </summary>
    TextBox[] tb = new TextBox[10];

    /// <summary>
    /// Only five second text boxes fit here, against ten of each other kind.
    /// </summary>
    Label[] tls = new Label[5];
    TextBox[] tbs = new TextBox[5];

    Label[] ll = new Label[10];
    ListBox[] lb = new ListBox[10];

    CheckBox[] cb = new CheckBox[10];

    string param = "";
    /// <summary>
    /// Top of the next row. It starts at 20, and each created row adds 40, so the cancel button
    /// lands below the last row.
    /// </summary>
    int y = 20;

    /// <summary>
    /// Indexed by entry number, so slot 0 stays null and at most entries 1 to 19 fit. Each slot
    /// holds the raw text after "n=".
    /// </summary>
    string[] iniList = new string[20];
    /// <summary>
    /// For each entry number, the index of its control within that control kind's own array.
    /// </summary>
    int[] controlIndex = new int[20];

    public Area3(Area2 _a2)
    {
        // Tells the shared state that the third input area is now active.
        SetData.Area = 3;

        a2 = _a2;

        SetForm();
        ini = new IniFile(SetData.Source);

        // Must run before btn2 is placed, because it advances y past every row.
        setup();

        //-----------------
        btn2 = new Button();
        btn2.Location = new Point(400, y);
        btn2.Name = "btn2";
        btn2.Size = new Size(180, 30);
        btn2.Text = "キャンセル";
        btn2.UseVisualStyleBackColor = true;
        this.Controls.Add(btn2);
        btn2.Click += new System.EventHandler(btn2Click);

        // Lets the form see keys before the focused control does, so Escape and the Enter
        // combinations work from any box.
        KeyPreview = true;
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(FormKeyDown);
    }

    //-----------------
    void FormKeyDown(object sender, KeyEventArgs e)
    {
        //-----------------
        if (e.KeyCode == Keys.Escape)
        {
            // Escape plays a sound and returns to Area2.
            Scr.PlaySound0(Program.folder + "\\wav\\se_30105.wav");
            back();
        }

        //-----------------
        if (e.Control && e.Shift && e.KeyCode == Keys.Enter)
        {
            // With copyOnly set to 1, conclude() only builds the query for the clipboard and does
            // not leave the form. All three modifier+Enter combinations do the same thing.
            copyOnly = 1;
            conclude();
            copyOnly = 0;
            // SetData.Param now holds the whole query, the parts from earlier areas included.
            Clipboard.SetText(SetData.Param);
            e.Handled = true;
            return;
        }

        //-----------------
        if (e.Shift && e.KeyCode == Keys.Enter)
        {
            copyOnly = 1;
            conclude();
            copyOnly = 0;
            Clipboard.SetText(SetData.Param);
            e.Handled = true;
            return;
        }

        //-----------------
        if (e.Control && e.KeyCode == Keys.Enter)
        {
            copyOnly = 1;
            conclude();
            copyOnly = 0;
            Clipboard.SetText(SetData.Param);
            e.Handled = true;
            return;
        }

        //-----------------
        switch(e.KeyCode)
        {
            //-----------------
            case Keys.Down:
                // Only the "tb" boxes have a history. The second text boxes are named "ts" and so
                // never match.
                if ( (this.ActiveControl.Name.IndexOf("tb")) == -1 )
                    return;
  
                history();
                break;

            //-----------------
            case Keys.Delete:
                if (e.Control)
                {
                    // Ctrl+Delete clears the stored history of the focused text box. A box with
                    // nothing stored at key 1 is left as it is.
                    Control active = this.ActiveControl;
                    if (active.Name.IndexOf("tb") == -1)
                        break;
                    // This also sets SetData.Num as a side effect, with the same numbering that
                    // history() uses.
                    SetData.Num = int.Parse(active.Name.Substring(2)) + 1;
                    if (ini["history" + SetData.Num, "1"] == "")
                        break;

                    // History keys run from 1 to 10 without gaps, so clearing stops at the first
                    // empty key.
                    for (int i = 1; i < 11; i++)
                    {
                        if (ini["history" + SetData.Num, i.ToString()] == "")
                            break;

                        ini["history" + SetData.Num, i.ToString()] = "";
                    }
                }
                break;
        }
	}

    //-----------------
    void btn1Click(object sender, EventArgs e)
    {
        // btn1 is the submit button built from the "submit" entry.
        conclude();
    }

    //-----------------
    void btn2Click(object sender, EventArgs e)
    {
        back();
    }

    //-----------------
    void back()
    {
        // Clearing the flag keeps OnFormClosing from ending the application thread when this close
        // runs.
        userClosingFlag = false;
        a2.Show();
        this.Close();
        this.Dispose();
    }

    //-----------------
    void history()
    {
        // Works out the 1-based history section from the focused box's name. Nothing happens when
        // that box has no stored keyword.
        Control cn = this.ActiveControl;
        SetData.Num = int.Parse(cn.Name.Substring(2)) + 1;
        if (ini["history" + SetData.Num, "1"] == "")
            return;

        // This form is hidden while the history list is shown modally. The history form itself
        // calls insertHistory and Show on this form.
        this.Hide();
        Area3History ah = new Area3History(this);
        ah.ShowDialog();
        Enabled = true;
    }

    //-----------------
    public void insertHistory(string keyword)
    {
        // SetData.Num was set by history() and is 1-based, so Num - 1 gives the box index.
        tb[SetData.Num - 1].Text = keyword;

        // When Cursor is 1, set by Enter or Right in the history form, the caret goes to the end
        // of the text. Otherwise, as after Left, it goes to the start and the box scrolls there.
        if (SetData.Cursor == 1)
        {
            tb[SetData.Num - 1].Select(tb[SetData.Num - 1].Text.Length, 0);
        }
        else
        {
            tb[SetData.Num - 1].SelectionStart = 0;
            tb[SetData.Num - 1].ScrollToCaret();
        }
    }

    //-----------------
    void next()
    {
        userClosingFlag = false;
        this.Hide();
    }

    //-----------------
    public void back2()
    {
        // Hides this form, lets Area2 run its own back2, and then closes this form.
        userClosingFlag = false;
        this.Hide();
        a2.back2();
        this.Close();
    }

    //-----------------
    void SetForm()
    {
        //-----------------
        this.Text = "NetSearch";
        this.BackColor = Color.Aqua;

        FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.Width = 640;
        this.Height = 560;
        MaximizeBox = true;
        this.Font = new Font("ＭＳ Ｐ明朝", 14);
    }

    //-----------------
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        //-----------------
        base.OnFormClosing(e);

        //-----------------
        if (e.CloseReason == CloseReason.UserClosing)
        {
            // A close made by code, with the flag cleared, is cancelled here. A user close while
            // the flag is true, or a close for any other reason, ends the message loop of the
            // thread.
            if (userClosingFlag == false)
            {
                e.Cancel = true;
            }
            else
            {
                System.Windows.Forms.Application.ExitThread();
            }
        }
        else
        {
            System.Windows.Forms.Application.ExitThread();
        }
    }

    //-----------------
    void listbox()
    {
        // Select and radio entries have the form
        // type;label;name;selectedIndex;value:text,value:text,...
        string[] lista = iniList[cc].Split(';');

        // controlIndex maps the entry number to this control's index within its own array, so conclude()
        // can find the control again.
        controlIndex[cc] = cl;

        //-----------------
        ll[cl] = new Label();
        ll[cl].Location = new Point(20, y);
        ll[cl].Name = "ll" + cl.ToString();
        ll[cl].Size = new Size(170, 30);
        ll[cl].Text = lista[1];
        ll[cl].TextAlign = ContentAlignment.MiddleCenter;
        this.Controls.Add(ll[cl]);

        lb[cl] = new ListBox();
        lb[cl].Location = new Point(200, y);
        lb[cl].Name = "lb" + cl.ToString();
        lb[cl].Size = new Size(420, 30);
        this.Controls.Add(lb[cl]);

        //-----------------
        System.DateTime now = DateTime.Now;

        // For a "年" list, only the number of configured items is kept. Its values are rebuilt from
        // the current year, so three items in year Y become "Y:Y年,Y+1:Y+1年,Y+2:Y+2年".
        if (lista[1] == "年")
        {
            lista[4] = lista[4].TrimEnd();
            int yearCount = lista[4].Split(',').Length;
            string years = "";
            for (int i = 0; i < yearCount; i++)
            {
                years += now.Year + i + ":" + (now.Year + i) + "年,";
            }
            years = years.TrimEnd(',');
            lista[4] = years;
            // Written back so that conclude() reads the rebuilt values at the same index the list
            // shows.
            iniList[cc] = string.Join(";", lista);
        }
        if (lista[1] == "月")
        {
            // Index month - 1 selects the current month when the list starts at month 1. The hour
            // branch uses the hour itself, so that list starts at 0. These defaults exist only in
            // the control and are not stored.
            lista[3] = (now.Month - 1).ToString();
        }
        if (lista[1] == "日")
        {
            lista[3] = (now.Day - 1).ToString();
        }
        if (lista[1] == "時")
        {
            lista[3] = now.Hour.ToString();
        }

        //-----------------
        string[] items = lista[4].Split(',');

        lb[cl].BeginUpdate();
        for (int i = 0; i < items.Length; i++)
        {
            // Empty items, such as one left by a trailing comma, are skipped.
            if (items[i] == "")
                continue;

            string[] pair = items[i].Split(':');
            // The list shows the part after the colon. conclude() sends the part before it.
            lb[cl].Items.Add(pair[1]);
        }
        lb[cl].EndUpdate();

        // The stored or defaulted index has to be below the number of items added.
        lb[cl].SetSelected(int.Parse(lista[3]), true);
        lb[cl].Refresh();

        //-----------------
        cl++;
        y = y + 40;
    }

    //-----------------
    void textbox()
    {
        // Text entries have the form type;label;prefix with an optional fourth field, which
        // conclude() appends after the keyword.
        string[] lista = iniList[cc].Split(';');
        controlIndex[cc] = ct;

        //-----------------
        tl[ct] = new Label();
        tl[ct].Location = new Point(20, y);
        tl[ct].Name = "tl" + ct.ToString();
        tl[ct].Size = new Size(170, 30);
        tl[ct].Text = lista[1];
        tl[ct].TextAlign = ContentAlignment.MiddleCenter;
        this.Controls.Add(tl[ct]);

        tb[ct] = new TextBox();
        tb[ct].Location = new Point(200, y);
        tb[ct].Name = "tb" + ct.ToString();
        tb[ct].Size = new Size(420, 30);
        this.Controls.Add(tb[ct]);

        //-----------------
        ct++;
        y = y + 40;
    }

    //-----------------
    void textboxs()
    {
        string[] lista = iniList[cc].Split(';');
        controlIndex[cc] = cts;

        //-----------------
        tls[cts] = new Label();
        tls[cts].Location = new Point(20, y);
        tls[cts].Name = "tls" + cts.ToString();
        tls[cts].Size = new Size(170, 30);
        tls[cts].Text = lista[1];
        tls[cts].TextAlign = ContentAlignment.MiddleCenter;
        this.Controls.Add(tls[cts]);

        tbs[cts] = new TextBox();
        tbs[cts].Location = new Point(200, y);
        tbs[cts].Name = "ts" + cts.ToString();
        tbs[cts].Size = new Size(420, 30);
        this.Controls.Add(tbs[cts]);

        //-----------------
        cts++;
        y = y + 40;
    }

    //-----------------
    void checkbox()
    {
        // A stored default of "1" in the fourth field starts the box checked, and any other value
        // starts it unchecked.
        string[] lista = iniList[cc].Split(';');
        controlIndex[cc] = cx;

        //-----------------
        cb[cx] = new CheckBox();
        cb[cx].Location = new Point(200, y);
        cb[cx].Size = new Size(300, 30);
        cb[cx].Text = lista[1];

        if (lista[3] == "1")
        {
            cb[cx].Checked = true;
        }
        else
        {
            cb[cx].Checked = false;
        }

        this.Controls.Add(cb[cx]);

        //-----------------
        cx++;
        y = y + 40;
    }

    //-----------------
    void button()
    {
        // The label comes from the second field. conclude() reads the third field of this entry as
        // the submit action.
        string[] lista = iniList[cc].Split(';');

        //-----------------
        btn1 = new Button();
        btn1.Location = new Point(400, y);
        btn1.Name = "btn1";
        btn1.Size = new Size(180, 30);
        btn1.Text = lista[1];
        btn1.UseVisualStyleBackColor = true;
        this.Controls.Add(btn1);
        btn1.Click += new System.EventHandler(btn1Click);

        //-----------------
        y = y + 40;
    }

    //-----------------
    void setup()
    {
        // The whole file is split on '[' so that each piece is one section. When several pieces
        // contain "area3", the last one is used.
        string text = SetFile.ReadTextFile(SetData.Source);
        string[] Lines = text.Split('[');

        string section = "";
        foreach (string Line in Lines)
        {
            if (Line.IndexOf("area3") == -1)
                continue;

            section = Line;
        }

        section = section.TrimEnd();
        Lines = section.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

        //-----------------
        cc = 1;
        foreach (string Line in Lines)
        {
            if (Line == "")
                continue;

            // Only a line that contains the current number followed by "=" is taken, and cc
            // advances only then. Entries therefore have to be numbered 1, 2, 3 in file order.
            if (Line.IndexOf(cc + "=") == -1)
                continue;

            // Takes everything after "n=", which assumes the line starts with it.
            int pos = (cc + "=").Length;
            int len = Line.Length - pos;
            text = Line.Substring(pos, len);

            iniList[cc] = text;
            string[] lista = text.Split(';');

            // Types other than these, such as "blank", are stored in iniList but create no
            // control.
            if (lista[0] == "text")
            {
                textbox();
            }

            if (lista[0] == "select" || lista[0] == "radio")
            {
                listbox();
            }

            if (lista[0] == "checkbox")
            {
                checkbox();
            }

            if (lista[0] == "submit")
            {
                button();
            }

            //-----------------
            cc++;
        }
    }

    //-----------------
    void conclude()
    {
        param = "";
        // The charset named under [source] code is used for URL encoding, so each non-ASCII
        // character becomes its bytes in that charset, each written as %XX, and a space becomes
        // "+".
        string code = this.ini["source", "code"];

        //-----------------
        System.Text.Encoding encode = System.Text.Encoding.GetEncoding(code);

        cc = 1;
        foreach (string entry in iniList)
        {
            // Slot 0 and the unused slots after the last entry are null and skipped. The fields are
            // read through cc, which assumes the entries are consecutive from 1.
            if (string.IsNullOrEmpty(entry))
                continue;

            string[] lista = iniList[cc].Split(';');
            // A submit entry records its action and ends the query, so entries after it add
            // nothing.
            if (lista[0] == "submit")
            {
                SetData.Submit = lista[2];
                break;
            }

            if (lista[0] == "text")
            {
                string keyword = tb[controlIndex[cc]].Text;

                //-----------------
                if (keyword != "")
                {
                    // Reads up to ten stored keywords. If the new keyword is not among them, it is
                    // put in front and the first ten are written back. With a full list a to j,
                    // entering k stores k, a, ..., i and drops j. A keyword already stored leaves
                    // the order unchanged.
                    string historyText = "";

                    int found = 0;
                    for (int i = 0; i < 10; i++)
                    {
                        string stored = this.ini["history" + (controlIndex[cc] + 1), (i + 1).ToString()];
                        if (stored == "")
                            break;

                        if (stored == keyword)
                            found = 1;

                        historyText += stored + "\r\n";
                    }

                    if (found == 0)
                    {
                        historyText = keyword + "\r\n" + historyText;

                        historyText = historyText.TrimEnd();
                        string[] lines = historyText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (i == 10)
                                break;

                            this.ini["history" + (controlIndex[cc] + 1), (i + 1).ToString()] = lines[i];
                        }
                    }
                }

                //-----------------
                keyword = HttpUtility.UrlEncode(keyword, encode);

                // With three fields this appends prefix + keyword. "text;Word;q=" with "a b" gives
                // "q=a+b". With a fourth field the keyword is appended again after it.
                if (lista.Length == 3)
                    param += lista[2] + keyword;
                else
                    param += lista[2] + keyword + lista[3] + keyword;
            }

            if (lista[0] == "select" || lista[0] == "radio")
            {
                // Appends the value before the colon of the selected item. If the selected item is
                // "10:ten", this adds the third field followed by "10".
                int n = lb[controlIndex[cc]].SelectedIndex;
                string[] values = lista[4].Split(',');
                string[] items = values[n].Split(':');
                param += lista[2] + items[0];
            }

            if (lista[0] == "checkbox")
            {
                if (cb[controlIndex[cc]].Checked)
                    param += lista[2] + "1";
                else
                    param += lista[2] + "0";
            }

            // A blank entry appends its second field literally.
            if (lista[0] == "blank")
            {
                param += lista[1];
            }

            cc++;
        }
        SetData.Param3 = param;
        // Param1 and Param2 are expected to hold the parts built by the earlier areas.
        SetData.Param = SetData.Param1 + SetData.Param2 + SetData.Param3;

        //-----------------
        if (copyOnly == 1)
            return;

        // Only the submit action "search" leaves the form. Any other action keeps it open with
        // SetData.Param updated.
        if (SetData.Submit == "search")
        {
            back2();
        }
    }
}

/// <summary>
/// Modal list of the stored keywords for the history section given by SetData.Num, opened from
/// Area3.history().
/// </summary>
class Area3History : Form
{
    Area3 a3;
    string[] lines;

    Label ll;
    ListView lv;

    IniFile ini;
    bool userClosingFlag = true;

    //-----------------
    public Area3History(Area3 _a3)
    {
        a3 = _a3;
        SetForm();

        ini = new IniFile(SetData.Source);

        ll = new Label();
        ll.Location = new Point(20, 20);
        ll.Name = "ll";
        ll.Size = new Size(300, 30);
        ll.Text = "キーワード履歴";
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
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(FormKeyDown);
    }

    //-----------------
    void add()
    {
        // Keys are read from 1 until the first empty one. Area3 opens this form only when key 1 is
        // set, so at least one item is listed.
        string text = "";
        for (int i = 1; i < 11; i++)
        {
            if (ini["history" + SetData.Num, i.ToString()] == "")
                break;

            text += ini["history" + SetData.Num, i.ToString()] + "\r\n";
        }

        text = text.TrimEnd();
        lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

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

        // Selects and focuses the newest keyword, so Enter at once picks it.
        lv.Items[0].Selected = true;
        lv.Items[0].Focused = true;
        lv.Focus();
    }

    //-----------------
    void FormKeyDown(object sender, KeyEventArgs e)
    {
        //-----------------
        if (e.KeyCode == Keys.Escape)
        {
            back();
        }

        //-----------------
        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
        {
            // Enter or Right puts the caret at the end of the inserted keyword, and Left puts it
            // at the start.
            SetData.Cursor = 1;
            insert();
        }
        if (e.KeyCode == Keys.Left)
        {
            SetData.Cursor = 2;
            insert();
        }
    }

    //-----------------
    void back()
    {
        userClosingFlag = false;
        a3.Show();
        this.Close();
        this.Dispose();
    }

	//-----------------
	void insert()
	{
        // Moves the chosen keyword to the front and keeps the order of the rest. Blanking its slot
        // first keeps it from being written twice. With no item selected nothing happens.
        if (lv.SelectedItems.Count == 0)
            return;
        // Taking a,b,c and choosing c gives c,a,b. The count stays the same, so keys 1 to count
        // are all overwritten and no older key is left behind.
        int num = lv.SelectedItems[0].Index;

        string chosen = lines[num];

        lines[num] = "";

        string text = chosen + "\r\n";
        foreach (string line in lines)
        {
            if (line == "")
                continue;

            text += line + "\r\n";
        }

        text = text.TrimEnd();
        lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            ini["history" + SetData.Num, (i + 1).ToString()] = lines[i];
        }

        userClosingFlag = false;

        // The keyword is placed in the box before Area3 is shown again.
        a3.insertHistory(chosen);

        a3.Show();

        this.Close();
        this.Dispose();
    }

    //-----------------
    void SetForm()
    {
        //-----------------
        this.Text = "NetSearch";
        this.BackColor = Color.Aqua;

        FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.Width = 800;
        this.Height = 600;
        MaximizeBox = true;
        this.Font = new Font("ＭＳ Ｐ明朝", 14);
    }

    //-----------------
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        //-----------------
        base.OnFormClosing(e);

        //-----------------
        if (e.CloseReason == CloseReason.UserClosing)
        {
            if (userClosingFlag == false)
            {
                e.Cancel = true;
            }
            else
            {
                System.Windows.Forms.Application.ExitThread();
            }
        }
        else
        {
            System.Windows.Forms.Application.ExitThread();
        }
    }
}

//-----------------
class Result1 : Form
{
    MyForm mf;

    Label ll;
    ListView lv;

    /// <summary>
    /// The downloaded page after the entity decoding and script and style removal in add().
    /// </summary>
    string html;
    string lyncData;
    string pageData;
    /// <summary>
    /// A trace of every cut, match and replace stage. Ctrl+Shift+Enter copies it.
    /// </summary>
    string tmpData;

    string[] lines;

    IniFile ini;
    bool userClosingFlag = true;

    /// <summary>
    /// Result lines of the form "label&amp;&amp;url&amp;&amp;type" built by lync() and page().
    /// title() resets it.
    /// </summary>
    string allData = "";

    //-----------------
    public Result1(MyForm _mf)
    {
        mf = _mf;

        SetForm();

        //-----------------
        ini = new IniFile(SetData.Source);

        ll = new Label();
        ll.Location = new Point(20, 20);
        ll.Name = "ll";
        ll.Size = new Size(300, 30);
        ll.Text = "結果一覧";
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

        //-----------------
        add();

        //-----------------
        KeyPreview = true;
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(FormKeyDown);
    }

    //-----------------
    void add()
    {
        //-----------------
        string htmlFile = Program.folder + "\\contents.html";
        // Removes any contents.html and contents.txt left from an earlier load before this
        // download.
        if (File.Exists(htmlFile))
            File.Delete(htmlFile);

        string textFile = Program.folder + "\\contents.txt";
        if (File.Exists(textFile))
            File.Delete(textFile);

        //-----------------
        if (ini["source", "download"] == "1")
            html = WebDownload.GetHtml(SetData.Param, ini["source", "code"], 0);
        else
            html = WebDownload.html(SetData.Param, ini["source", "code"], 0);

        // An empty download becomes a "no results" message, so the title and list steps still have
        // text.
        if (html == "")
            html = "検索結果ナシ";

        //-----------------
        html = Regex.Replace(html, "\t+", "");

        // &amp; is decoded first, so text such as "&amp;lt;" becomes "&lt;" and then "<".
        html = Regex.Replace(html, "&amp;", "&");
        html = Regex.Replace(html, "&quot;", "\"");
        html = Regex.Replace(html, "&lt;", "<");
        html = Regex.Replace(html, "&gt;", ">");
        html = Regex.Replace(html, "&yen;|&#165;", "\\");
        // Removed after the decoding, so escaped markup that it turns into script tags goes too.
        html = Kaiseki.Delete(html, "<noscript.*?</noscript>|<javascript.*?</javascript>|<script.*?</script>|<style.*?</style>");

        //-----------------
        if (ini["result1", "mode"] == "1")
        {
            Body.body1(html);
        }

        //-----------------
        title();
        lync();
        page();

        //-----------------
        addListview();
    }

    //-----------------
    void addListview()
    {
        //-----------------
        ll.Focus();
        Scr.PlaySound0(Program.folder + "\\wav\\s02.wav");

        //-----------------
        allData = Regex.Replace(allData, @"^[ \t]*\r\n", "");
        // Literal backslash-r and backslash-n sequences from the replace templates become real
        // line breaks.
        allData = allData.Replace("\\r", "\r").Replace("\\n", "\n");

        lines = allData.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

        ll.Focus();
        lv.View = View.Details;
        lv.Clear();

        lv.Columns.Add("結果一覧");
        lv.BeginUpdate();
        for (int i = 0; i < lines.Length; i++)
        {
            string[] items = lines[i].Split(new string[] { "&&" }, StringSplitOptions.None);
            string label = items[0];

            //-----------------
            if (label.Length > 260)
                label = label.Substring(0, 256);

            lv.Items.Add(label);
        }
        lv.EndUpdate();
        lv.Refresh();

        // Splitting always gives at least one line, so item 0 exists even for an empty result.
        lv.Items[0].Selected = true;
        lv.Items[0].Focused = true;
        lv.Focus();
    }

    //-----------------
    void FormKeyDown(object sender, KeyEventArgs e)
    {
        //-----------------
        if (e.KeyCode == Keys.Escape)
        {
            Scr.PlaySound0(Program.folder + "\\wav\\se_30105.wav");
            back();
            return;
        }

        //-----------------
        if (e.Control && e.Shift && e.KeyCode == Keys.Enter)
        {
            Clipboard.SetText(tmpData);
            return;
        }

        //-----------------
        if (e.Shift && e.KeyCode == Keys.Enter)
        {
            Clipboard.SetText(allData);
            return;
        }

        //-----------------
        if (e.Control && e.KeyCode == Keys.Enter)
        {
            Clipboard.SetText(html);
            return;
        }

        //-----------------
        if (e.KeyCode == Keys.Enter)
        {
            //-----------------
            if (lv.SelectedItems.Count == 0)
                return;
            int num = lv.SelectedItems[0].Index;

            string[] items = lines[num].Split(new string[] { "&&" }, StringSplitOptions.None);

            // Only lines with exactly a label, a URL and a type act on Enter. The URL becomes the
            // new SetData.Param.
            if (items.Length == 3)
            {
                SetData.Param = items[1];
                string type = items[2];

                // Type 2 is followed. Mode "next" opens Result2 on it, and any other mode reloads
                // this list in place with add().
                if (type == "2")
                {
                    if (ini["result1", "mode"] == "next")
                    {
                        next();
                        return;
                    }
                    else
                    {
                        add();
                        return;
                    }
                }

                // Type 1 goes to Body.body2 with the page and the row index when mode is "2".
                // Otherwise it goes to Body.OpenLink.
                if (type == "1")
                {
                    if (ini["result1", "mode"] == "2")
                    {
                        Body.body2(html, num);
                        return;
                    }
                    else
                    {
                        Body.OpenLink();
                        return;
                    }
                }
            }
            return;
        }

        //-----------------
        if (e.Control && e.KeyCode == Keys.C)
        {
            if (lv.SelectedItems.Count == 0)
                return;
            // Ctrl+C copies the URL of the selected line with a confirming sound.
            int num = lv.SelectedItems[0].Index;

            string[] item = lines[num].Split(new string[] { "&&" }, StringSplitOptions.None);
            // Copying or opening needs a second part that starts with "http". A line with no "&&"
            // is left alone.
            if (item.Length > 1 && item[1].IndexOf("http") == 0)
            {
                Scr.PlaySound0(Program.folder + "\\wav\\s02.wav");
                Clipboard.SetText(item[1]);
            }
            return;
        }

        //-----------------
        if (e.Control && e.KeyCode == Keys.E)
        {
            if (lv.SelectedItems.Count == 0)
                return;
            // Ctrl+E hands the URL of the selected line to Body.OpenAsText.
            int num = lv.SelectedItems[0].Index;

            string[] item = lines[num].Split(new string[] { "&&" }, StringSplitOptions.None);
            if (item.Length > 1 && item[1].IndexOf("http") == 0)
            {
                Body.OpenAsText(item[1]);
            }
            return;
        }
    }

    //-----------------
    public void back()
    {
        userClosingFlag = false;
        mf.Show();
        Close();
        this.Dispose();
    }

    //-----------------
    void next()
    {
        // Result2 is shown modally. When it returns, the form is re-enabled and the flag restored,
        // so a later user close ends the thread again.
        userClosingFlag = false;
        this.Hide();

        Result2 r2 = new Result2(this);
        r2.ShowDialog();
        Enabled = true;
        userClosingFlag = true;
    }

    //-----------------
    public void back2()
    {
        userClosingFlag = false;
        this.Hide();
        mf.Show();
        Close();
        this.Dispose();
    }

    //-----------------
    void SetForm()
    {
        //-----------------
        this.Text = "NetSearch";
        this.BackColor = Color.Aqua;

        FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.Width = 640;
        this.Height = 560;
        MaximizeBox = true;
        this.Font = new Font("ＭＳ Ｐ明朝", 14);
    }

    //-----------------
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        //-----------------
        base.OnFormClosing(e);

        //-----------------
        if (e.CloseReason == CloseReason.UserClosing)
        {
            if (userClosingFlag == false)
            {
                e.Cancel = true;
            }
            else
            {
                System.Windows.Forms.Application.ExitThread();
            }
        }
        else
        {
            System.Windows.Forms.Application.ExitThread();
        }
    }

    //-----------------
    void title()
    {
        // The trace starts with the requested URL.
        tmpData = SetData.Param + "\r\n\r\n";

        string titleText = "";
        // A titleCut pattern that contains "@@" is taken as a tag pattern for GetTag. Any other
        // pattern goes to StrMatches. The list and page steps use the same rule.
        if (ini["result1", "titleCut"].Contains("@@"))
            titleText = Kaiseki.GetTag(html, ini["result1", "titleCut"], 0);
        else
            titleText = Kaiseki.StrMatches(html, ini["result1", "titleCut"]);

        if (ini["result1", "titleDel"] != "")
            titleText = Kaiseki.Delete(titleText, ini["result1", "titleDel"]);

        tmpData += "[title cut]\r\n" + titleText + "\r\n\r\n";
        if (titleText != "")
        {
            // titleSearch and titleReplace rewrite a title that is not empty. The result becomes
            // the heading label.
            if (ini["result1", "titleSearch"] != "")
                titleText = Kaiseki.GetReplace(titleText, ini["result1", "titleSearch"], ini["result1", "titleReplace"]);
        }

        titleText = titleText.TrimEnd();
        tmpData += "[title replace]\r\n" + titleText + "\r\n\r\n\r\n";

        ll.Text = titleText;

        // Clears the result lines before lync() and page() append to them.
        allData = "";
    }

    //-----------------
    void lync()
    {
        string listPart = "";
        if (ini["result1", "listCut"].Contains("@@"))
            listPart = Kaiseki.GetTag(html, ini["result1", "listCut"], 0);
        else
            listPart = Kaiseki.StrMatches(html, ini["result1", "listCut"]);

        if (ini["result1", "listDel"] != "")
        {
            // When listDel is set, line breaks are removed first, so the deletion runs on a single
            // line.
            listPart = listPart.Replace("\n", "");
            listPart = listPart.Replace("\r", "");
            listPart = Kaiseki.Delete(listPart, ini["result1", "listDel"]);
        }

        tmpData += "[list cut]\r\n" + listPart + "\r\n\r\n";

        string[] matches;

        if (ini["result1", "listMatch"].Contains("@@"))
            matches = Kaiseki.GetTags(listPart, ini["result1", "listMatch"]);
        else
            matches = Kaiseki.GetMatches(listPart, ini["result1", "listMatch"]);

        tmpData += "[list match]\r\n";
        for (int i = 0; i < matches.Length; i++)
        {
            tmpData += (i + 1) + "項目\r\n" + matches[i] + "\r\n";
        }
        tmpData += "\r\n\r\n";

        listPart = listPart.Replace("\\r", "\r").Replace("\\n", "\n");

        string text = "";
        foreach (string match in matches)
        {
            // Each match is rewritten by listSearch and listReplace into one result line.
            text += Kaiseki.GetReplace(match, ini["result1", "listSearch"], ini["result1", "listReplace"]) + "\r\n";
        }

        //-----------------
        text = Regex.Replace(text, "<.*?>", " ");
        text = Regex.Replace(text, "&.*?;|[\t]", "");
        text = Regex.Replace(text, "[ \u3000]{2,}", " ");

        // Blank lines are removed before the escape sequences are expanded. Breaks written as
        // backslash-r or backslash-n by a template therefore survive.
        text = Regex.Replace(text, "^[ \t]*[\r\n]+", string.Empty, RegexOptions.Multiline);
        text = text.Replace("\\r", "\r").Replace("\\n", "\n");

        tmpData += "[list replace]\r\n" + text + "\r\n\r\n\r\n";

        lyncData = text;

        // Each list result line comes before the page lines in allData.
        allData += "\r\n" + text;
        allData = allData.TrimEnd();
    }

    //-----------------
    void page()
    {
        string pagePart = "";
        if (ini["result1", "pageCut"].Contains("@@"))
            pagePart = Kaiseki.GetTag(html, ini["result1", "pageCut"], 0);
        else
            pagePart = Kaiseki.StrMatches(html, ini["result1", "pageCut"]);

        //-----------------
        pagePart = Regex.Replace(pagePart, @"[\r\n]+", string.Empty, RegexOptions.Multiline);

        if (ini["result1", "pageCutSearch1"] != "")
        {
            pagePart = Kaiseki.GetReplace(pagePart, ini["result1", "pageCutSearch1"], ini["result1", "pageCutReplace1"]);
        }

        if (ini["result1", "pageCutSearch2"] != "")
        {
            pagePart = Kaiseki.GetReplace(pagePart, ini["result1", "pageCutSearch2"], ini["result1", "pageCutReplace2"]);
        }

        if (ini["result1", "pageDel"] != "")
        {
            pagePart = Kaiseki.Delete(pagePart, ini["result1", "pageDel"]);
        }

        tmpData += "[page cut]\r\n" + pagePart + "\r\n\r\n";

        string[] matches;

        if (ini["result1", "pageMatch"].Contains("@@"))
            matches = Kaiseki.GetTags(pagePart, ini["result1", "pageMatch"]);
        else
            matches = Kaiseki.GetMatches(pagePart, ini["result1", "pageMatch"]);

        tmpData += "[page match]\r\n";
        for (int i = 0; i < matches.Length; i++)
        {
            tmpData += (i + 1) + "項目\r\n" + matches[i] + "\r\n";
        }
        tmpData += "\r\n\r\n";

        pagePart = pagePart.Replace("\\r", "\r").Replace("\\n", "\n");

        string text = "";
        foreach (string match in matches)
        {
            text += Kaiseki.GetReplace(match, ini["result1", "pageSearch"], ini["result1", "pageReplace"]) + "\r\n";
        }

        //-----------------
        text = Regex.Replace(text, "<[^>]+>|&.*?;|[ \u3000\t]{2,}", "");
        text = Regex.Replace(text, "^[ \t]*[\r\n]+", string.Empty, RegexOptions.Multiline);
        text = text.Replace("\\r", "\r").Replace("\\n", "\n");

        tmpData += "[page replace]\r\n" + text + "\r\n\r\n\r\n";

        pageData = text;

        // The page lines follow the list lines, so pagination rows appear at the end of the list.
        allData += "\r\n" + text;
        allData = allData.TrimEnd();
    }
}
