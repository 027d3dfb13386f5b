/*
 * Shows one site's result list. add downloads the page at SetData.Param, decodes a few entities,
 * strips scripts, then runs title, lync, page and addListview in that order. title resets allData
 * and sets the label, lync and page each cut a region with patterns from the site settings and
 * append rewritten matches to allData, and addListview splits allData into list rows. tmpData
 * gathers every intermediate stage for Ctrl+Shift+Enter. Enter on a row reloads this form with a
 * new address, opens the address, or hands the row index to Body.body3.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;

class Result2 : Form
{
	//宣言--------------------------------------
	Result1 r1;
	Label ll;
	ListView lv;
	string html = "";
	string lyncData = "";
	string pageData = "";
	string tmpData = "";
	string[] lines;
	IniFile ini;

	//コンストラクタ--------------------------------------
	public Result2(Result1 _r1)
	{
		r1 = _r1;
		SetForm();
		ini = new IniFile(SetData.Source);
		
		ll = new Label();
			ll.Location = new Point (20,20);
			ll.Name = "ll";
			ll.Size = new Size(300,30);
			ll.Text = "結果一覧";
			ll.TextAlign =  ContentAlignment.MiddleCenter; 
			
		lv = new ListView();
			lv.Location = new Point (20,50);
			lv.Name = "lv";
			lv.Size = new Size(620,400);
			lv.FullRowSelect = true;
			lv.MultiSelect = false;
			lv.GridLines = true;
			lv.View = View.Details;
		
		Controls.AddRange(new Control[]{ll,lv});
		add();
	
		//イベント----------------------------------------
		KeyPreview = true;

		KeyDown += FormKeyDown;
	}
	
	void add()
	{
		// download 1 selects WebDownload.GetHtml, any other value WebDownload.html;
		// Body.OpenAsText makes the same choice.
		if(ini["source","download"] == "1")
		{
 			html = WebDownload.GetHtml(SetData.Param,ini["source","code"],0);
		}else{
 			html = WebDownload.html(SetData.Param,ini["source","code"],0);
		}
		// An empty download becomes a placeholder message so the cutting steps and the list still
		// have text to work on.
		if(html == "")
		{
			html = "検索結果ナシ";
		}
  		html = System.Text.RegularExpressions.Regex.Replace(html, "\t+", "");
  		// &amp; is decoded first, so "&amp;lt;" becomes "<", not "&lt;".
  		html = System.Text.RegularExpressions.Regex.Replace(html,"&amp;","&");
  		html = System.Text.RegularExpressions.Regex.Replace(html,"&quot;","\"");
  		html = System.Text.RegularExpressions.Regex.Replace(html,"&lt;","<");
  		html = System.Text.RegularExpressions.Regex.Replace(html,"&gt;",">");
  		html = System.Text.RegularExpressions.Regex.Replace(html,"&yen;","\\");
  		// Script and style blocks are removed after entities are decoded, so escaped markup that
  		// the decoding turns into tags is removed too, before the page is saved and opened.
  		html = Kaiseki.Delete(html,"<noscript.*?</noscript>|<javascript.*?</javascript>|<script.*?</script>|<style.*?</style>");
		// In result1 mode 1 the body is also saved and opened through Body.body1 before the list
		// is built.
		if(ini["result1","mode"] == "1")
		{	
  			Body.body1(html);
		}
 		// title must run first because it clears allData, which lync and page then append to.
 		title();
		lync();
		page();
		addListview();
	}
	
	string allData = "";    //Txtで使用
	
	void addListview()
	{
		ll.Focus();
		Scr.PlaySound0 (Program.folder + @"\wav\s02.wav");
		//Txt用
		allData = Regex.Replace(allData,@"^[ \t]*\r\n","");
		allData = allData.Replace(@"\r","\r");
		allData = allData.Replace(@"\n","\n");
  		// Row order in lines matches item order in lv, so the selected index later reads the same
  		// line back.
  		lines = allData.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.None);
		
		ll.Focus();
		lv.View = View.Details;
		lv.Clear();
		lv.Columns.Add("結果一覧");                                 
		lv.BeginUpdate();
 		foreach(string line in lines)
		{
			// A row is "label&&param&&kind"; only the label is shown.
			string[] parts = line.Split(new[]{"&&"}, StringSplitOptions.None);
			string label = parts[0];
			// Labels longer than 260 characters are cut to their first 256.
			if(label.Length > 260)
			{
				label = label.Substring(0,256);
			}
   			lv.Items.Add(label);
		}
		lv.EndUpdate();
		lv.Refresh();
		// Split returns at least one element, so there is always an item 0 to select.
		lv.Items[0].Selected = true;
		lv.Items[0].Focused = true;
		lv.Focus();
	}
	
	void FormKeyDown(object sender, KeyEventArgs e) 
 	{
//Escape-------------------------------------------
  		if(e.KeyCode == Keys.Escape) {      //Escape
			Scr.PlaySound0 (Program.folder + @"\wav\se_30105.wav");
 			back();
			return;
 		}
//Ctrl / Shift / Return-------------------------------------------
 		if( e.Control && e.Shift && (e.KeyCode == Keys.Return) ){
   			Clipboard.SetText(tmpData);
 			return;
 		}
 		if( e.Shift && (e.KeyCode == Keys.Return) ){
   			Clipboard.SetText(allData);
 			return;
 		}
 		if( e.Control && (e.KeyCode == Keys.Return) ){
   			Clipboard.SetText(html);
 			return;
 		}
//Return-------------------------------------------
   		if(e.KeyCode == Keys.Return) {     
			if(lv.SelectedItems.Count == 0)
			{
				return;
			}
  			int num = lv.SelectedItems[0].Index;
 			string[] parts = lines[num].Split(new[] { "&&" }, StringSplitOptions.None);
			// Rows that do not split into exactly three parts are ignored; Param is set before the
			// kind is read, so kind 2 fetches the new address on the next add.
			if(parts.Length == 3)
			{
   				SetData.Param = parts[1];
				if(parts[2] == "2")
				{
 					// Kind 2 rebuilds this same form in place: add downloads SetData.Param again
 					// and refills the label and list.
 					add();
					return;
				}
				if(parts[2] == "1")
				{
					// In result2 mode 3 the row index is passed to Body.body3, which takes the
					// matching "<th" piece of this page instead of opening an address.
					if(ini["result2","mode"] == "3")	
					{ 
						Body.body3(html,num);
						return; 
					}
					if(!IsWebUrl(SetData.Param))
					{
						return;
					}
  					Execute.process(SetData.Param,"",1,0);

				}
 			}
 		}
	}
	
	static bool IsWebUrl(string s)
	{
		Uri uri;
		return Uri.TryCreate(s, UriKind.Absolute, out uri)
			&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
	}
	
	void back()
	{
		// Clearing the flag makes OnFormClosing cancel a user-reason close instead of ending the
		// application thread; Dispose then removes the form and Result1 is shown again.
		userClosingFlag = false;
 		r1.Show();
 		Close();
 		Dispose(); 
	}
	
	void next()
	{
		userClosingFlag = false;
		Hide();
	}
	
	public void back2()
	{
		userClosingFlag = false;
		Hide();
		// Hides this form before asking Result1 to go back further, then closes and disposes it as
		// back does.
		r1.back2();
 		Close();
 		Dispose(); 
	}
	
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
	
  	/// <summary>
  	/// True means a close by the user ends the whole application thread; back, next and back2 clear
  	/// it before closing or hiding.
  	/// </summary>
  	bool userClosingFlag = true;

	protected override void OnFormClosing(FormClosingEventArgs e)
	{
	    base.OnFormClosing(e);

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
	
	void title()
	{
		// tmpData restarts here with the address, so each add produces a fresh trace.
		tmpData = SetData.Param + "\r\n\r\n";
  			string titleText = "";
			// A cut pattern containing @@ goes to Kaiseki.GetTag, any other to Kaiseki.StrMatches;
			// lync and page choose the same way.
			if(ini["result2","titleCut"].Contains("@@")==true)
			{
  				titleText =  Kaiseki.GetTag(html,ini["result2","titleCut"],0);
			}else{
  				titleText =  Kaiseki.StrMatches(html,ini["result2","titleCut"]);
			}
  		tmpData = tmpData + "[title cut]" + "\r\n" + titleText + "\r\n\r\n";
		if(ini["result2","titleDel"] != "")
		{
  			titleText =  Kaiseki.Delete(titleText,ini["result2","titleDel"]);
		}
		if(titleText != "" && ini["result2","titleSearch"] != "")
		{
  			titleText = Kaiseki.GetReplace(titleText,ini["result2","titleSearch"],ini["result2","titleReplace"]);
		}
		titleText = titleText.TrimEnd();
  		tmpData = tmpData + "[title replace]" + "\r\n" + titleText + "\r\n\r\n\r\n";
		ll.Text = titleText;
	
		allData = "";
	}
	
	void lync()
	{
		string listPart = "";
		if(ini["result2","listCut"].Contains("@@")==true)
		{
  			listPart =  Kaiseki.GetTag(html,ini["result2","listCut"],0);
		}else{
  			listPart =  Kaiseki.StrMatches(html,ini["result2","listCut"]);
		}
		if(ini["result2","listDel"] != "")
		{
  			listPart =  Kaiseki.Delete(listPart,ini["result2","listDel"]);
		}
  		tmpData = tmpData + "[list cut]" + "\r\n" + listPart + "\r\n\r\n";
		string[] matches;
		// Matches come from GetTags for @@ patterns and GetMatches otherwise; each match becomes
		// one line after listSearch/listReplace.
		if(ini["result2","listMatch"].Contains("@@")==true)
		{
			matches =  Kaiseki.GetTags(listPart,ini["result2","listMatch"]);
		}else{
 			matches =  Kaiseki.GetMatches(listPart,ini["result2","listMatch"]);
		}
		tmpData = tmpData + "[list match]" + "\r\n";
 		for(int i=0; i<matches.Length; i++)
  		{
  			tmpData = tmpData + (i+1) + "項目" + "\r\n" + matches[i] + "\r\n";
 		}
  		tmpData = tmpData + "\r\n\r\n";
		listPart =  listPart.Replace(@"\r","\r");
		listPart =  listPart.Replace(@"\n","\n");
		string text = "";
		foreach (string value in matches)
		{	
			text =  text + Kaiseki.GetReplace(value,ini["result2","listSearch"],ini["result2","listReplace"]) + "\r\n";
		}
		
		// Tags, entities and runs of two or more spaces, full-width spaces or tabs are deleted,
		// then blank lines are dropped and literal \r and \n become real breaks, which can split
		// one match into several rows.
		text =  System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>|&.*?;|[ 　\t]{2,}","");
		text =  System.Text.RegularExpressions.Regex.Replace(text,@"^[ \t]*[\r\n]+", string.Empty,System.Text.RegularExpressions.RegexOptions.Multiline);
 		text =  text.Replace(@"\r","\r");
		text =  text.Replace(@"\n","\n");
  		tmpData = tmpData + "[list replace]" + "\r\n" + text + "\r\n\r\n\r\n";
		lyncData = text;
		
		// List rows come first in allData, and the rows built by page are appended after them.
		allData =  allData + "\r\n" + text;          //Txt用
		allData = allData.TrimEnd();		

	}

	void page()
	{
		string pagePart = "";
		if(ini["result2","pageCut"].Contains("@@")==true)
		{
  			pagePart =  Kaiseki.GetTag(html,ini["result2","pageCut"],0);
		}else{
  			pagePart =  Kaiseki.StrMatches(html,ini["result2","pageCut"]);
		}
		// All line breaks are removed from the page region first, so the pageCutSearch1,
		// pageCutSearch2 and pageDel patterns see one line and run in that order.
		pagePart = System.Text.RegularExpressions.Regex.Replace(pagePart,@"[\r\n]+", string.Empty,System.Text.RegularExpressions.RegexOptions.Multiline);
		if(ini["result2","pageCutSearch1"] != "")
		{
 			pagePart = Kaiseki.GetReplace(pagePart,ini["result2","pageCutSearch1"],ini["result2","pageCutReplace1"]);
		}
		if(ini["result2","pageCutSearch2"] != "")
		{
 			pagePart = Kaiseki.GetReplace(pagePart,ini["result2","pageCutSearch2"],ini["result2","pageCutReplace2"]);
		}	
		if(ini["result2","pageDel"] != "")
		{
  			pagePart =  Kaiseki.Delete(pagePart,ini["result2","pageDel"]);
		}
  		tmpData = tmpData + "[page cut]" + "\r\n" + pagePart + "\r\n\r\n";
		string[] matches;
		if(ini["result2","pageMatch"].Contains("@@")==true)
		{
  			matches =  Kaiseki.GetTags(pagePart,ini["result2","pageMatch"]);
		}else{
  			matches =  Kaiseki.GetMatches(pagePart,ini["result2","pageMatch"]);
		}
  		tmpData = tmpData + "[page match]" + "\r\n";
 		for(int i=0; i<matches.Length; i++)
  		{
  			tmpData = tmpData + (i+1) + "項目" + "\r\n" + matches[i] + "\r\n";
 		}
  		tmpData = tmpData + "\r\n\r\n";
		pagePart =  pagePart.Replace(@"\r","\r");
		pagePart =  pagePart.Replace(@"\n","\n");
		string text = "";
		foreach (string value in matches)
		{	
			text =  text + Kaiseki.GetReplace(value,ini["result2","pageSearch"],ini["result2","pageReplace"]) + "\r\n";
		}
		text =  Regex.Replace(text, "<[^>]+>|&.*?;|[ 　\t]{2,}","");
		text = Regex.Replace(text,@"^[ \t]*[\r\n]+", string.Empty,System.Text.RegularExpressions.RegexOptions.Multiline);
 		text =  text.Replace(@"\r","\r");
		text =  text.Replace(@"\n","\n");
  		tmpData = tmpData + "[page replace]" + "\r\n" + text + "\r\n\r\n\r\n";
		pageData = text;
	
		allData =  allData + "\r\n" + text;             //Txt用
		allData = allData.TrimEnd();		
	}
	
}
