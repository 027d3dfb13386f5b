/*
 * Drives Form1 end to end: each form is built on its own STA thread by OnUiThread, given URLs
 * through the clipboard or its boxes and buttons, and watched with Until, which pumps messages
 * while it polls the disk. MediaServer serves WAV files on a loopback port. It logs each requested
 * path in Paths and counts unfinished slow responses in Open, so a test can tell what was fetched,
 * in what order, and whether it stopped. The constructor and Dispose reset the youtube folder and
 * DownVideo.xml around each test, and SetSavesChoiceAndNextStartLoadsIt relies on that file
 * surviving between its two forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DownVideo.Tests
{
    // テストのたびに exe の横 (テストホストのフォルダ) の youtube/ と DownVideo.xml を消し、yt-dlp.exe を置いて、後で片付ける。
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Every path the tests check lies under Application.StartupPath, while the yt-dlp.exe that
        /// is copied here comes from AppDomain.BaseDirectory.
        /// </summary>
        readonly string home = Application.StartupPath;
        readonly string youtube;
        readonly string xml;
        readonly string ytdlp;
        /// <summary>
        /// xUnit builds a new instance for each test, so Paths starts empty, except across the two
        /// passes of the cancel test, which clears it itself.
        /// </summary>
        readonly MediaServer server = new MediaServer();

        public Form1Tests()
        {
            youtube = Path.Combine(home, "youtube");
            xml = Path.Combine(home, "DownVideo.xml");
            ytdlp = Path.Combine(home, "yt-dlp.exe");
            // Clean runs before anything else, so leftovers from a run that never reached Dispose
            // cannot make a File.Exists check pass early.
            Clean();
            // Overwrite is on, so a copy left by an interrupted run does not make File.Copy throw.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "yt-dlp.exe"), ytdlp, true);
        }

        public void Dispose()
        {
            server.Dispose();
            Clean();
            File.Delete(ytdlp);
        }

        void Clean()
        {
            if (Directory.Exists(youtube)) Directory.Delete(youtube, true);
            File.Delete(xml);
        }

        [Fact]
        public void CopiedUrlIsDownloadedIntoYoutube()
        {
            OnUiThread(form =>
            {
                Clipboard.SetText(server.Url("a.wav"));
                Assert.True(Until(() => File.Exists(Path.Combine(youtube, "a.wav"))));
            });
        }

        [Fact]
        public void ClipboardWithoutAddressIsIgnoredAndLastAddressWins()
        {
            OnUiThread(form =>
            {
                Clipboard.SetText("no address here");
                // A condition that is never true turns Until into a plain two-second message pump,
                // giving the form time to react before the test checks that it did not.
                Until(() => false, 2);
                Assert.Equal("", Box(form, 0).Text);
                Assert.Empty(server.Paths);

                Clipboard.SetText("see " + server.Url("a.wav") + " " + server.Url("b.wav"));
                Assert.True(Until(() => File.Exists(Path.Combine(youtube, "b.wav"))));
                // Only the last address in the copied text is fetched; a.wav was never requested
                // even though it comes first.
                Assert.DoesNotContain("/a.wav", server.Paths);
            });
        }

        [Fact]
        public void ExecButtonDownloadsBoxUrlIntoChosenFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "downvideo" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                OnUiThread(form =>
                {
                    form.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                    Box(form, 1).Text = dir;
                    Box(form, 0).Text = server.Url("c.wav");
                    Button(form, "実行").PerformClick();
                    Assert.True(Until(() => File.Exists(Path.Combine(dir, "c.wav"))));
                    Assert.False(Directory.Exists(youtube));
                });
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void TwoCopiedUrlsDownloadOneAfterTheOther()
        {
            OnUiThread(form =>
            {
                Clipboard.SetText(server.Url("a.wav"));
                // Waiting until the box shows a's URL ensures the form has taken the first
                // clipboard change before the second one replaces it.
                Assert.True(Until(() => Box(form, 0).Text == server.Url("a.wav")));
                Clipboard.SetText(server.Url("b.wav"));
                Assert.True(Until(() => File.Exists(Path.Combine(youtube, "a.wav")) && File.Exists(Path.Combine(youtube, "b.wav"))));
                // b は a の取得がすべて終わってから要求される。
                Assert.True(server.Paths.IndexOf("/b.wav") > server.Paths.LastIndexOf("/a.wav"));
            });
        }

        [Fact]
        public void CancelAndEscStopDownloadAndClearQueue()
        {
            // Both ways of stopping run through the same scenario: clicking キャンセル, or handing
            // PreProcessMessage a keyboard message carrying Keys.Escape that was built with
            // Message.Create.
            var stops = new Action<Form>[]
            {
                form => Button(form, "キャンセル").PerformClick(),
                form => { var m = Message.Create(form.Handle, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero); form.PreProcessMessage(ref m); },
            };
            foreach (var stop in stops)
            {
                // Each pass starts from an empty folder and an empty request list, because the
                // constructor's reset runs only once for both passes.
                Clean();
                server.Paths.Clear();
                OnUiThread(form =>
                {
                    Clipboard.SetText(server.Url("slow.wav"));
                    // A file in youtube means the slow download is under way; at 1000 bytes per
                    // 100 ms its 600044 bytes take about 60 s, so it is still running when the
                    // test acts.
                    Assert.True(Until(() => Directory.Exists(youtube) && Directory.GetFiles(youtube).Length > 0));
                    Box(form, 0).Text = server.Url("b.wav");
                    Button(form, "実行").PerformClick();
                    stop(form);
                    // yt-dlp が止まれば遅い応答はすべて書けなくなって終わる。待ち行列の b は取りに来ない。
                    Assert.True(Until(() => server.Open == 0, 10));
                    // Two more seconds give a b that is still queued the chance to be requested,
                    // so its absence from Paths means something.
                    Until(() => false, 2);
                    Assert.DoesNotContain("/b.wav", server.Paths);
                });
            }
        }

        [Fact]
        public void SetSavesChoiceAndNextStartLoadsIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "downvideo-set");
            OnUiThread(form =>
            {
                form.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                Box(form, 1).Text = dir;
                Button(form, "設定").PerformClick();
            });
            // The first form is closed and its thread has ended, so the fresh Form1 below can only
            // learn the choice from DownVideo.xml.
            Assert.True(File.Exists(xml));
            OnUiThread(form =>
            {
                Assert.Equal(1, form.Controls.OfType<ListBox>().Single().SelectedIndex);
                Assert.Equal(dir, Box(form, 1).Text);
                Assert.True(Box(form, 1).Visible);
            });
        }

        [Fact]
        public void BadListPosInXmlKeepsDefaults()
        {
            // ListPos 5 is outside the list, and the test expects SaveFolder to be dropped along
            // with it rather than loaded on its own.
            File.WriteAllText(xml, "<DownVideo><ListPos>5</ListPos><SaveFolder>/x</SaveFolder></DownVideo>");
            OnUiThread(form =>
            {
                Assert.Equal(0, form.Controls.OfType<ListBox>().Single().SelectedIndex);
                Assert.Equal("", Box(form, 1).Text);
            });
        }

        static TextBox Box(Form form, int n) => form.Controls.OfType<TextBox>().ElementAt(n);

        /// <summary>
        /// Single throws when no button, or more than one, carries the text, so a renamed button
        /// fails the test at the lookup.
        /// </summary>
        static Button Button(Form form, string text) => form.Controls.OfType<Button>().Single(b => b.Text == text);

        /// <summary>
        /// Polls every 20 ms, pumping this thread's messages first so the form, its timers and
        /// callbacks posted to ThreadContext keep running. It returns true at the first success and
        /// false once the seconds have passed; a seconds value of 0 or less returns false without
        /// checking.
        /// </summary>
        static bool Until(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (done()) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        // フォームごとに自分のスレッドで動かす (スレッドが終われば前のフォームのクリップボード監視も止まる)。
        // Mono の WindowsFormsSynchronizationContext は最初のスレッドにしか戻らないので、await はこのスレッドに戻す。
        // 開いたメッセージボックスは閉じる。
        static void OnUiThread(Action<Form> body)
        {
            // Set on the form thread and rethrown after Join, so a failed assertion inside body
            // fails the test with its original stack trace.
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                // AutoInstall has to be off before the first control is created; otherwise
                // creating that control would install WinForms' own context over ThreadContext.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new ThreadContext());
                var closer = new System.Windows.Forms.Timer { Interval = 200 };
                // The list is copied first because closing a form changes Application.OpenForms
                // while it is being enumerated.
                closer.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList()) f.Close(); };
                closer.Start();
                // Replaces the clipboard with text that holds no address before Form1 exists, so a
                // URL from an earlier test is not there when the form starts.
                Clipboard.SetText("-");
                var form = new Form1();
                try
                {
                    form.Show();
                    Until(() => false, 1);
                    body(form);
                }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                closer.Stop();
                form.Close();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            error?.Throw();
        }
    }

    /// <summary>
    /// Runs callbacks on the thread that constructed it: CreateControl gives the hidden control its
    /// handle there, and BeginInvoke or Invoke run the callback when that thread next pumps
    /// messages. Post returns at once; Send waits.
    /// </summary>
    sealed class ThreadContext : SynchronizationContext
    {
        readonly Control control = new Control();
        public ThreadContext() { control.CreateControl(); }
        public override void Post(SendOrPostCallback d, object state) => control.BeginInvoke(d, new[] { state });
        public override void Send(SendOrPostCallback d, object state) => control.Invoke(d, new[] { state });
    }

    // 127.0.0.1 の空きポートで WAV を返すだけの HTTP サーバ。名前に slow があれば 1 KB ずつ 0.1 秒おきに送る。
    sealed class MediaServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Paths = new List<string>();
        /// <summary>
        /// The number of slow bodies still being written, changed only through Interlocked; it
        /// returns to 0 once each slow client is gone or finished.
        /// </summary>
        public int Open;

        public MediaServer()
        {
            listener.Start();
            new Thread(() =>
            {
                // One background thread per connection; the loop ends when Dispose stops the
                // listener and AcceptTcpClient throws a SocketException.
                try { while (true) { var c = listener.AcceptTcpClient(); new Thread(() => Answer(c)) { IsBackground = true }.Start(); } }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        public string Url(string name) => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/" + name;

        void Answer(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // The request line is method, target and version separated by spaces, so
                // request[0] is for example GET and request[1] is /a.wav.
                string[] request = reader.ReadLine().Split(' ');
                while (reader.ReadLine() != "") { }
                lock (Paths) Paths.Add(request[1]);
                bool slow = request[1].Contains("slow");
                byte[] body = Wav(slow ? 600000 : 16000);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: audio/wav\r\nContent-Length: " + body.Length + "\r\n\r\n");
                stream.Write(head, 0, head.Length);
                // HEAD gets the same headers, including the full length, but no body, and it has
                // already been recorded in Paths.
                if (request[0] == "HEAD") return;
                if (!slow) { stream.Write(body, 0, body.Length); return; }
                Interlocked.Increment(ref Open);
                // 600044 bytes in 1000-byte writes makes 601 writes 100 ms apart, about 60 s; once
                // the client closes, a write throws IOException and the loop stops early.
                try { for (int i = 0; i < body.Length; i += 1000) { stream.Write(body, i, Math.Min(1000, body.Length - i)); Thread.Sleep(100); } }
                catch (IOException) { }
                finally { Interlocked.Decrement(ref Open); }
            }
        }

        // 8 kHz 8 bit モノラルの無音。
        static byte[] Wav(int n)
        {
            // The RIFF size 36 + n counts everything after the first 8 bytes. The fmt chunk is 16
            // bytes (PCM, 1 channel, 8000 Hz, 8000 bytes per second, 1-byte blocks, 8 bits) and
            // the data chunk holds n zero bytes. For example, n = 16000 gives a 16044-byte file
            // lasting 2 s.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n); w.Write(new byte[n]);
            return ms.ToArray();
        }

        public void Dispose() => listener.Stop();
    }
}
