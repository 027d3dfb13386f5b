/*
 * Lets the user pick the browser that Body uses to open pages and saved files. add lists a
 * no-browser entry plus each configured Chrome, Edge or NetReader path from netsearch.ini that
 * exists on disk, keeping name and path per line in lines while the list box shows only names.
 * Arrow keys, the browse button or typing set the path in the text box, and the decide button
 * stores it under setup/browser. Every exit goes through back, which hands control to MyForm.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

class Setup : Form
{
	//宣言--------------------------------------
	MyForm mf;
	Label ll1;
	Label ll2;
	ListBox lb;
	TextBox tv;
	Button bt1;
	Button bt2;
	Button bt3;
	string[] lines;
	string[] pair;
	IniFile ini;

	//コンストラクタ--------------------------------------
	public Setup(MyForm _mf)
	{
		mf = _mf;
		SetForm();
		ini = new IniFile(Program.folder + @"\netsearch.ini");
		
		ll1 = new Label();
			ll1.Location = new Point (20,20);
			ll1.Name = "ll1";
			ll1.Size = new Size(300,30);
			ll1.Text = "browser選択";
			ll1.TextAlign =  ContentAlignment.MiddleCenter; 
			
		lb = new ListBox();
			lb.Location = new Point (20,50);
			lb.Name = "lb1";
			lb.Size = new Size(300,50);
		
		ll2 = new Label();
			ll2.Location = new Point (20,120);
			ll2.Name = "ll2";
			ll2.Size = new Size(300,30);
			ll2.Text = "結果一覧";
			ll2.TextAlign =  ContentAlignment.MiddleCenter; 
		
		 tv = new TextBox();
  		 	tv.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
  		 	tv.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
  		 	tv.Location = new System.Drawing.Point(20, 150);
  		 	tv.Name = "tv";
  		 	tv.Size = new System.Drawing.Size(600, 30);
		 
   		 bt1 = new Button();
  		 	bt1.Location = new System.Drawing.Point(350, 200);
  		 	bt1.Name = "bt1";
  		 	bt1.Size = new System.Drawing.Size(120, 24);
  		 	bt1.Text = "browserの参照";
  		 	bt1.UseVisualStyleBackColor = true;
		 
		bt2 = new Button();
  		 	bt2.Location = new System.Drawing.Point(350, 250);
  		 	bt2.Name = "bt2";
  		 	bt2.Size = new System.Drawing.Size(120, 24);
  		 	bt2.Text = "決定";
  		 	bt2.UseVisualStyleBackColor = true;
		 
		bt3 = new Button();
  		 	bt3.Location = new System.Drawing.Point(470, 250);
  		 	bt3.Name = "bt3";
  		 	bt3.Size = new System.Drawing.Size(120, 24);
  		 	bt3.Text = "キャンセル";
  		 	bt3.UseVisualStyleBackColor = true;
		 
		Controls.AddRange(new Control[]{ll1,lb,ll2,tv,bt1,bt2,bt3});
		add();

		//イベント----------------------------------------
		bt1.Click += new EventHandler( bt1Event );
		bt2.Click += new EventHandler( bt2Event );
		bt3.Click += new EventHandler( bt3Event );
		KeyPreview = true;

		KeyDown += FormKeyDown;
	}
	
	void add()
	{
  		Scr.PlaySound0 (Program.folder + @"\wav\se_30106.wav");
		int chromeFound = 0;
		// Each entry is "name,path"; the first has an empty path, which Body treats as no browser
		// and opens the target directly.
		string str = "指定なし,\r\n";
		if(File.Exists(ini["setup","chrome1"]))
		{
			chromeFound = 1;
			str = str + "chrome," + ini["setup","chrome1"] + "\r\n";
		}
		// chrome2 is checked only when chrome1 does not exist, so at most one chrome entry is
		// listed.
		if(chromeFound == 0)
		{
			if(File.Exists(ini["setup","chrome2"]))
			{
				str = str + "chrome," + ini["setup","chrome2"] + "\r\n";
			}
		}
		if(File.Exists(ini["setup","edge"]))
		{
			str = str + "edge," + ini["setup","edge"] + "\r\n";
		}
		if(File.Exists(ini["setup","netreader"]))
		{
			str = str + "NetReader," + ini["setup","netreader"] + "\r\n";
		}
			
   		// RemoveEmptyEntries drops the empty piece after the trailing break, so lines and the list
   		// box items keep the same length and order.
   		lines = str.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
  		foreach(string line in lines)
		{
			pair = line.Split(new[]{ ','});
   			lb.Items.Add(pair[0]);
		}
		// The text box starts with the first entry's path, which is empty, matching the selected
		// first item.
		pair = lines[0].Split(new[]{ ','});
		tv.Text = pair[1];
		lb.SetSelected(0,true);
		lb.Refresh();
	}
	
	void FormKeyDown(object sender, KeyEventArgs e) 
 	{
//Escape-------------------------------------------
  		if(e.KeyCode == Keys.Escape) {      //Escape
			Scr.PlaySound0 (Program.folder + @"\wav\se_30105.wav");
 			back();
			return;
 		}
//Up/Left-------------------------------------------
  		if( ((e.KeyCode == Keys.Up)||(e.KeyCode == Keys.Left)) && ActiveControl == lb ) {      
  			int num = lb.SelectedIndex - 1;
			if(num < 0)
			{
				num = 0;
			}
			pair = lines[num].Split(new[]{ ','});
			tv.Text = pair[1];
		} 
//Down/Right-------------------------------------------
  		if( ((e.KeyCode == Keys.Down)||(e.KeyCode == Keys.Right)) && ActiveControl == lb ) {      
  			int num = lb.SelectedIndex + 1;
			// Clamped to the last item; with four entries and the fourth selected, num stays 3.
			if(num > lb.Items.Count - 1)
			{
				num = lb.Items.Count - 1;
			}
			pair = lines[num].Split(new[]{ ','});
			tv.Text = pair[1];
		} 
	}
	//---------------------------------------------
	public void bt1Event(object sender, System.EventArgs e) 
   	{
		// Puts whatever SetDialog.openpath returns into the text box.
		tv.Text = SetDialog.openpath();
		tv.Focus();
   	}
	//---------------------------------------------
	public void bt2Event(object sender, System.EventArgs e) 
   	{
 		Scr.PlaySound0 (Program.folder + @"\wav\se_30106.wav");
		// Whatever is in the text box, typed or chosen, becomes the browser path; an empty value
		// makes Body open files and URLs without a browser.
		ini["setup", "browser"] = tv.Text;
		back();
   	}
	//---------------------------------------------
	public void bt3Event(object sender, System.EventArgs e) 
   	{
 		Scr.PlaySound0 (Program.folder + @"\wav\se_30105.wav");
		back();
   	}
	//---------------------------------------------
	public void back()
 	{
		// Clearing the flag makes OnFormClosing cancel a user-reason close instead of ending the
		// application thread; MyForm.SetupReturn runs before MyForm is shown again.
		userClosingFlag = false;
 		mf.SetupReturn();
		mf.Show();
		Close();
		Dispose();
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
	
	// 制御（こっちは？）------------------------------------------------------
  	bool userClosingFlag = true;

	protected override void OnFormClosing(FormClosingEventArgs e)
	{
	    base.OnFormClosing(e);

	    // A close for any other reason, or by the user while the flag is still set, ends the
	    // application thread.
	    if ( e.CloseReason == CloseReason.UserClosing )
	    {
 	      if (userClosingFlag)			{
			Application.ExitThread();
		}else{
			e.Cancel = true;
 		}
	    }
	    else
	    {
		Application.ExitThread();
	    }
	}
}
