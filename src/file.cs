/*
 * Fetches a web page as text and can reflow the markup so that each tag sits on its own line with
 * common entities decoded. Some fetchers go through the Windows URLDownloadToFile call into
 * tmp.html under Program.folder, and three of them share that path; others use WebClient. Several
 * fetchers overwrite the process-wide ServicePointManager.SecurityProtocol before connecting.
 * Kaiseki's html method splits markup into lines, and its extractors call it first, then cut out
 * whole elements by counting lines that hold an opening or closing marker.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;

/// <summary>
/// Asynchronous fetchers that return the page as one string, optionally reflowed. GetHtmlAsync
/// reads through a temporary file, while HtmlAsync reads the response stream directly.
/// </summary>
public class Downloader
{
    /// <summary>
    /// URLDownloadToFile returns an HRESULT, which callers pass to Marshal.ThrowExceptionForHR;
    /// that call throws for failure codes and does nothing for success codes.
    /// </summary>
    [DllImport("Urlmon.DLL", EntryPoint = "URLDownloadToFile")]
    private extern static int URLDownloadToFile(string pCaller, string szURL,
  string szFileName, uint dwReserved, string lpfnCB);

    // HTMLを取得する非同期メソッド
    public static async Task<string> GetHtmlAsync(string URL,string charset="UTF-8",int format=0)
    {
        // 一時ファイル名を生成する
        string tempFileName = Program.folder + "\\tmp.html";
        // The download and the read share this try, so an HRESULT failure, an unknown charset name
        // and a missing file all end in the catch below. tmp.html is overwritten on each call and
        // left on disk afterwards.
        try
        {
            // URLからHTMLをダウンロードする
            Marshal.ThrowExceptionForHR(URLDownloadToFile(null, URL, tempFileName, 0, null));

            // ダウンロードしたHTMLを読み込む
            using (StreamReader reader = new StreamReader(tempFileName, Encoding.GetEncoding(charset)))
            {
                // HTMLを文字列に変換する
                string content = await reader.ReadToEndAsync();

                // Every CR and LF is removed, so text broken across lines is joined with no space:
                // "foo\nbar" becomes "foobar". Without format, this single line is the result.
                string str = content.Replace("\r", "").Replace("\n", "");
                // Any format of 1 or more turns on the reflow; 0 and negative values skip it.
                if (format > 0)
                {
                    // Trace for "<a> <b>": this step gives "<a>\r\n<b>", the next two steps give
                    // "\r\n<a>\r\n\r\n\r\n<b>\r\n", and the blank-line step leaves
                    // "<a>\r\n<b>\r\n".
                    str = System.Text.RegularExpressions.Regex.Replace(str, "(>[ ]+?<)", ">\r\n<");
                    str = System.Text.RegularExpressions.Regex.Replace(str, "<", "\r\n<");
                    str = System.Text.RegularExpressions.Regex.Replace(str, ">", ">\r\n");
                    // With Multiline, ^ matches at the start and after each "\n", so this deletes
                    // the leading break and every run of empty lines created by the two steps
                    // above.
                    str = System.Text.RegularExpressions.Regex.Replace(str, "^[\r\n]+", "", System.Text.RegularExpressions.RegexOptions.Multiline);

                    // &amp; is decoded first, so "&amp;lt;" ends up as "<". Reordering these lines
                    // changes that output.
                    str = System.Text.RegularExpressions.Regex.Replace(str, "&amp;", "&");
                    str = System.Text.RegularExpressions.Regex.Replace(str, "&quot;", "\"");
                    str = System.Text.RegularExpressions.Regex.Replace(str, "&lt;", "<");
                    str = System.Text.RegularExpressions.Regex.Replace(str, "&gt;", ">");
                    str = System.Text.RegularExpressions.Regex.Replace(str, "&yen;", "\\");
                    // Any remaining run from "&" to the nearest ";" on the same line, and every
                    // tab, becomes a space. "A & B; C" becomes "A   C" here, and the next step
                    // makes it "A C".
                    str = System.Text.RegularExpressions.Regex.Replace(str, "&.*?;|\\t", " ");
                    // Only the ASCII space is collapsed; other whitespace characters stay as they
                    // are.
                    str = System.Text.RegularExpressions.Regex.Replace(str, " +", " ");
                    str = System.Text.RegularExpressions.Regex.Replace(str, "^[ ]+$", "", System.Text.RegularExpressions.RegexOptions.Multiline);
                }
                return str;
            }
        }
        catch (Exception e)
        {
            // The exception's ToString() text, with type, message and stack trace, is returned in
            // place of the page, so a caller can only detect a failure by inspecting the string.
            return e+"";
        }
    }
    /// <summary>
    /// Casts raw numbers to SecurityProtocolType so that they can be ORed into
    /// ServicePointManager.SecurityProtocol next to the enum's own members.
    /// </summary>
    public static class SecurityProtocolTypeExtensions
    {
        public const System.Net.SecurityProtocolType Tls12 = (System.Net.SecurityProtocolType)0x00000C00;
        public const System.Net.SecurityProtocolType Tls11 = (System.Net.SecurityProtocolType)0x00000300;
        public const System.Net.SecurityProtocolType Tls13 = (System.Net.SecurityProtocolType)0x00003C00;
        public const System.Net.SecurityProtocolType SystemDefault = (System.Net.SecurityProtocolType)0;
    }
    public static async Task<string> HtmlAsync(string url, string charset = "UTF-8", int format = 0)
    {
        try
        {
            // This assignment is process-wide and stays in effect for later connections, including
            // WebDownload's. WebDownload.html and get later replace it with a set that leaves out
            // Tls13.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
             | System.Net.SecurityProtocolType.Tls11
             | SecurityProtocolTypeExtensions.Tls12
             | SecurityProtocolTypeExtensions.Tls13;

            // WebClientクラスのインスタンスを作成する
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                // WebClientクラスのOpenReadTaskAsyncメソッドを使用して、非同期通信のストリームを開く
                using (System.IO.Stream stream = await client.OpenReadTaskAsync(url))
                {
                    // 文字コードを設定する
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding(charset);

                    // StreamReaderクラスのインスタンスを作成する
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, enc, true))
                    {
                        // StreamReaderクラスのReadToEndAsyncメソッドを使用して、文字列を非同期で呼ぶ
                        string str = await reader.ReadToEndAsync();

                        // The reader above was created with byte order mark detection on, so a BOM
                        // in the response takes precedence over charset. From here on, the
                        // processing matches GetHtmlAsync.
                        str = str.Replace("\r", "").Replace("\n", "");
                        if (format > 0)
                        {
                            str = System.Text.RegularExpressions.Regex.Replace(str, "(>[ ]+?<)", ">\r\n<");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "<", "\r\n<");
                            str = System.Text.RegularExpressions.Regex.Replace(str, ">", ">\r\n");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "^[\r\n]+", "", System.Text.RegularExpressions.RegexOptions.Multiline);

                            str = System.Text.RegularExpressions.Regex.Replace(str, "&amp;", "&");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "&quot;", "\"");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "&lt;", "<");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "&gt;", ">");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "&yen;", "\\");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "&.*?;|\\t", " ");
                            str = System.Text.RegularExpressions.Regex.Replace(str, " +", " ");
                            str = System.Text.RegularExpressions.Regex.Replace(str, "^[ ]+$", "", System.Text.RegularExpressions.RegexOptions.Multiline);
                        }
                        return str;
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // On failure the protocol set is reassigned without Tls13, and that narrower set
            // remains for every later request in the process.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
             | System.Net.SecurityProtocolType.Tls11
             | SecurityProtocolTypeExtensions.Tls12;
            return e+"";
        }
    }
}

/// <summary>
/// Synchronous fetchers: GetHtml, GetHtml2 and getFile use URLDownloadToFile, while ReadHtml, html
/// and get use WebClient. None of them catches exceptions, so network, HRESULT and encoding errors
/// reach the caller.
/// </summary>
public static class WebDownload
{
    [DllImport("Urlmon.DLL", EntryPoint = "URLDownloadToFile")]
    private extern static int URLDownloadToFile(string pCaller, string szURL,
  string szFileName, uint dwReserved, string lpfnCB);

    public static string GetHtml(string url, string chacode = "UTF-8", int format = 0)
    {
        // Uses the same tmp.html path as GetHtmlAsync and GetHtml2, so each call overwrites
        // whatever the other methods left there.
        string tempFileName = Program.folder+"\\tmp.html";
        Marshal.ThrowExceptionForHR(URLDownloadToFile(null, url, tempFileName, 0, null));

        StreamReader reader = new StreamReader(tempFileName, Encoding.GetEncoding(chacode));
        string content = reader.ReadToEnd();
        // The reader is closed before the delete, because an open handle keeps the file locked on
        // Windows and File.Delete would throw.
        reader.Close();
        System.IO.File.Delete(tempFileName);

        string str = content.Replace("\r", "").Replace("\n", "");
        if (format > 0)
        {
            // Unlike the async fetchers, this step joins the two tags as "><". The splitting steps
            // below still put each tag on its own line, so the formatted result is the same.
            str = System.Text.RegularExpressions.Regex.Replace(str, "(>[ ]+?<)", "><");
            str = System.Text.RegularExpressions.Regex.Replace(str, "<", "\r\n<");
            str = System.Text.RegularExpressions.Regex.Replace(str, ">", ">\r\n");
            str = System.Text.RegularExpressions.Regex.Replace(str, "^[\r\n]+", "", System.Text.RegularExpressions.RegexOptions.Multiline);

            str = System.Text.RegularExpressions.Regex.Replace(str, "&amp;", "&");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&quot;", "\"");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&lt;", "<");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&gt;", ">");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&yen;", "\\");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&.*?;|\\t", " ");
            str = System.Text.RegularExpressions.Regex.Replace(str, " +", " ");
            str = System.Text.RegularExpressions.Regex.Replace(str, "^[ ]+$", "", System.Text.RegularExpressions.RegexOptions.Multiline);
        }
        return str;
    }
    public static string GetHtml2(string url, string chacode = "UTF-8", int format = 0)
    {
        // Downloads into the shared tmp.html and returns whatever SetFile.ReadTextFile yields for
        // that path. This method applies none of the CR/LF removal or reflow itself.
        string tempFileName = Program.folder + "\\tmp.html";
        Marshal.ThrowExceptionForHR(URLDownloadToFile(null, url, tempFileName, 0, null));

        return SetFile.ReadTextFile(tempFileName);
    }
    public static void getFile(string url,string filename)
    {
        // The target is the process's current working directory, not Program.folder, so where the
        // file lands depends on that directory when the call is made.
        string path = Directory.GetCurrentDirectory() + "\\" + filename;
        Marshal.ThrowExceptionForHR(URLDownloadToFile(null, url, path, 0, null));
    }
    public static async Task<string> ReadHtml(Uri url, string chacode)
    {
        // Returns the body as decoded, with its line breaks kept and no reflow. BOM detection is
        // on, so a byte order mark overrides chacode. The three usings dispose reader, stream and
        // client in reverse order.
        using (var client = new System.Net.WebClient())
        using (var stream = await client.OpenReadTaskAsync(url))
        using (var reader = new System.IO.StreamReader(stream, Encoding.GetEncoding(chacode), true))
        {
            return await reader.ReadToEndAsync();
        }
    }
    public static string html(string URL, string chacode = "UTF-8", int format = 0)
    {
        // Replaces the process-wide protocol set with Tls, Tls11 and Tls12, which drops Tls13 if
        // HtmlAsync had added it.
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
            | System.Net.SecurityProtocolType.Tls11
            | System.Net.SecurityProtocolType.Tls12;

        System.Net.WebClient wc = new System.Net.WebClient();
        // This is a blocking read; the reflow below is the same as in GetHtml.
        System.IO.Stream stream = wc.OpenRead(URL);

        System.Text.Encoding enc = System.Text.Encoding.GetEncoding(chacode);
        System.IO.StreamReader sr = new System.IO.StreamReader(stream, enc);
        string str = sr.ReadToEnd();
        sr.Close();
        stream.Close();

        str = str.Replace("\r", "").Replace("\n", "");
        if (format > 0)
        {
            str = System.Text.RegularExpressions.Regex.Replace(str, "(>[ ]+?<)", "><");
            str = System.Text.RegularExpressions.Regex.Replace(str, "<", "\r\n<");
            str = System.Text.RegularExpressions.Regex.Replace(str, ">", ">\r\n");
            str = System.Text.RegularExpressions.Regex.Replace(str, "^[\r\n]+", "", System.Text.RegularExpressions.RegexOptions.Multiline);

            str = System.Text.RegularExpressions.Regex.Replace(str, "&amp;", "&");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&quot;", "\"");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&lt;", "<");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&gt;", ">");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&yen;", "\\");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&.*?;|\\t", " ");
            str = System.Text.RegularExpressions.Regex.Replace(str, " +", " ");
            str = System.Text.RegularExpressions.Regex.Replace(str, "^[ ]+$", "", System.Text.RegularExpressions.RegexOptions.Multiline);
        }
        return str;
    }
    /// <summary>
    /// Unlike the other getters, format defaults to 1, so line splitting and entity decoding are on
    /// unless the caller passes 0.
    /// </summary>
    public static string get(string URL, string chacode = "UTF-8",int format=1)
    {
        // Same process-wide protocol reset as in html.
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
            | System.Net.SecurityProtocolType.Tls11
            | System.Net.SecurityProtocolType.Tls12;

        System.Net.WebClient wc = new System.Net.WebClient();

        // ブラウザをiPhoneに偽装するためヘッダをセットする
        wc.Headers.Add("User-Agent", "Mozilla/5.0 (iPhone; CPU iPhone OS 12_0 like Mac OS X) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/12.0 Mobile/15E148 Safari/604.1");

        // DownloadData buffers the whole response as bytes, sent with the User-Agent header above.
        byte[] results =  wc.DownloadData(URL);

        System.Text.Encoding enc = System.Text.Encoding.GetEncoding(chacode);
        // Encoding.GetString decodes the bytes as they are, with no byte order mark detection,
        // unlike the StreamReader-based fetchers. A UTF-8 BOM therefore stays as a U+FEFF
        // character at the start.
        string str = enc.GetString(results);

        str = str.Replace("\r", "").Replace("\n", "");
        if (format > 0)
        {
            str = System.Text.RegularExpressions.Regex.Replace(str, "(>[ ]+?<)", "><");
            str = System.Text.RegularExpressions.Regex.Replace(str, "<", "\r\n<");
            str = System.Text.RegularExpressions.Regex.Replace(str, ">", ">\r\n");
            str = System.Text.RegularExpressions.Regex.Replace(str, "^[\r\n]+", "", System.Text.RegularExpressions.RegexOptions.Multiline);

            str = System.Text.RegularExpressions.Regex.Replace(str, "&amp;", "&");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&quot;", "\"");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&lt;", "<");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&gt;", ">");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&yen;", "\\");
            str = System.Text.RegularExpressions.Regex.Replace(str, "&.*?;|\\t", " ");
            str = System.Text.RegularExpressions.Regex.Replace(str, " +", " ");
            str = System.Text.RegularExpressions.Regex.Replace(str, "^[ ]+$", "", System.Text.RegularExpressions.RegexOptions.Multiline);
        }
        return str;
    }

}

class Kaiseki
{
    public static string[] GetTags(string str, string tags)
    {
        // Returns one array element per start line; each element holds that element's lines
        // concatenated with no separators.
        str = html(str);

        System.Text.StringBuilder strb = new System.Text.StringBuilder();
        string[] lines = str.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        // Fewer than three parts throw IndexOutOfRangeException as soon as some line contains part
        // 0.
        string[] strtag = tags.Split(new string[] { "@@" }, StringSplitOptions.None);

        int openCount = 0;
        int closeCount = 0;
        for (int i = 0; i < lines.Length; i++)
        {

            // The outer loop does not skip past an extracted block. A start line nested inside an
            // earlier match therefore yields its own, overlapping element.
            if (lines[i].Contains(strtag[0]) && lines[i].Contains(strtag[1]))
            {
                openCount = 0;
                closeCount = 0;
                System.Text.StringBuilder block = new System.Text.StringBuilder();
                // Depth is counted per line, not per tag. For "<div", "<div", "</div", "</div",
                // openCount and closeCount go 1/0, 2/0, 2/1, 2/2, and the loop stops at the fourth
                // line. A line containing both open and close counts both, so a one-line element
                // ends right away.
                for (int z = i; z < lines.Length; z++)
                {
                    if (lines[z].Contains(strtag[0]))
                    {
                        openCount = openCount + 1;
                    }
                    if (lines[z].Contains(strtag[2]))
                    {
                        closeCount = closeCount + 1;
                    }
                    block.Append(lines[z]);
                    // If the counts never balance, the block runs to the last line.
                    if (openCount == closeCount)
                    {
                        break;
                    }
                }
                // Blocks are split on "\r\n" below, so that break is written here (AppendLine writes
                // "\n" under Mono on Linux).
                strb.Append(block.ToString() + "\r\n");
            }
        }
        // TrimEnd drops the final break before the split. When no line matches, strb is empty and
        // the result is a one-element array holding an empty string, not an empty array.
        return strb.ToString().TrimEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None);
    }
    public static string[] GetMatches(string str, string mat)
    {
        // Returns each match's Value in document order, or an empty array when nothing matches.
        // mat is a .NET regex, so the caller must escape literal metacharacters.
        System.Text.RegularExpressions.MatchCollection tagMC = System.Text.RegularExpressions.Regex.Matches(str, mat);
        string[] lines = new string[tagMC.Count];
        int li = 0;
        foreach (System.Text.RegularExpressions.Match tagM in tagMC)
        {
            lines[li] = tagM.Value;
            li = li + 1;
        }
        return lines;
    }
    public static string StrTags(string str, string tags)
    {
        // Same scan as GetTags, but the result is one string. Lines inside a block keep "\r\n"
        // breaks, and blocks are separated by Environment.NewLine via AppendLine.
        str = html(str);

        System.Text.StringBuilder strb = new System.Text.StringBuilder();
        string[] lines = str.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        string[] strtag = tags.Split(new string[] { "@@" }, StringSplitOptions.None);

        int openCount = 0;
        int closeCount = 0;
        for (int i = 0; i < lines.Length; i++)
        {

            if (lines[i].Contains(strtag[0]) && lines[i].Contains(strtag[1]))
            {
                openCount = 0;
                closeCount = 0;
                System.Text.StringBuilder block = new System.Text.StringBuilder();
                for (int z = i; z < lines.Length; z++)
                {
                    if (lines[z].Contains(strtag[0]))
                    {
                        openCount = openCount + 1;
                    }
                    if (lines[z].Contains(strtag[2]))
                    {
                        closeCount = closeCount + 1;
                    }
                    // A break goes before every line except the first, so a block carries no
                    // trailing break of its own.
                    if (z > i)
                    {
                        block.Append("\r\n");
                    }
                    block.Append(lines[z]);
                    if (openCount == closeCount)
                    {
                        break;
                    }
                }
                strb.AppendLine(block.ToString());
            }
        }

        // When no line matches, the result is an empty string.
        return strb.ToString().TrimEnd();
    }
    public static string StrMatches(string str, string mat)
    {
        // Puts each match on its own line. The TrimEnd below removes the last break and also any
        // whitespace at the end of the final match; no match gives an empty string.
        System.Text.RegularExpressions.MatchCollection tagMC = System.Text.RegularExpressions.Regex.Matches(str, mat);
        System.Text.StringBuilder strb = new System.Text.StringBuilder();
        foreach (System.Text.RegularExpressions.Match tagM in tagMC)
        {
            strb.AppendLine(tagM.Value);
        }
        return strb.ToString().TrimEnd();
    }
    /// <summary>
    /// num is the zero-based index of the start line to extract. matchIndex counts every start
    /// line, so a later start line does not match again.
    /// </summary>
    public static string GetTag(string str, string tags, int num = 0)
    {
        // Only the chosen element is extracted, and its lines are written with AppendLine rather
        // than concatenated as in GetTags.
        str = html(str);

        System.Text.StringBuilder strb = new System.Text.StringBuilder();
        string[] lines = str.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        string[] strtag = tags.Split(new string[] { "@@" }, StringSplitOptions.None);

        int openCount = 0;
        int closeCount = 0;
        int matchIndex = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Contains(strtag[0]) && lines[i].Contains(strtag[1]))
            {
                // Example with num = 1: the first start line moves matchIndex from 0 to 1 and is
                // skipped. The second start line is extracted and sets matchIndex to 2, so no
                // later line equals num. A negative num, or one past the last start line, gives an
                // empty string.
                if (num != matchIndex)
                {
                    matchIndex = matchIndex + 1;
                    continue;
                }
                matchIndex = matchIndex + 1;
                openCount = 0;
                closeCount = 0;
                for (int z = i; z < lines.Length; z++)
                {
                    if (lines[z].Contains(strtag[0]))
                    {
                        openCount = openCount + 1;
                    }
                    if (lines[z].Contains(strtag[2]))
                    {
                        closeCount = closeCount + 1;
                    }
                    strb.AppendLine(lines[z]);
                    if (openCount == closeCount)
                    {
                        break;
                    }
                }
            }
        }
        return strb.ToString().TrimEnd();
    }

    public static int getCount(string str, string tags)
    {
        // The result counts every line that contains parts 0 and 1, nested ones included.
        str = html(str);

        string[] lines = str.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        string[] strtag = tags.Split(new string[] { "@@" }, StringSplitOptions.None);

        int openCount = 0;
        int closeCount = 0;
        int count = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Contains(strtag[0]) && lines[i].Contains(strtag[1]))
            {
                count++;
                openCount = 0;
                closeCount = 0;
                for (int z = i; z < lines.Length; z++)
                {
                    if (lines[z].Contains(strtag[0]))
                    {
                        openCount = openCount + 1;
                    }
                    if (lines[z].Contains(strtag[2]))
                    {
                        closeCount = closeCount + 1;
                    }
                    if (openCount == closeCount)
                    {
                        break;
                    }
                }
            }
        }
        return count;
    }

    public static string html(string str)
    {
        // The alternation tries "\r\n" first, so an existing CRLF stays a single break while a
        // lone CR or LF becomes CRLF.
        str = System.Text.RegularExpressions.Regex.Replace(str, "(\r\n|\r|\n)", "\r\n", System.Text.RegularExpressions.RegexOptions.Multiline);
        // Turns the two-character text sequences backslash-r and backslash-n into real CR and LF
        // characters, so escaped breaks in the input also become line breaks.
        str = str.Replace(@"\r", "\r").Replace(@"\n", "\n");

        // Unlike the Downloader reflow, original line breaks are kept and whitespace between tags
        // is not removed first. The blank lines these two steps leave are removed further down.
        str = System.Text.RegularExpressions.Regex.Replace(str, "<", "\r\n<");
        str = System.Text.RegularExpressions.Regex.Replace(str, ">", ">\r\n");

        // Entities are decoded after the split, so a decoded "<" or ">" stays inside its text
        // line: "a &lt; b" remains the single line "a < b". Swapping the order would break such
        // text onto new lines.
        str = System.Text.RegularExpressions.Regex.Replace(str, "&amp;", "&");
        str = System.Text.RegularExpressions.Regex.Replace(str, "&quot;", "\"");
        str = System.Text.RegularExpressions.Regex.Replace(str, "&lt;", "<");
        str = System.Text.RegularExpressions.Regex.Replace(str, "&gt;", ">");
        str = System.Text.RegularExpressions.Regex.Replace(str, "&yen;", "\\");
        str = System.Text.RegularExpressions.Regex.Replace(str, "&.*?;|\\t", " ");
        str = System.Text.RegularExpressions.Regex.Replace(str, " +", " ");
        // Drops every line that is empty or holds only spaces, ideographic spaces or tabs,
        // together with its break. A line with any other character is kept whole.
        str = System.Text.RegularExpressions.Regex.Replace(str, @"^[ \u3000\t]*[\r\n]+", "", System.Text.RegularExpressions.RegexOptions.Multiline);
        // Normalizes again because the escape replacement at the start runs after the first
        // normalization and can leave a lone CR or LF.
        str = System.Text.RegularExpressions.Regex.Replace(str, "(\r\n|\r|\n)", "\r\n", System.Text.RegularExpressions.RegexOptions.Multiline);
        str = str.Replace(@"\r", "\r").Replace(@"\n", "\n");
        // Removes the trailing break that follows the last tag.
        str = str.TrimEnd();

        return str;
    }

    public static string GetMatch(string str, string mat)
    {
        // Returns the text of the first match, or an empty string when nothing matches.
        return System.Text.RegularExpressions.Regex.Match(str, mat).Value;
    }

    public static string GetReplace(string str, string mat, string rep)
    {
        str = System.Text.RegularExpressions.Regex.Replace(str, mat, rep);
        return str;
    }

    public static string[] GetReplaces(string[] lines, string mat, string rep)
    {
        // Rewrites the passed array in place; the returned reference is that same array.
        for(int i = 0;i<lines.Length;i++)
        {
            lines[i] = System.Text.RegularExpressions.Regex.Replace(lines[i], mat, rep);
        }

        return lines;
    }

    public static string Delete(string str, string mat)
    {
        // Removes every match of mat, not only the first.
        str = System.Text.RegularExpressions.Regex.Replace(str, mat, "");
        return str;
    }

}
