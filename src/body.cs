/*
 * Cuts one part out of a fetched page with patterns from the site settings file (SetData.Source),
 * cleans it, saves it as contents.html under Program.folder and opens it. OpenAsText instead
 * reduces a page to plain text in contents.txt. Opening uses the setup/browser path from
 * netsearch.ini, or hands the file or URL straight to Execute.process when that path is empty, and
 * then points the shared ini field back at the site file.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Text.RegularExpressions;

class Body
{
	//----------------------------------------
	//宣言
	//----------------------------------------
	static string txt = "";
	static string[] lines;
	static IniFile ini;


	//----------------------------------------
	//body
	//----------------------------------------
	public static void OpenLink()
	{
		// Only absolute http or https addresses are launched; anything else returns without
		// starting a process.
		if(!IsWebUrl(SetData.Param))
		{
			return;
		}
		ini = new IniFile(Program.folder + @"\netsearch.ini");
		if( ini["setup","browser"] == "")
		{
  			Execute.process(SetData.Param ,"" , 1,1);
 		}else{
 			Execute.process(ini["setup","browser"],SetData.Param,1,1);
 		}
		ini = new IniFile(SetData.Source);
	}
	
	static bool IsWebUrl(string s)
	{
		Uri uri;
		return Uri.TryCreate(s, UriKind.Absolute, out uri)
			&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
	}
	
	public static void body1(string html)
	{
		ini = new IniFile(SetData.Source);
  		txt = Kaiseki.GetTag(html,ini["body","frontAndBack"],0);
  		// Line breaks are removed before the delete and replace patterns run, so those patterns
  		// see the block as one line.
  		txt = txt.Replace("\n","");
 		txt = txt.Replace("\r","");
		if(ini["body","delete"] != "")
		{
 			txt = Kaiseki.Delete(txt,ini["body","delete"]);
		}
		if(ini["body","bodySearch"] != "")
		{
  			txt = Kaiseki.GetReplace(txt,ini["body","bodySearch"],ini["body","bodyReplace"]);
		}
		SetFile.utfSave(Program.folder + @"\" + "contents.html",txt);
   		OpenContents();
	}
		
	public static void body2(string html,int num)
	{
		ini = new IniFile(SetData.Source);
 		lines = Kaiseki.GetTags(html,ini["body","bodyMatch"]);
		// num must be below the number of bodyMatch matches, or this index throws.
		txt = lines[num];
  		txt = txt.Replace("\n","");
 		txt = txt.Replace("\r","");
		if(ini["body","delete"] != "")
		{
  			txt = Kaiseki.Delete(txt,ini["body","delete"]);
		}
		if(ini["body","bodySearch"] != "")
		{
  			txt = Kaiseki.GetReplace(txt,ini["body","bodySearch"],ini["body","bodyReplace"]);
		}
		SetFile.utfSave(Program.folder + @"\" + "contents.html",txt);
   		OpenContents();
	}
		
	public static void body3(string html,int num)
	{
		ini = new IniFile(SetData.Source);
		txt = "";
		// A pattern containing @@ goes to Kaiseki.GetTag, any other to Kaiseki.StrMatches.
		if(ini["body","frontAndBack"].Contains("@@")==true)
		{
  			txt = Kaiseki.GetTag(html,ini["body","frontAndBack"],0);
		}else{
  			txt = Kaiseki.StrMatches(html,ini["body","frontAndBack"]);
		}
  		txt = txt.Replace("\n","");
 		txt = txt.Replace("\r","");
 		lines = txt.Split(new string[]{"<th"}, System.StringSplitOptions.None);
		// Element 0 is the text before the first "<th", so row num reads element num+1; for "x<th
		// a<th b" and num 0 the piece taken is " a".
		txt = lines[num+1];
		if(ini["body","delete"] != "")
		{
  			txt = Kaiseki.Delete(txt,ini["body","delete"]);
		}
		if(ini["body","bodySearch"] != "")
		{
  			txt = Kaiseki.GetReplace(txt,ini["body","bodySearch"],ini["body","bodyReplace"]);
		}
		SetFile.utfSave(Program.folder + @"\" + "contents.html",txt);
   		OpenContents();
	}
		
	public static void OpenAsText(string path)
	{
		ini = new IniFile(SetData.Source);
		if(ini["source","download"] == "1")
		{
			txt = WebDownload.GetHtml(path,ini["source","code"],0);
		}else{
			txt = WebDownload.html(path,ini["source","code"],0);
		}
  		txt = Kaiseki.Delete(txt,"<noscript.*?</noscript>|<javascript.*?</javascript>|<script.*?</script>|<style.*?</style>");
  		// Closing tags and <br> become the text \r\n, which the Replace calls below turn into real
  		// breaks once tabs, entities and repeated spaces are gone.
  		txt = Kaiseki.GetReplace(txt,"</.*?>|<br.*?>","\\r\\n");
  		txt = Kaiseki.GetReplace(txt,"[\t]|&.*?;","");
  		txt = Kaiseki.GetReplace(txt,"[ 　]{2,}"," ");
  		txt = txt.Replace(@"\r","\r");
  		txt = txt.Replace(@"\n","\n");
  		txt = Kaiseki.Delete(txt,"<.*?>");
  		// Multiline makes ^ match at each line start, so lines holding only spaces or tabs are
  		// removed along with their breaks.
  		txt = Regex.Replace(txt,@"^[　 \t]*[\r\n]+", string.Empty,System.Text.RegularExpressions.RegexOptions.Multiline);
		SetFile.utfSave(Program.folder + @"\" + "contents.txt",txt);
   		Execute.process(Program.folder + @"\" + "contents.txt","",1,1);
	}

	public static void OpenContents()
	{
		ini = new IniFile(Program.folder + @"\netsearch.ini");
		if( ini["setup","browser"] == "")
		{
  			Execute.process(Program.folder + @"\" + "contents.html" ,"" , 1,1);
 		}else{
 			Execute.process(ini["setup","browser"],"\"" + Program.folder + @"\" + "contents.html\"",1,1);
 		}
		ini = new IniFile(SetData.Source);
		
	}

}
