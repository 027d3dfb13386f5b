/*
 * Builds a search form from the "area1" section of the ini-style source file and turns what the
 * user enters into a query address. setup reads numbered entries of the form "N=type;label;...",
 * creates one row of controls per entry and records in controlIndex which slot of the per-type
 * arrays each entry uses. conclude walks the same entries in order, appends each control's value
 * after its prefix, puts the result1 URL in front and stores the result in SetData, then returns
 * to the main form or opens Area2. Text fields keep a keyword history of up to ten entries in the
 * ini file, and Area1History lets the user pick one and moves it to the front. userClosingFlag
 * tells a hide done in code apart from the user closing the window, which ends the thread.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Web;

class Area1 : Form
{
    MyForm mf;
    Button btn1;
    Button btn2;
    /// <summary>
    /// Current entry number, starting at 1. setup and conclude both reset and advance it, and the
    /// control builders read iniList[cc] through it.
    /// </summary>
    int cc;
    /// <summary>
    /// Next free slot in tb and tl. cts, cl and cx do the same for the multiline boxes, list boxes
    /// and checkboxes.
    /// </summary>
    int ct;
    int cts;
    int cl;
    int cx;
    /// <summary>
    /// Set to 1 only while a key shortcut calls conclude, so the address is built without leaving
    /// the form.
    /// </summary>
    int copyOnly;
    /// <summary>
    /// Array sizes cap the layout at ten text fields, five multiline boxes, ten list boxes and ten
    /// checkboxes.
    /// </summary>
    Label[] tl = new Label[10];
    TextBox[] tb = new TextBox[10];
    Label[] tls = new Label[5];
    TextBox[] tbs = new TextBox[5];
    Label[] ll = new Label[10];
    ListBox[] lb = new ListBox[10];
    CheckBox[] cb = new CheckBox[10];
    String param = "";
    /// <summary>
    /// Top edge of the next row. Every builder places its controls here and then moves it down by
    /// 40.
    /// </summary>
    int y = 20;
    /// <summary>
    /// Raw entry text indexed by entry number. Slot 0 stays empty because numbering starts at 1.
    /// </summary>
    string[] iniList = new string[20];
    int[] controlIndex = new int[20];
    private IniFile ini;
    private bool userClosingFlag = true;

    public Area1(MyForm _mf)
    {
        mf = _mf;
        // Submit is cleared so that a value from an earlier pass cannot decide where conclude goes
        // next.
        SetData.Area = 1;
        SetData.Submit = "";
        SetForm();
        ini = new IniFile(SetData.Source);
        // setup runs before the cancel button is placed, so the button lands at the y reached
        // after every configured row.
        setup();
        // Button2

        btn2 = new Button();
        btn2.Location = new Point(400, y);
        btn2.Name = "btn2";
        btn2.Size = new Size(180, 30);
        btn2.Text = "キャンセル";
        btn2.UseVisualStyleBackColor = true;
        Controls.Add(btn2);
        btn2.Click += new EventHandler(btn2Click);
        // Form event

        KeyPreview = true;
        this.KeyDown += new KeyEventHandler(FormKeyDown);
    }
    void FormKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            // Escape plays a sound and then returns to the main form.
            Scr.PlaySound0(Program.folder + @"\wav\se_30105.wav");
            back();
        }

        // Ctrl+Shift+Enter, Shift+Enter and Ctrl+Enter all do the same thing. Each builds the full
        // address, copies it to the clipboard and stays on this form.
        if (e.Control && e.Shift && e.KeyCode == Keys.Enter)
        {
            copyOnly = 1;
            conclude();
            copyOnly = 0;
            Clipboard.SetText(SetData.Param);
            e.Handled = true;
            return;
        }
        if (e.Shift && e.KeyCode == Keys.Enter)
        {
            copyOnly = 1;
            conclude();
            copyOnly = 0;
            Clipboard.SetText(SetData.Param);
            e.Handled = true;
            return;
        }
        if (e.Control && e.KeyCode == Keys.Enter)
        {
            copyOnly = 1;
            conclude();
            copyOnly = 0;
            Clipboard.SetText(SetData.Param);
            e.Handled = true;
            return;
        }

        if (e.KeyCode == Keys.Down)
        {
            Control c = this.ActiveControl;
            // Only single-line text boxes have names containing "tb". Multiline boxes are named
            // "ts" and list boxes "lb", so Down does nothing in them.
            if (c.Name.IndexOf("tb") == -1)
            {
                return;
            }
            history();
        }

    }
    private void btn1Click(object sender, System.EventArgs e)
    {
        conclude();
    }
    private void btn2Click(object sender, System.EventArgs e)
    {
        back();
    }
    private void back()
    {
        userClosingFlag = false;
        mf.Show();
        Close();
        Dispose();
    }
    private void history()
    {
        Control c = this.ActiveControl;
        // Turns the box name into a 1-based history number. For example, "tb2" gives 3, which
        // matches the "history3" section that conclude writes for slot 2.
        SetData.Num = int.Parse(c.Name.Substring(2)) + 1;
        // If there is no first history entry, nothing opens. This also guarantees Area1History has
        // at least one item to select.
        if (ini["history" + SetData.Num, "1"] == "")
        {
            return;
        }

        userClosingFlag = false;
        this.Hide();
        // The history form is modal, so the lines after this one run only after it has closed.
        new Area1History(this).ShowDialog();
        Enabled = true;
        userClosingFlag = true;     // 戻った画面は閉じるボタンで閉じられる
    }
    /// <summary>
    /// Called by Area1History with the chosen keyword. It writes into the box that history()
    /// recorded in SetData.Num.
    /// </summary>
    public void insertHistory(string keyword)
    {
        tb[SetData.Num - 1].Text = keyword;
        // Cursor 1 puts the caret after the text. Any other value puts it at the start and scrolls
        // back to show the beginning.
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
    private void next()
    {
        userClosingFlag = false;
        this.Hide();
        // Area2 receives this form and runs modally. Control comes back here once it closes.
        new Area2(this).ShowDialog();
        Enabled = true;
        userClosingFlag = true;     // 戻った画面は閉じるボタンで閉じられる
    }
    public void back2()
    {
        userClosingFlag = false;
        this.Hide();
        mf.AreaReturn();
        Close();
    }
    void SetForm()
    {
        Text = "NetSearch";
        this.BackColor = Color.Aqua;
        FormBorderStyle = FormBorderStyle.Fixed3D;
        Width = 640;
        Height = 560;
        MaximizeBox = true;
        this.Font = new Font("ＭＳ Ｐ明朝", 14);
    }
    /// <summary>
    /// A user close is cancelled while userClosingFlag is false. Any other user close, and every
    /// close for another reason, ends the application thread.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        if (e.CloseReason == CloseReason.UserClosing)
        {
            if (!userClosingFlag)
            {
                e.Cancel = true;
                return;
            }
            Application.ExitThread();
            return;
        }
        Application.ExitThread();
    }
    /// <summary>
    /// Entry fields are type;label;prefix;selected index;item list. The item list holds
    /// comma-separated "value:display" pairs.
    /// </summary>
    private void listbox()
    {
        string[] list = iniList[cc].Split(';');
        controlIndex[cc] = cl;

        // Label date

        ll[cl] = new Label();
        ll[cl].Location = new Point(20, y);
        ll[cl].Name = "ll" + cl.ToString();
        ll[cl].Size = new Size(170, 30);
        ll[cl].Text = list[1];
        ll[cl].TextAlign = ContentAlignment.MiddleCenter;
        Controls.Add(ll[cl]);

        // Listbox date

        lb[cl] = new ListBox();
        lb[cl].Location = new Point(200, y);
        lb[cl].Name = "lb" + cl.ToString();
        lb[cl].Size = new Size(420, 30);
        Controls.Add(lb[cl]);

        DateTime now = DateTime.Now;
        // For years, only the count of configured items is used. With three items, it builds three
        // consecutive years starting from the current one, each shown with "年". The new list is
        // written back into iniList so conclude maps the selection onto the same values.
        if (list[1] == "年")
        {
            list[4] = (list[4]).TrimEnd();
            int num = list[4].Split(',').Length;
            string years = "";
            for (int i = 0; i < num; i++)
            {
                years = years + (now.Year + i) + ':' + (now.Year + i) + "年,";
            }
            years = years.TrimEnd(',');
            list[4] = years;
            iniList[cc] = String.Join(";", list);
        }
        if (list[1] == "月")
        {
            // Months are zero-based in the list, so month 3 selects index 2. Days use the same
            // rule, and the hour is used as it stands, from 0 to 23.
            list[3] = (now.Month - 1).ToString();
        }
        if (list[1] == "日")
        {
            list[3] = (now.Day - 1).ToString();
        }
        if (list[1] == "時")
        {
            list[3] = now.Hour.ToString();
        }
        string[] items = list[4].Split(',');
        lb[cl].BeginUpdate();
        for (int j = 0; j < items.Length; j++)
        {
            // Empty items, such as one left by a trailing comma, add no row.
            if (items[j] == "")
            {
                continue;
            }
            string[] pair = items[j].Split(':');
            lb[cl].Items.Add(pair[1]);
        }
        lb[cl].EndUpdate();
        // The stored index must fall within the added items, or selecting it throws.
        lb[cl].SetSelected(int.Parse(list[3]), true);
        lb[cl].Refresh();

        cl++;
        y = y + 40;
    }
    private void textbox()
    {
        string[] list = iniList[cc].Split(';');
        controlIndex[cc] = ct;

        // Label

        tl[ct] = new Label();
        tl[ct].Location = new Point(20, y);
        tl[ct].Name = "tl" + ct.ToString();
        tl[ct].Size = new Size(170, 30);
        tl[ct].Text = list[1];
        tl[ct].TextAlign = ContentAlignment.MiddleCenter;
        Controls.Add(tl[ct]);

        // TextBox

        tb[ct] = new TextBox();
        tb[ct].Location = new Point(200, y);
        tb[ct].Name = "tb" + ct.ToString();
        tb[ct].Size = new Size(420, 30);
        Controls.Add(tb[ct]);

        ct++;
        y = y + 40;
    }
    private void textboxs()
    {
        string[] list = iniList[cc].Split(';');
        controlIndex[cc] = cts;

        // Label

        tls[cts] = new Label();
        tls[cts].Location = new Point(20, y);
        tls[cts].Name = "tls" + cts.ToString();
        tls[cts].Size = new Size(170, 30);
        tls[cts].Text = list[1];
        tls[cts].TextAlign = ContentAlignment.MiddleCenter;
        Controls.Add(tls[cts]);

        // TextBox

        tbs[cts] = new TextBox();
        tbs[cts].Location = new Point(200, y);
        tbs[cts].Name = "ts" + cts.ToString();
        tbs[cts].Size = new Size(420, 30);
        tbs[cts].Multiline = true;
        Controls.Add(tbs[cts]);

        cts++;
        y = y + 40;
    }
    /// <summary>
    /// Checkboxes get no label and no Name. A fourth field of "1" starts them checked.
    /// </summary>
    private void checkbox()
    {
        string[] list = iniList[cc].Split(';');
        controlIndex[cc] = cx;

        // Checkbox

        cb[cx] = new CheckBox();
        cb[cx].Location = new Point(200, y);
        cb[cx].Size = new Size(300, 30);
        cb[cx].Text = list[1];

        if (list[3] == "1")
        {
            cb[cx].Checked = true;
        }
        else
        {
            cb[cx].Checked = false;
        }
        Controls.Add(cb[cx]);

        cx++;
        y = y + 40;
    }
    /// <summary>
    /// The submit entry supplies the button caption. Its click runs conclude.
    /// </summary>
    private void button()
    {
        string[] list = iniList[cc].Split(';');

        // Button

        btn1 = new Button();
        btn1.Location = new Point(400, y);
        btn1.Name = "btn1";
        btn1.Size = new Size(180, 30);
        btn1.Text = list[1];
        btn1.UseVisualStyleBackColor = true;
        Controls.Add(btn1);
        btn1.Click += new EventHandler(btn1Click);
        y = y + 40;
    }
    private void setup()
    {
        string text = SetFile.ReadTextFile(SetData.Source);
        string[] lines = text.Split('[');
        string section = "";
        // Splits the file on '[' and keeps the last piece containing "area1". That piece still
        // begins with the rest of its header line.
        foreach (string s in lines)
        {
            if (s.IndexOf("area1") >= 0)
            {
                section = s;
            }
        }
        section = section.TrimEnd();
        lines = section.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        cc = 1;
        foreach (string s in lines)
        {
            if (s == "")
            {
                continue;
            }
            // Entries are taken only in number order. A line is used only if it contains the next
            // expected "N=", so a gap in the numbering drops every entry after it.
            if (s.IndexOf(cc.ToString() + "=") < 0)
            {
                continue;
            }

            // Strips the "N=" prefix. For "3=text;Word;q=", start is 2 and the remainder is
            // "text;Word;q=".
            int start = (cc.ToString() + "=").Length;
            int length = s.Length - start;
            text = s.Substring(start, length);
            iniList[cc] = text;
            string[] list = text.Split(';');
            // Unknown types still take up a number and stay in iniList. That is how "blank"
            // entries reach conclude without creating a control.
            if (list[0] == "text")
            {
                textbox();
            }
            if (list[0] == "texts")
            {
                textboxs();
            }
            if (list[0] == "select" || list[0] == "radio")
            {
                listbox();
            }
            if (list[0] == "checkbox")
            {
                checkbox();
            }
            if (list[0] == "submit")
            {
                button();
            }
            cc++;
        }
    }
    private void conclude()
    {
        param = "";
        // The ini file names the character encoding used to URL-encode text values.
        string code = ini["source", "code"];
        Encoding encoding = Encoding.GetEncoding(code);
        cc = 1;
        // Null slots are skipped, and cc advances once per filled slot. Because entries fill slots
        // 1, 2, 3... with no gaps, cc always matches the entry in s.
        foreach (string s in iniList)
        {
            if (string.IsNullOrEmpty(s))
            {
                continue;
            }
            string[] list = iniList[cc].Split(';');
            if (list[0] == "submit")
            {
                // The submit entry's third field picks the next step, and the loop stops there, so
                // entries after it add nothing.
                SetData.Submit = list[2];
                break;
            }
            if (list[0] == "text")
            {
                // controlIndex[cc] maps entry number cc to its slot in the matching control array (tb, lb
                // or cb).
                string text = tb[controlIndex[cc]].Text;
                if (text != "")
                {
                    string save = "";
                    int found = 0;
                    // Reads this field's history from keys 1 to 10 and stops at the first empty
                    // key, noting whether the text is already present.
                    for (int i = 0; i < 10; i++)
                    {
                        string keyword = ini["history" + (controlIndex[cc] + 1), (i + 1).ToString()];
                        if (keyword == "")
                        {
                            break;
                        }
                        if (keyword == text)
                        {
                            found = 1;
                        }
                        save = save + keyword + "\r\n";
                    }
                    // New text goes to the front and the list is cut to ten. For example, existing
                    // a,b plus new c is written as c,a,b to keys 1 to 3. Text already in the
                    // history leaves the order unchanged.
                    if (found == 0)
                    {
                        save = text + "\r\n" + save;
                        save = save.TrimEnd();
                        string[] keywords = save.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                        for (int i = 0; i < keywords.Length; i++)
                        {
                            if (i == 10)
                            {
                                break;
                            }
                            ini["history" + (controlIndex[cc] + 1), (i + 1).ToString()] = keywords[i];
                        }
                    }
                }
                text = HttpUtility.UrlEncode(text, encoding);
                // With three fields the value is appended once after its prefix. With more, it is
                // appended after the third field and again after the fourth. An empty box still
                // adds its prefix.
                if (list.Length == 3)
                {
                    param = param + list[2] + text;
                }
                else
                {
                    param = param + list[2] + text + list[3] + text;
                }
            }
            if (list[0] == "select" || list[0] == "radio")
            {
                int ind = lb[controlIndex[cc]].SelectedIndex;
                string[] items = list[4].Split(',');
                // items[ind] must exist, so the listbox items must map one to one onto the comma
                // list. The part before ':' is the value sent, the part after is what is shown.
                string[] pair = items[ind].Split(':');
                param = param + list[2] + pair[0];
            }
            if (list[0] == "checkbox")
            {
                if (cb[controlIndex[cc]].Checked)
                {
                    param = param + list[2] + '1';
                }
                else
                {
                    param = param + list[2] + '0';
                }
            }
            // A blank entry adds its second field to the address as it stands.
            if (list[0] == "blank")
            {
                param = param + list[1];
            }
            cc++;
        }

        {
            // The configured base URL goes in front of the collected parameters. The address is
            // stored in both Param1 and Param.
            param = ini["result1", "URL"] + param;
            SetData.Param1 = param;
            SetData.Param = SetData.Param1;
            // copyOnly is 1 only while a key shortcut builds the address for the clipboard. It
            // returns here so the form neither closes nor moves on.
            if (copyOnly == 1)
            {
                return;
            }

            // A "search" submit hands control back to the main form. Anything else continues to
            // Area2.
            if (SetData.Submit == "search")
            {
                back2();
            }
            else
            {
                next();
            }
        }
    }

}

/// <summary>
/// Modal list of one text field's saved keywords, read from the history section numbered
/// SetData.Num. Choosing one moves it to the front of that history and hands it back to Area1.
/// </summary>
class Area1History : Form
{
    Area1 a1;
    Label ll;
    ListView lv;
    private IniFile ini;
    private bool userClosingFlag = true;
    string[] lines;
    public Area1History(Area1 _a1)
    {
        a1 = _a1;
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
        Controls.AddRange(new Control[] { ll, lv });
        add();
        KeyPreview = true;
        this.KeyDown += new KeyEventHandler(FormKeyDown);
    }
    private void add()
    {
        string save = "";
        // Reads keys 1 to 10 and stops at the first empty one, the same rule conclude uses when
        // writing.
        for (int i = 1; i < 11; i++)
        {
            if (ini["history" + SetData.Num, i.ToString()] == "")
            {
                break;
            }
            save = save + ini["history" + SetData.Num, i.ToString()] + "\r\n";
        }
        save = save.TrimEnd();
        lines = save.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        lv.Clear();
        lv.View = View.Details;
        lv.Columns.Add("検索履歴");
        lv.BeginUpdate();
        for (int j = 0; j < lines.Length; j++)
        {
            lv.Items.Add(lines[j]);
        }
        lv.EndUpdate();
        lv.Refresh();
        // Area1 opens this form only when key 1 is set, so item 0 exists.
        lv.Items[0].Selected = true;
        lv.Items[0].Focused = true;
        lv.Focus();
    }
    void FormKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            back();
        }
        // Enter or Right hands the keyword back with the caret at its end. Left hands it back with
        // the caret at its start.
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Right)
        {
            SetData.Cursor = 1;
            insert();
        }
        if (e.KeyCode == Keys.Left)
        {
            SetData.Cursor = 2;
            insert();
        }
    }
    private void back()
    {
        userClosingFlag = false;
        a1.Show();
        Close();
        Dispose();
    }
    private void insert()
    {
        if (lv.SelectedItems.Count == 0)
        {
            return;
        }
        int n = lv.SelectedItems[0].Index;
        string chosen = lines[n];
        // Blanks the chosen line so the rebuild below skips it, then writes the chosen keyword
        // first. For example, picking b from a,b,c saves b,a,c to keys 1 to 3.
        lines[n] = "";
        string save = chosen + "\r\n";
        foreach (string s in lines)
        {
            if (s != "")
            {
                save = save + s + "\r\n";
            }
        }
        save = save.TrimEnd();
        lines = save.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        for (int i = 0; i < lines.Length; i++)
        {
            ini["history" + SetData.Num, (i + 1).ToString()] = lines[i];
        }
        // The flag is cleared before closing, so Close goes through OnFormClosing's cancel branch
        // rather than ending the thread.
        userClosingFlag = false;
        a1.insertHistory(chosen);
        a1.Show();
        Close();
        Dispose();
    }
    void SetForm()
    {
        Text = "NetSearch";
        this.BackColor = Color.Aqua;
        FormBorderStyle = FormBorderStyle.Fixed3D;
        Width = 800;
        Height = 600;
        MaximizeBox = true;
        this.Font = new Font("ＭＳ Ｐ明朝", 14);
    }
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        if (e.CloseReason == CloseReason.UserClosing)
        {
            if (!userClosingFlag)
            {
                e.Cancel = true;
                return;
            }
            Application.ExitThread();
            return;
        }
        Application.ExitThread();
    }
}
