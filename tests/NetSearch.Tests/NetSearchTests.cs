/*
 * Runs the NetSearch windows end to end against a local search-site server. SearchSite starts that
 * server once for the test class and puts the stubs folder first on PATH. Each NetSearchTests
 * instance builds a fresh temp folder holding netsearch.ini, the wav files and a sample.ini
 * rewritten to the server's port, then points Program.folder and OPEN_LOG at it. A test is a list
 * of (ready, act) steps given to Drive, which runs MyForm and moves one step forward per timer
 * tick, even while a modal form is blocking. Private fields and handlers are reached through
 * reflection. Results are checked afterward from captured values, the clipboard, the INI files and
 * the lines read by Opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace NetSearch.Tests
{
    // 検索サイトの代役 (stubs/searchsite.py) を空きポートで一度だけ起動し、stubs を PATH の先頭に置く
    public class SearchSite : IDisposable
    {
        /// <summary>
        /// Two levels above the test output folder; the stubs folder is looked up under it.
        /// </summary>
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        public readonly int Port;
        readonly Process server;
        readonly string path = Environment.GetEnvironmentVariable("PATH");

        public SearchSite()
        {
            // Binding to port 0 lets the OS choose a free loopback port. The listener is stopped
            // so the Python script can bind the same number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Repo, "stubs", "searchsite.py")}\" {Port}") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the script writes its first line, so no test starts before that.
            server.StandardOutput.ReadLine();
            // The separator is ':', so the stubs folder comes first on a Unix-style PATH. Programs
            // started by bare name, such as the xdg-open seen in Opened, are found there first.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo, "stubs") + ":" + path);
        }

        public void Dispose()
        {
            // Puts back the PATH value captured when the field was initialized, before the
            // constructor changed it.
            Environment.SetEnvironmentVariable("PATH", path);
            server.Kill();
            server.WaitForExit();
        }
    }

    // NetSearch の仕事: 検索フォーム (Area1→Area2→Area3)、結果一覧 (Result1/Result2)、本文モード、設定
    public class NetSearchTests : IClassFixture<SearchSite>, IDisposable
    {
        readonly SearchSite site;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder. The space
        /// in the name means every path passed to the app and the stubs contains a space.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "netsearch " + Path.GetRandomFileName());
        /// <summary>
        /// Written into netsearch.ini as both browser and chrome1.
        /// </summary>
        readonly string browser = Path.Combine(SearchSite.Repo, "stubs", "browser");
        string Log => Path.Combine(dir, "open.log");
        string Ini => Path.Combine(dir, "source", "sample.ini");

        public NetSearchTests(SearchSite s)
        {
            site = s;
            Directory.CreateDirectory(Path.Combine(dir, "source"));
            Directory.CreateDirectory(Path.Combine(dir, "wav"));
            // Copies each file from the test output's wav folder into the temp folder's wav
            // folder.
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wav")))
                File.Copy(f, Path.Combine(dir, "wav", Path.GetFileName(f)));
            // Only browser and chrome1 are set, both to the stub; every other [setup] entry is
            // empty.
            File.WriteAllText(Path.Combine(dir, "netsearch.ini"), $"[setup]\nbrowser={browser}\nchrome1={browser}\nchrome2=\nedge=\nnetreader=\n");
            // The identity change writes the sample with only its port replaced.
            Site(t => t);
            Program.folder = dir;
            // Opened reads the file named here.
            Environment.SetEnvironmentVariable("OPEN_LOG", Log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OPEN_LOG", null);
            Directory.Delete(dir, true);
        }

        // 見本サイトの定義を、このテストのポートと変更を入れて一時フォルダへ書く
        void Site(Func<string, string> change)
        {
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "source", "sample.ini"));
            File.WriteAllText(Ini, change(text.Replace("127.0.0.1:8765", "127.0.0.1:" + site.Port)));
        }

        /// <summary>
        /// Reads a private instance field by name and casts it to T. A wrong name makes GetField
        /// return null, and the call then throws.
        /// </summary>
        static T F<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        /// <summary>
        /// Exceptions thrown by the target arrive wrapped in TargetInvocationException; Drive
        /// unwraps them through InnerException.
        /// </summary>
        static void Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        /// <summary>
        /// Calls the form's key handler directly with the form as sender, so no real keystroke or
        /// focus is involved. Tests that need a particular control set ActiveControl before calling
        /// it.
        /// </summary>
        static void Key(Form f, Keys k) => Call(f, "FormKeyDown", f, new KeyEventArgs(k));
        /// <summary>
        /// Setup's confirm handler is bt2Event; every other form uses btn1Click. Both are called
        /// with a null sender.
        /// </summary>
        static void Click(Form f) => Call(f, f is Setup ? "bt2Event" : "btn1Click", null, EventArgs.Empty);
        /// <summary>
        /// Returns the last visible, undisposed form of type T in OpenForms order, or null while
        /// there is none.
        /// </summary>
        static T Shown<T>() where T : Form => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && !f.IsDisposed);
        /// <summary>
        /// Selects only item i; -1 or any other index outside the list clears the selection.
        /// </summary>
        static void Pick(ListView lv, int i) { foreach (ListViewItem it in lv.Items) it.Selected = it.Index == i; }
        /// <summary>
        /// Empty while the log file does not exist.
        /// </summary>
        string[] Opened() => File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];

        // 手順 (待つ条件, 操作) を WinForms Timer で順に進める。操作がモーダルで止まっても次の Timer が動く。
        // 最後か失敗か時間切れで、ループを一つずつ抜け、残ったフォームを捨てる。
        static void Drive(params (Func<bool> ready, Action act)[] steps)
        {
            var timers = new List<Timer>();
            var watch = Stopwatch.StartNew();
            int i = 0;
            bool quit = false;
            Exception error = null;
            Action poll = null;
            // The handle is created up front, so Quit still has a window to post to after every
            // form has been disposed.
            var live = new Control();
            live.CreateControl();
            // Each tick schedules the next timer before running its step. So when an act blocks
            // inside a modal dialog's loop, the new timer still fires from that nested loop.
            poll = () =>
            {
                var t = new Timer { Interval = 100 };
                timers.Add(t);
                t.Tick += (s, e) =>
                {
                    t.Stop();
                    poll();
                    // Once quit is set, each later tick ends one message loop, innermost first.
                    // This continues until Application.Run in Drive returns.
                    if (quit) { Quit(live); return; }
                    // The 30-second limit covers all steps together; the message names the step
                    // that was still waiting.
                    if (watch.ElapsedMilliseconds > 30000) { error = new TimeoutException("step " + i); quit = true; return; }
                    // Not ready yet: the timer scheduled above checks again in 100 ms.
                    if (!steps[i].ready()) return;
                    // i and quit are updated before act runs, because act may block in a modal
                    // loop. For example, with three steps, starting the third sets i to 3 and quit
                    // to true.
                    var act = steps[i++].act;
                    quit = i == steps.Length;
                    try { act(); }
                    catch (Exception ex) { error = ex.InnerException ?? ex; quit = true; }
                };
                t.Start();
            };
            var mf = new MyForm();
            // MyForm's loop is the outermost one; polling starts when it is first shown.
            mf.Shown += (s, e) => poll();
            Application.Run(mf);
            foreach (var t in timers) t.Dispose();
            // Disposes any forms still open after the loops have ended.
            foreach (var f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
            live.Dispose();
            if (error != null) throw new Exception("drive failed", error);
            // Fails when Run returned before every step ran, for example when a step closed MyForm
            // early.
            Assert.True(i == steps.Length, "ended at step " + i);
        }

        // 後片付け: 入れ子のモーダルループはフォームを捨てた後も WM_QUIT を待つので (Mono)、生きた窓へ一つずつ送る
        static readonly Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
        /// <summary>
        /// Null when XplatUI or this PostMessage overload is not found; Quit then falls back to
        /// Application.ExitThread.
        /// </summary>
        static readonly MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI")?.GetMethod("PostMessage",
            BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);

        static void Quit(Control live)
        {
            // Each call ends at most one loop; Drive calls it once per tick until the outer Run
            // returns.
            if (post == null) Application.ExitThread();
            else post.Invoke(null, new object[] { live.Handle, Enum.ToObject(msg, 0x12), IntPtr.Zero, IntPtr.Zero });
        }

        /// <summary>
        /// Ready once a visible T exists; act looks the form up again and gets the same last
        /// visible T.
        /// </summary>
        static (Func<bool>, Action) On<T>(Action<T> act) where T : Form => (() => Shown<T>() != null, () => act(Shown<T>()));
        /// <summary>
        /// Always ready. The following On&lt;Area1&gt; steps wait for the search form that bt1Event
        /// opens.
        /// </summary>
        static (Func<bool>, Action) Open => (() => true, () => Shown<MyForm>().bt1Event(null, EventArgs.Empty));
        static (Func<bool>, Action) After(int ms, Action act)
        {
            var w = new Stopwatch();
            // Start on a running Stopwatch has no effect, so the delay counts from the first
            // readiness check, not from when the step was created.
            return (() => { w.Start(); return w.ElapsedMilliseconds > ms; }, act);
        }

        // 検索: 文字コード ([source] code) で送り、Area1→Area2→Area3 で組んだアドレスをコピーでき、結果が並ぶ
        [Theory]
        [InlineData("UTF-8", "1")]
        [InlineData("Shift_JIS", "0")]
        public void SearchIsSentInTheSiteCodeThroughEveryAreaAndListed(string code, string download)
        {
            // Besides the code and download flag, Area2's submit becomes a next button. An area3
            // is appended with a blank &page=1 entry and the search submit.
            Site(t => t.Replace("UTF-8", code).Replace("download=1", "download=" + download)
                .Replace("2=submit;検索;search", "2=submit;次へ;next") + "\n[area3]\n1=blank;&page=1\n2=submit;検索;search\n");
            // Each byte is written as %XX in upper-case hex. For 音声, UTF-8 gives six escapes and
            // Shift_JIS gives four.
            string q = string.Concat(Encoding.GetEncoding(code).GetBytes("音声").Select(b => "%" + b.ToString("X2")));
            string expected = $"http://127.0.0.1:{site.Port}/search?ie={code}&q={q}&sort=title&title=0&num=3&page=1";
            string copied = null;
            Result1 r1 = null;
            Drive(Open,
                On<Area1>(a => { F<TextBox[]>(a, "tb")[0].Text = "音声"; F<ListBox[]>(a, "lb")[0].SelectedIndex = 1; Click(a); }),
                On<Area2>(Click),
                On<Area3>(a => { Key(a, Keys.Control | Keys.Enter); copied = Clipboard.GetText(); Click(a); }),
                On<Result1>(r => r1 = r));
            // ignoreCase lets the percent escapes use either hex case.
            Assert.Equal(expected, copied, ignoreCase: true);
            Assert.Equal(expected, SetData.Param, ignoreCase: true);
            Assert.Equal("「音声」の検索結果 5件中 1-3件目", F<Label>(r1, "ll").Text);
            string[] lines = F<string[]>(r1, "lines");
            // Each entry starts with its title; splitting on space or '&' keeps just that. The
            // fourth entry is the next-page link.
            Assert.Equal(new[] { "MP3への変換", "WAVファイルの基本", "スクリーンリーダーで聞く", "次へ" }, lines.Select(l => l.Split(' ', '&')[0]));
            // Entries end in "&&" and a number; the first result carries 1.
            Assert.EndsWith($"/page/mp3.html?ie={code}&&1", lines[0]);
            Assert.Equal($"次へ&&http://127.0.0.1:{site.Port}/search?ie={code}&q={q}&sort=title&title=0&num=3&page=2&&2", lines[3]);
        }

        // 結果一覧: Ctrl+C でリンクをコピー、Enter でブラウザ、Ctrl+E で本文を contents.txt に、ページ送りで読み直す
        [Fact]
        public void ResultListCopiesOpensSavesTheTextAndPages()
        {
            // With an empty mode, paging reloads this Result1 instead of opening Result2.
            Site(t => t.Replace("mode=next", "mode="));
            string url = null, copied = null, text = null, title = null;
            string[] paged = null;
            Drive(Open,
                On<Area1>(a => { F<TextBox[]>(a, "tb")[0].Text = "sound"; Click(a); }),
                On<Area2>(Click),
                On<Result1>(r =>
                {
                    var lv = F<ListView>(r, "lv");
                    // The second "&&" field of an entry is its link.
                    url = F<string[]>(r, "lines")[0].Split(new[] { "&&" }, StringSplitOptions.None)[1];
                    Key(r, Keys.Control | Keys.C);
                    copied = Clipboard.GetText();
                    Key(r, Keys.Enter);
                    Key(r, Keys.Control | Keys.E);
                    text = File.ReadAllText(Path.Combine(dir, "contents.txt"));
                    // Index 3 is the 次へ entry, so Enter loads the next page into the same form.
                    Pick(lv, 3);
                    Key(r, Keys.Enter);
                    title = F<Label>(r, "ll").Text;
                    paged = F<string[]>(r, "lines");
                }));
            Assert.Equal($"http://127.0.0.1:{site.Port}/page/mp3.html?ie=UTF-8", url);
            Assert.Equal(url, copied);
            // The browser stub logs the Enter open first, then xdg-open logs the saved text.
            Assert.Equal(new[] { "browser " + url, "xdg-open " + dir + "/contents.txt" }, Opened());
            Assert.StartsWith("MP3への変換", text);
            Assert.Contains("ビットレートを上げると音質は良くなりますが", text);
            Assert.DoesNotContain("<", text);
            Assert.Equal("「sound」の検索結果 5件中 4-5件目", title);
            Assert.Equal(3, paged.Length);
            // The second page has two results, plus 前へ as its third entry.
            Assert.StartsWith("前へ&&", paged[2]);
        }

        // 本文モード 1 (読み込むたびに一覧部分を保存して開く) と 2 (Enter の項目だけを保存して開く)
        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void BodyModeSavesThePartAndOpensIt(string mode)
        {
            Site(t => t.Replace("mode=next", "mode=" + mode));
            string[] lines = null;
            Drive(Open,
                On<Area1>(a => { F<TextBox[]>(a, "tb")[0].Text = "sound"; Click(a); }),
                On<Area2>(Click),
                On<Result1>(r => { lines = F<string[]>(r, "lines"); if (mode == "2") { Pick(F<ListView>(r, "lv"), 1); Key(r, Keys.Enter); } }));
            string html = File.ReadAllText(Path.Combine(dir, "contents.html"));
            string[] links = lines.Take(3).Select(l => l.Split(new[] { "&&" }, StringSplitOptions.None)[1]).ToArray();
            // Mode 1 saves all three result links; mode 2 saves only the one chosen with Enter.
            var shown = mode == "1" ? links : new[] { links[1] };
            // Compares the anchors in order, so both their count and their sequence must match.
            Assert.Equal(string.Concat(shown.Select(u => $"<p><a href=\"{u}\">")), string.Concat(System.Text.RegularExpressions.Regex.Matches(html, "<p><a href=\".*?\">").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value)));
            Assert.DoesNotContain("<td", html);
            Assert.Equal(new[] { "browser " + dir + "/contents.html" }, Opened());
        }

        // mode=next ではページ送りが Result2 を開き、その mode 3 は Enter の項目を保存して開く
        [Fact]
        public void NextModeOpensResult2WhoseMode3SavesTheEntry()
        {
            string[] lines = null;
            Drive(Open,
                On<Area1>(a => { F<TextBox[]>(a, "tb")[0].Text = "sound"; Click(a); }),
                On<Area2>(Click),
                On<Result1>(r => { Pick(F<ListView>(r, "lv"), 3); Key(r, Keys.Enter); }),
                On<Result2>(r => { lines = F<string[]>(r, "lines"); Pick(F<ListView>(r, "lv"), 1); Key(r, Keys.Enter); }));
            Assert.Equal(3, lines.Length);
            string url = lines[1].Split(new[] { "&&" }, StringSplitOptions.None)[1];
            string html = File.ReadAllText(Path.Combine(dir, "contents.html"));
            Assert.StartsWith($"<p><a href=\"{url}\">", html);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(html, "<p>"));
            Assert.Equal(new[] { "browser " + dir + "/contents.html" }, Opened());
        }

        // 履歴: 送るたびに先頭へ保存し、↓で一覧、←で選んだ語を入れて先頭へ
        [Fact]
        public void HistoryIsSavedOfferedAndInserted()
        {
            string[] offered = null;
            string inserted = null;
            Drive(Open,
                On<Area1>(a => { F<TextBox[]>(a, "tb")[0].Text = "wav"; Click(a); }),
                On<Area2>(a => Key(a, Keys.Escape)),
                On<Area1>(a => { F<TextBox[]>(a, "tb")[0].Text = "sound"; Click(a); }),
                On<Area2>(a => Key(a, Keys.Escape)),
                On<Area1>(a => { a.ActiveControl = F<TextBox[]>(a, "tb")[0]; Key(a, Keys.Down); }),
                On<Area1History>(h => { var lv = F<ListView>(h, "lv"); offered = lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); Pick(lv, 1); Key(h, Keys.Left); }),
                On<Area1>(a => inserted = F<TextBox[]>(a, "tb")[0].Text));
            // The second send put sound first, so it leads the offered list.
            Assert.Equal(new[] { "sound", "wav" }, offered);
            Assert.Equal("wav", inserted);
            var ini = new IniFile(Ini);
            // Left moved wav to the front, so the file now reads wav, sound and an empty third
            // key.
            Assert.Equal(new[] { "wav", "sound", "" }, new[] { ini["history1", "1"], ini["history1", "2"], ini["history1", "3"] });
        }

        // 害のない誤り: 空の欄は履歴を残さず、履歴がなければ↓は何も開かない。Ctrl+Delete は履歴を消す
        [Fact]
        public void EmptyFieldKeepsNoHistoryAndDownWithoutHistoryOpensNothing()
        {
            // Adds a 除外 text field ahead of 件数, so Area2 has a text box to press Down on.
            Site(t => t.Replace("1=select;件数", "1=text;除外;&not=\n2=select;件数").Replace("2=submit;検索", "3=submit;検索"));
            bool firstOffer = true, cleared = true;
            string[] offered = null;
            Drive(Open,
                On<Area1>(Click),
                On<Area2>(a => { firstOffer = new IniFile(Ini)["history1", "1"] != ""; a.ActiveControl = F<TextBox[]>(a, "tb")[0]; Key(a, Keys.Down); }),
                After(500, () => { firstOffer |= Shown<Area2History>() != null; new IniFile(Ini)["history1", "1"] = "volume"; Key(Shown<Area2>(), Keys.Down); }),
                On<Area2History>(h => { offered = F<ListView>(h, "lv").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); Key(h, Keys.Escape); }),
                On<Area2>(a => { Key(a, Keys.Control | Keys.Delete); cleared = new IniFile(Ini)["history1", "1"] == ""; Key(a, Keys.Down); }),
                After(500, () => cleared &= Shown<Area2History>() == null));
            Assert.False(firstOffer);
            Assert.Equal(new[] { "volume" }, offered);
            Assert.True(cleared);
        }

        // 設定: 見つかったブラウザを選んで決定すると netsearch.ini の browser に保存する
        [Fact]
        public void SetupSavesTheChosenBrowser()
        {
            string[] listed = null;
            // browser is empty and only chrome1 is set, so the list shows 指定なし and chrome.
            File.WriteAllText(Path.Combine(dir, "netsearch.ini"), $"[setup]\nbrowser=\nchrome1={browser}\nchrome2=\nedge=\nnetreader=\n");
            Drive((() => true, () => Shown<MyForm>().bt2Event(null, EventArgs.Empty)),
                On<Setup>(s => { listed = F<ListBox>(s, "lb").Items.Cast<string>().ToArray(); Key(s, Keys.Down); Click(s); }),
                On<MyForm>(m => { }));
            Assert.Equal(new[] { "指定なし", "chrome" }, listed);
            Assert.Equal(browser, new IniFile(Path.Combine(dir, "netsearch.ini"))["setup", "browser"]);
        }

        // 設定: 欄に打ったパスは ← → (キャレット移動) で書き換わらず、そのまま保存する
        [Fact]
        public void SetupKeepsATypedPathWhileTheCaretMoves()
        {
            Drive((() => true, () => Shown<MyForm>().bt2Event(null, EventArgs.Empty)),
                On<Setup>(s => { var tv = F<TextBox>(s, "tv"); s.ActiveControl = tv; tv.Text = "/usr/bin/firefox"; Key(s, Keys.Left); Key(s, Keys.Right); Click(s); }),
                On<MyForm>(m => { }));
            Assert.Equal("/usr/bin/firefox", new IniFile(Path.Combine(dir, "netsearch.ini"))["setup", "browser"]);
        }

        // 次の画面や履歴から戻った画面も、閉じるボタン (Close) で閉じる
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void ScreenComeBackToClosesByTheCloseButton(int way)
        {
            // Way 1 adds an area3, so Escape on Area3 returns to Area2.
            Site(t => t.Replace("2=submit;検索;search", way == 1 ? "2=submit;次へ;next\n[area3]\n1=submit;検索;search" : "2=submit;検索;search"));
            // A history entry, so Down on Area1's field opens Area1History.
            new IniFile(Ini)["history1", "1"] = "wav";
            bool open = true;
            // open stays true unless Close leaves the form hidden.
            Action<Form> close = f => { f.Close(); open = f.Visible; };
            Action<Area1> go = a => { F<TextBox[]>(a, "tb")[0].Text = "sound"; Click(a); };
            // Way 0 returns from history to Area1, way 1 from Area3 to Area2, way 2 from Result2
            // to Result1; each way then closes the form it returned to.
            var steps = new[] {
                new[] { On<Area1>(a => { a.ActiveControl = F<TextBox[]>(a, "tb")[0]; Key(a, Keys.Down); }), On<Area1History>(h => Key(h, Keys.Escape)), On<Area1>(close) },
                new[] { On(go), On<Area2>(Click), On<Area3>(a => Key(a, Keys.Escape)), On<Area2>(close) },
                new[] { On(go), On<Area2>(Click), On<Result1>(r => { Pick(F<ListView>(r, "lv"), 3); Key(r, Keys.Enter); }), On<Result2>(r => Key(r, Keys.Escape)), On<Result1>(close) } }[way];
            Drive(new[] { Open }.Concat(steps).ToArray());
            Assert.False(open);
        }

        // 送信の欄がない画面でも、Ctrl+Enter は組んだアドレスをコピーする
        [Theory]
        [InlineData("4=submit;次へ;next", "")]
        [InlineData("2=submit;検索;search", "&num=3")]
        public void CopyShortcutWorksWithoutASubmitEntry(string submit, string area2)
        {
            Site(t => t.Replace(submit, ""));
            string copied = null;
            Action<Form> copy = f => { Key(f, Keys.Control | Keys.Enter); copied = Clipboard.GetText(); };
            // In the first case Ctrl+Enter is pressed on Area1; in the second, Area1 is sent and
            // Ctrl+Enter is pressed on Area2.
            Action<Area1> area1 = a => { F<TextBox[]>(a, "tb")[0].Text = "sound"; if (area2 == "") copy(a); else Click(a); };
            Drive(area2 == "" ? new[] { Open, On(area1) } : new[] { Open, On(area1), On<Area2>(copy) });
            // &num=3 appears only when Area2 was reached.
            Assert.Equal($"http://127.0.0.1:{site.Port}/search?ie=UTF-8&q=sound&sort=rel&title=0" + area2, copied);
        }

        // Area3: リストやボタンの上の Ctrl+Delete は履歴を消さない
        [Fact]
        public void Area3CtrlDeleteOffATextBoxKeepsTheHistory()
        {
            Site(t => t.Replace("2=submit;検索;search", "2=submit;次へ;next\n[area3]\n1=select;頁;&page=;0;1:1,2:2\n2=submit;検索;search"));
            new IniFile(Ini)["history1", "1"] = "wav";
            Drive(Open, On<Area1>(Click), On<Area2>(Click),
                On<Area3>(a => { foreach (Control c in new Control[] { F<ListBox[]>(a, "lb")[0], F<Button>(a, "btn1") }) { a.ActiveControl = c; Key(a, Keys.Control | Keys.Delete); } }));
            Assert.Equal("wav", new IniFile(Ini)["history1", "1"]);
        }

        // 履歴の一覧で選択を外すと、Enter も ← も何もしない
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HistoryWithNothingSelectedIgnoresEnterAndArrows(bool area2)
        {
            Site(t => t.Replace("1=select;件数", "1=text;除外;&not=\n2=select;件数").Replace("2=submit;検索", "3=submit;検索"));
            new IniFile(Ini)["history1", "1"] = "wav";
            Action<Form> down = f => { f.ActiveControl = F<TextBox[]>(f, "tb")[0]; Key(f, Keys.Down); };
            // Clears the selection so Enter and Left have no item; Escape then returns to the
            // field's form.
            Action<Form> none = h => { Pick(F<ListView>(h, "lv"), -1); Key(h, Keys.Enter); Key(h, Keys.Left); Key(h, Keys.Escape); };
            // There are no asserts: the test passes when Drive reaches the last step, which waits
            // for the field's form to show again.
            Drive(area2 ? new[] { Open, On<Area1>(Click), On<Area2>(down), On<Area2History>(none), On<Area2>(f => { }) }
                : new[] { Open, On<Area1>(down), On<Area1History>(none), On<Area1>(f => { }) });
        }

        // 結果のない一覧 (区切りのない行) で Ctrl+C、Ctrl+E、選択のない Enter は何もしない
        [Fact]
        public void EmptyResultListIgnoresCopySaveAndEnter()
        {
            Drive(Open,
                On<Area1>(a => { F<TextBox[]>(a, "tb")[0].Text = "zzz"; Click(a); }),
                On<Area2>(Click),
                On<Result1>(r => { Key(r, Keys.Control | Keys.C); Key(r, Keys.Control | Keys.E); Pick(F<ListView>(r, "lv"), -1); Key(r, Keys.Enter); }));
            // The query zzz gives a list with no results, so nothing may be logged as opened.
            Assert.Empty(Opened());
        }

        // 本文モード 1: ページに文字として出る script のタグは、保存して開く本文でタグにならない
        [Fact]
        public void EscapedScriptTextIsNoTagInTheSavedBody()
        {
            // Mode 1 with the results block moved to the h1 heading, so the saved body begins with
            // that heading.
            Site(t => t.Replace("mode=next", "mode=1").Replace("<table@@results@@</table", "<h1@@>@@</h1"));
            // Set directly because no MyForm chooses the site here.
            SetData.Source = Ini;
            // Constructing each result form is enough to load the page and write contents.html.
            foreach (Func<Form> open in new Func<Form>[] { () => new Result1(null), () => new Result2(null) })
            {
                // The query is <script></script> percent-encoded.
                SetData.Param = $"http://127.0.0.1:{site.Port}/search?ie=UTF-8&q=%3Cscript%3E%3C%2Fscript%3E";
                // Deleted each pass, so the check sees only this form's write.
                File.Delete(Path.Combine(dir, "contents.html"));
                open().Dispose();
                // The brackets in the heading stay empty, so the escaped script text does not
                // appear as a tag in the saved body.
                Assert.StartsWith("<h1>「」の検索結果", File.ReadAllText(Path.Combine(dir, "contents.html")));
            }
        }
    }
}
