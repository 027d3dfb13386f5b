/*
 * Tests the helper classes on their own, without forms: speech through Scr and a PCTalker program,
 * WAV playback through MciPlayer, starting and killing programs, encoded file I/O, tag extraction,
 * and HTML download from a local HttpListener. Each instance gets a temp folder. WAV files are
 * made there with sox and shell scripts with chmod. MciPlayer keeps static state, so the playback
 * tests call CloseAll first, and Dispose calls it again before deleting the folder that holds the
 * opened WAVs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NetSearch.Tests
{
    // unitAll.cs / file.cs / IniFile.cs の部品: 読み上げ、MCI再生、外部プログラム、ファイル、解析、ダウンロード
    public class UtilityTests : IDisposable
    {
        /// <summary>
        /// The name contains a space, so the quoting of every path passed to sox, scripts and the
        /// players is exercised.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "utility " + Path.GetRandomFileName());

        public UtilityTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            MciPlayer.CloseAll();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Polls every 20 ms; an assertion fails the test once ms (default 5000) has passed.
        /// </summary>
        static void Until(Func<bool> done, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(20);
            }
        }

        string Wav(string name, double seconds)
        {
            string path = Path.Combine(dir, name);
            // -n makes sox generate silence at 8000 Hz, mono, 16 bit, trimmed to the given length.
            // For example, 0.4 s gives 3200 samples.
            var p = Process.Start(new ProcessStartInfo("sox", $"-n -r 8000 -c 1 -b 16 \"{path}\" trim 0 {seconds}") { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return path;
        }

        string Script(string name, string body)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // Marks the script executable, so Execute can start it directly.
            Process.Start(new ProcessStartInfo("chmod", $"+x \"{path}\"") { UseShellExecute = false }).WaitForExit();
            return path;
        }

        // MciPlayer の mciSendString で、設定された音量・速度を装置から読み返す
        static string Status(string alias, string item)
        {
            // Calls MciPlayer's private mciSendString through reflection with a 128-character
            // reply buffer. The test passes audio0, the alias it expects for the only file it
            // opened.
            var send = typeof(MciPlayer).GetMethod("mciSendString", BindingFlags.NonPublic | BindingFlags.Static);
            var sb = new StringBuilder(128);
            send.Invoke(null, new object[] { $"status {alias} {item}", sb, sb.Capacity, IntPtr.Zero });
            return sb.ToString();
        }

        // ===== 読み上げ =====
        [Fact]
        public void SpeechReachesTheReaderOnlyWhilePCTalkerRuns()
        {
            string reader = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCTalker");
            string log = Path.Combine(dir, "spoken.log");
            // Matches files in /tmp/PCTalker whose names end with this process's id.
            string mine = "*-" + Process.GetCurrentProcess().Id + ".txt";
            // The first part of the test requires that no PCTalker process is running.
            Assert.Empty(Process.GetProcessesByName("PCTalker"));

            // PCTalker がいなければ何も渡さず、speaking も待たずに戻る
            Scr.speak("聞こえない");
            Scr.speaking("聞こえない");
            Scr.stop();
            Assert.Equal(0, Scr.check());
            Assert.True(!Directory.Exists("/tmp/PCTalker") || Directory.GetFiles("/tmp/PCTalker", mine).Length == 0);
            Assert.False(File.Exists(log));

            // The reader is started with the log path as its argument.
            var p = Process.Start(new ProcessStartInfo(reader, "\"" + log + "\"") { UseShellExecute = false });
            try
            {
                // Waits until the process can be found by name, as Scr's checks require.
                Until(() => Process.GetProcessesByName("PCTalker").Length > 0);
                // speaking は読み上げが渡り終えるまで待つ
                Scr.speaking("検索結果は10件です");
                Assert.Equal(0, Scr.check());
                Assert.Equal(new[] { "検索結果は10件です" }, File.ReadAllLines(log));
                Scr.speak("次のページ");
                // speak does not wait, so the test polls until the second line arrives.
                Until(() => File.ReadAllLines(log).Length == 2);
                Assert.Equal("次のページ", File.ReadAllLines(log)[1]);
            }
            finally
            {
                p.Kill();
                p.WaitForExit();
            }
        }

        // ===== MCI 再生 =====
        [Fact]
        public void SeveralFilesPlayAtOnceAndEachFinishedFileIsReportedOnce()
        {
            string shortWav = Wav("short.wav", 0.4), longWav = Wav("long.wav", 1.0);
            MciPlayer.CloseAll();
            // shortWav is opened twice; the assertions below expect it to be reported only once.
            MciPlayer.Open(new[] { shortWav, longWav, shortWav });
            MciPlayer.PlayAll();
            Assert.True(MciPlayer.IsPlaying(shortWav) && MciPlayer.IsPlaying(longWav));

            var reported = new System.Collections.Generic.List<string>();
            var sw = Stopwatch.StartNew();
            long shortAt = 0;
            // Polls for 1.6 s, longer than the 1 s file.
            while (sw.ElapsedMilliseconds < 1600)
            {
                foreach (string f in MciPlayer.CheckFinishedFiles())
                {
                    reported.Add(f);
                    if (f == shortWav) shortAt = sw.ElapsedMilliseconds;
                }
                Thread.Sleep(20);
            }
            Assert.Equal(new[] { shortWav, longWav }, reported);
            // The 0.4 s file must be reported between 350 and 1000 ms.
            Assert.InRange(shortAt, 350, 1000);
            // After finishing, the long file sits at its end, 1000 ms.
            Assert.Equal(1000, MciPlayer.GetPosition(longWav));
            Assert.False(MciPlayer.IsPlaying(longWav));

            // 頭から再生し直すと、終わりはまた一度だけ知らされる
            MciPlayer.SeekToStartAndPlayAll();
            // Right after the restart, nothing is reported as finished yet.
            Assert.Empty(MciPlayer.CheckFinishedFiles());
            Assert.InRange(MciPlayer.GetPosition(longWav), 0, 300);
            Until(() => MciPlayer.CheckFinishedFiles().Contains(shortWav));
            Assert.True(MciPlayer.IsPlaying(longWav));
            // -1 marks a path that was never opened.
            Assert.Equal(-1, MciPlayer.GetPosition(Path.Combine(dir, "never opened.wav")));
        }

        [Fact]
        public void SeekPauseResumeVolumeAndSpeedStayInRange()
        {
            string wav = Wav("three seconds.wav", 3.0);
            MciPlayer.CloseAll();
            MciPlayer.Open(new[] { wav });
            MciPlayer.Play(wav);
            // From near 0, seeking forward 1500 ms lands between 1500 and 1800.
            MciPlayer.SeekForwardAll(1500);
            Assert.InRange(MciPlayer.GetPosition(wav), 1500, 1800);
            Assert.True(MciPlayer.IsPlaying(wav));
            MciPlayer.SeekBackwardAll(1000);
            // Back 1000 ms from about 1500 gives 500 to 800.
            Assert.InRange(MciPlayer.GetPosition(wav), 500, 800);
            MciPlayer.SeekBackwardAll(5000);
            // A seek past the start stops at 0.
            Assert.InRange(MciPlayer.GetPosition(wav), 0, 300);

            MciPlayer.PauseAll();
            long paused = MciPlayer.GetPosition(wav);
            Thread.Sleep(300);
            Assert.False(MciPlayer.IsPlaying(wav));
            // While paused, the position must not move.
            Assert.Equal(paused, MciPlayer.GetPosition(wav));
            MciPlayer.ResumeAll();
            Thread.Sleep(300);
            Assert.True(MciPlayer.IsPlaying(wav));
            Assert.InRange(MciPlayer.GetPosition(wav), paused + 200, paused + 1500);

            MciPlayer.SetPosition(wav, 2000);
            Assert.Equal(2000, MciPlayer.GetPosition(wav));
            MciPlayer.Stop(wav);
            // Stop counts as finishing, so the file is reported.
            Assert.Equal(new[] { wav }, MciPlayer.CheckFinishedFiles());

            MciPlayer.SetVolume(wav, 300);
            Assert.Equal("300", Status("audio0", "volume"));
            MciPlayer.SetVolume(wav, 1500);
            // Volume is limited to 0..1000, so 1500 becomes 1000 and -20 becomes 0.
            Assert.Equal("1000", Status("audio0", "volume"));
            MciPlayer.SetVolume(wav, -20);
            Assert.Equal("0", Status("audio0", "volume"));
            MciPlayer.SetPlaybackSpeed(wav, 5000);
            // Speed is limited to 50..2000, so 5000 becomes 2000 and 10 becomes 50.
            Assert.Equal("2000", Status("audio0", "speed"));
            MciPlayer.SetPlaybackSpeed(wav, 10);
            Assert.Equal("50", Status("audio0", "speed"));
        }

        // ===== 外部プログラム =====
        [Fact]
        public void ExecuteStartsProgramsWithTheirQuotingAndFindsThemByName()
        {
            string got = Path.Combine(dir, "args.txt");
            // Writes each argument followed by '|' to a .part file, then renames it, so Until
            // never reads a half-written file.
            string echo = Script("show args.sh", $"printf '%s|' \"$@\" > \"{got}.part\"; mv \"{got}.part\" \"{got}\"");
            Func<string> next = () =>
            {
                Until(() => File.Exists(got));
                string s = File.ReadAllText(got);
                File.Delete(got);
                return s;
            };
            Execute.start(echo, "a b c");
            Assert.Equal("a b c|", next());
            // Quotes group words: "x y" arrives as one argument.
            Execute.start(echo, "\"x y\" z");
            Assert.Equal("x y|z|", next());
            Execute.start2(echo, "a b");
            Assert.Equal("a|b|", next());

            string name = "utilsleep" + Process.GetCurrentProcess().Id;
            // A copy of sleep under a name unique to this process, so check and kill by name find
            // only this one.
            File.Copy("/bin/sleep", Path.Combine(dir, name));
            Process.Start(new ProcessStartInfo("chmod", $"+x \"{Path.Combine(dir, name)}\"") { UseShellExecute = false }).WaitForExit();
            Execute.start(Path.Combine(dir, name), "30");
            // check returns 1 while the named program is running and 0 once it is gone.
            Until(() => Execute.check(name) == 1);
            Execute.kill(name);
            Until(() => Execute.check(name) == 0);
        }

        // ===== ファイル =====
        const string Japanese = "漢字とカタカナ、ひらがなの行です。ABC 123\r\n二行目：全角スペース　と記号「」";
        // ReadTextFile が読むサイト定義ファイルの形
        const string Site = "[source]\r\ncode=Shift_JIS\r\n[area1]\r\n1=text;キーワード;q=;;\r\n2=select;並び順;sort=;;new:新着順,pop:人気順\r\n3=submit;検索;search;;\r\n";

        [Theory]
        [InlineData("utf-8")]
        [InlineData("shift_jis")]
        [InlineData("utf-16")]
        [InlineData("euc-jp")]
        public void ReadTextFileFindsTheJapaneseEncoding(string code)
        {
            string path = Path.Combine(dir, code + ".txt");
            // Encodes the site definition in the given encoding, without a BOM.
            File.WriteAllBytes(path, Encoding.GetEncoding(code).GetBytes(Site));
            Assert.Equal(Site, SetFile.ReadTextFile(path, out Encoding enc));
            // The detected encoding's WebName must equal the lower-case name used to write the
            // file, for example shift_jis.
            Assert.Equal(code, enc.WebName);
        }

        [Theory]
        [InlineData("utf-8")]
        [InlineData("shift_jis")]
        public async Task LargeFilesAreReadWholeInChunksInTheirEncoding(string code)
        {
            string path = Path.Combine(dir, "large.txt");
            // Repeats the Japanese text 3000 times, each copy followed by CRLF.
            string text = string.Concat(Enumerable.Repeat(Japanese + "\r\n", 3000));
            File.WriteAllBytes(path, Encoding.GetEncoding(code).GetBytes(text));
            Assert.Equal(text, SetFile.ReadLargeTextFile(path));
            Assert.Equal(text, await FileLoadEncode.ReadLargeTextFileAsync(path));
        }

        [Fact]
        public void SetFileSavesDeletesAndCopiesFolders()
        {
            string u = Path.Combine(dir, "u.txt"), s = Path.Combine(dir, "s.txt");
            SetFile.utfSave(u, "日本語");
            // utfSave writes no BOM and appends a newline.
            Assert.Equal(new UTF8Encoding(false).GetBytes("日本語" + Environment.NewLine), File.ReadAllBytes(u));
            SetFile.sjisSave(s, "日本語");
            Assert.Equal(Encoding.GetEncoding("shift_jis").GetBytes("日本語" + Environment.NewLine), File.ReadAllBytes(s));
            Assert.Equal("日本語" + Environment.NewLine, SetFile.load(s, "Shift_JIS"));

            File.SetAttributes(u, FileAttributes.ReadOnly);
            // delete also removes a read-only file; the repeated call on a missing file must not
            // throw.
            SetFile.delete(u);
            Assert.False(File.Exists(u));
            SetFile.delete(u);

            string src = Path.Combine(dir, "src"), dest = Path.Combine(dir, "dest");
            Directory.CreateDirectory(Path.Combine(src, "sub", "deeper"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "a");
            File.WriteAllText(Path.Combine(src, "sub", "deeper", "b.txt"), "b");
            File.SetAttributes(Path.Combine(src, "sub", "deeper", "b.txt"), FileAttributes.ReadOnly);
            // Copies the tree recursively, including the read-only file two levels down.
            SetFile.CopyDirectory(src, dest);
            Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "sub", "deeper", "b.txt")));
            File.WriteAllText(Path.Combine(dest, "a.txt"), "old");
            // A second copy overwrites the changed a.txt with the source version.
            SetFile.CopyDirectory(src, dest);
            Assert.Equal("a", File.ReadAllText(Path.Combine(dest, "a.txt")));
            SetFile.DeleteDirectory(dest);
            SetFile.DeleteDirectory(src);
            Assert.False(Directory.Exists(dest) || Directory.Exists(src));
        }

        [Fact]
        public async Task FileRelatedAsyncTwinsWriteAppendCopyAndDelete()
        {
            string f = Path.Combine(dir, "a.txt");
            await FileRelated.WriteFileAsync(f, "最初");
            await FileRelated.WriteFileAsync(f, "上書き");
            await FileRelated.WriteLineFileAsync(f, "追記1");
            await FileRelated.StreamWriterAsync(f, "追記2");
            // WriteFileAsync replaces the file without a newline; the other two append text with a
            // newline.
            Assert.Equal("上書き追記1" + Environment.NewLine + "追記2" + Environment.NewLine, await FileRelated.LoadAsync(f));

            string src = Path.Combine(dir, "src"), dest = Path.Combine(dir, "dest");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.Copy(f, Path.Combine(src, "sub", "a.txt"));
            File.SetAttributes(Path.Combine(src, "sub", "a.txt"), FileAttributes.ReadOnly);
            // The nested copy includes a read-only file, and DeleteDirectoryAsync must still
            // remove the copy.
            await FileRelated.CopyDirectoryAsync(src, dest);
            Assert.Equal(File.ReadAllText(f), File.ReadAllText(Path.Combine(dest, "sub", "a.txt")));
            await FileRelated.DeleteDirectoryAsync(dest);
            Assert.False(Directory.Exists(dest));
        }

        // ===== 解析 =====
        [Fact]
        public void KaisekiCutsNestedTagBlocks()
        {
            string page = "<div class=\"a\"><div class=\"b\">x</div><div class=\"b\">y &amp; z</div></div>\n<p>t</p><div class=\"a\">w</div>";
            // The spec reads opening tag@@text within that tag@@closing tag.
            string tags = "<div@@class=\"a\"@@</div";
            string nl = Environment.NewLine;
            Assert.Equal(new[] { "<div class=\"a\"><div class=\"b\">x</div><div class=\"b\">y & z</div></div>", "<div class=\"a\">w</div>" },
                Kaiseki.GetTags(page, tags));
            Assert.Equal(new[] { "<div class=\"a\"><div class=\"b\">x</div><div class=\"b\">y & z</div></div>",
                "<div class=\"b\">x</div>", "<div class=\"b\">y & z</div>", "<div class=\"a\">w</div>" },
                Kaiseki.GetTags(page, "<div@@class@@</div"));
            // Inside each block, tags and text are broken onto CRLF lines; blocks are joined with
            // Environment.NewLine.
            Assert.Equal("<div class=\"a\">\r\n<div class=\"b\">\r\nx\r\n</div>\r\n<div class=\"b\">\r\ny & z\r\n</div>\r\n</div>" + nl
                + "<div class=\"a\">\r\nw\r\n</div>", Kaiseki.StrTags(page, tags));
            // The index starts at 0, so 1 picks the second class="a" block.
            Assert.Equal("<div class=\"a\">" + nl + "w" + nl + "</div>", Kaiseki.GetTag(page, tags, 1));
            Assert.Equal("<div class=\"b\">" + nl + "y & z" + nl + "</div>", Kaiseki.GetTag(page, "<div@@class@@</div", 2));
            Assert.Equal(2, Kaiseki.getCount(page, tags));
            Assert.Equal(4, Kaiseki.getCount(page, "<div@@class@@</div"));
            // No match gives one empty string, not an empty array.
            Assert.Equal(new[] { "" }, Kaiseki.GetTags(page, "<table@@x@@</table"));
        }

        // ===== ダウンロード =====
        [Fact]
        public async Task DownloadersReadALocalPageWithAndWithoutLineSplitting()
        {
            // The page has CRLF lines, entities and spaces between tags; it is served in
            // Shift_JIS.
            string page = "<html>\r\n<body>\r\n<p class=\"t\">検索&amp;結果 &lt;1&gt;</p>  <a href=\"/x?a=1&amp;b=2\">次へ</a>\r\n</body></html>";
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // Answers every request with the same page until the listener is closed, when
            // GetContext throws and the loop ends.
            var serving = Task.Run(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext c;
                    try { c = server.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    byte[] body = Encoding.GetEncoding("shift_jis").GetBytes(page);
                    c.Response.ContentType = "text/html; charset=Shift_JIS";
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            });
            try
            {
                Program.folder = dir;
                string url = $"http://127.0.0.1:{port}/search";
                // Mode 0 removes line breaks and keeps entities as they are.
                string flat = "<html><body><p class=\"t\">検索&amp;結果 &lt;1&gt;</p>  <a href=\"/x?a=1&amp;b=2\">次へ</a></body></html>";
                // Mode 1 puts each tag and each text run on its own CRLF line, decodes entities
                // and drops the whitespace between tags.
                string split = "<html>\r\n<body>\r\n<p class=\"t\">\r\n検索&結果 <1>\r\n</p>\r\n<a href=\"/x?a=1&b=2\">\r\n次へ\r\n</a>\r\n</body>\r\n</html>\r\n";

                Assert.Equal(flat, WebDownload.html(url, "Shift_JIS", 0));
                Assert.Equal(split, WebDownload.html(url, "Shift_JIS", 1));
                Assert.Equal(flat, WebDownload.get(url, "Shift_JIS", 0));
                // get without a mode gives the split form.
                Assert.Equal(split, WebDownload.get(url, "Shift_JIS"));
                Assert.Equal(flat, WebDownload.GetHtml(url, "Shift_JIS", 0));
                Assert.Equal(split, WebDownload.GetHtml(url, "Shift_JIS", 1));
                // GetHtml must leave no tmp.html in Program.folder.
                Assert.False(File.Exists(Path.Combine(dir, "tmp.html")));
                Assert.Equal(flat, await Downloader.HtmlAsync(url, "Shift_JIS", 0));
                Assert.Equal(split, await Downloader.HtmlAsync(url, "Shift_JIS", 1));
                Assert.Equal(flat, await Downloader.GetHtmlAsync(url, "Shift_JIS", 0));
                Assert.Equal(split, await Downloader.GetHtmlAsync(url, "Shift_JIS", 1));
            }
            finally
            {
                // Closing the listener ends the serving loop; awaiting it surfaces any error
                // raised there.
                server.Close();
                await serving;
            }
        }
    }
}
