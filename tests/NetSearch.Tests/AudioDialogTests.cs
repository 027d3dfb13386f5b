/*
 * Exercises NetSearch's audio dialogs on short WAV tracks that sox generates in a temporary folder
 * for each test. Tracks creates the files in work and sets SetData's static folders and selection.
 * Show then runs a dialog on the test thread, presses its button and collects any message boxes;
 * Example instead runs the dialog in the AudioDialogs.exe host and types into it with xdotool.
 * Results are checked by length, peak and frequency through soxi and sox stat, and by the backups
 * under back/N and the labels in undo.txt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NetSearch.Tests
{
    // The audio dialogs run on short tracks made with sox; their tools (tools/ beside the test
    // assembly) hand on to sox/ffmpeg. Results are measured with soxi and sox stat.
    public class AudioDialogTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own random folder, and Dispose removes it together with work
        /// and back.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "audio" + Path.GetRandomFileName());
        string work => Path.Combine(dir, "work");
        string back => Path.Combine(dir, "back");

        public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

        static string Sh(string cmd)
        {
            // The command is passed to sh -c inside double quotes, so its own double quotes are
            // escaped, and 2>&1 merges errors into the output that is returned. Reading to the end
            // before WaitForExit keeps a full pipe from blocking the child; the exit code is
            // ignored.
            var psi = new ProcessStartInfo("sh", "-c \"" + cmd.Replace("\"", "\\\"") + " 2>&1\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                string o = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return o;
            }
        }

        // Tracks named name=synth-effects, made in the work folder and selected.
        string[] Tracks(params string[] specs)
        {
            Directory.CreateDirectory(work);
            // These static fields stay set after the call, and Example reads them back to build
            // its command line.
            SetData.tmpPath = work;
            SetData.tmpBack = back;
            // For example, a.wav=-c 2 @ synth 4 sine 440 runs sox -D -n -r 44100 -b 16 -c 2 with
            // the quoted work/a.wav path in place of @, followed by synth 4 sine 440: a 4 s stereo
            // sine.
            SetData.SelectList = specs.Select(s =>
            {
                string f = Path.Combine(work, s.Split('=')[0]);
                Sh($"sox -D -n -r 44100 -b 16 {s.Split('=')[1].Replace("@", "'" + f + "'")}");
                return f;
            }).ToArray();
            return SetData.SelectList;
        }

        static double Dur(string f) => double.Parse(Sh($"soxi -D '{f}'"));
        // Maximum amplitude of the file, of its part trim "start length", of one channel.
        static double Max(string f, string trim = "", int ch = 0) =>
            double.Parse(Stat($"'{f}' -n" + (ch > 0 ? " remix " + ch : "") + (trim != "" ? " trim " + trim : ""), "Maximum amplitude"));
        /// <summary>
        /// The value is the text after the colon on the first line that starts with key, for
        /// example 0.500000 from a Maximum amplitude line.
        /// </summary>
        static string Stat(string args, string key) =>
            Sh($"sox {args} stat").Split('\n').First(l => l.StartsWith(key)).Split(':')[1].Trim();
        string[] Undo() => File.Exists(Path.Combine(back, "undo.txt")) ? File.ReadAllLines(Path.Combine(back, "undo.txt")) : new string[0];

        // Shows the dialog, lets press() press its button, dismisses every message box (their texts
        // are returned) and closes the dialog if it is still open after the messages or 60 s.
        static List<string> Show(Form form, Action<Form> press, out bool stayedOpen)
        {
            var msgs = new List<string>();
            var clock = Stopwatch.StartNew();
            var idle = Stopwatch.StartNew();
            bool open = false;
            // A WinForms timer, so its ticks run on this thread inside Application.Run, between
            // the dialog's own messages.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Message boxes are found by the type name MessageBoxForm, and their text is read
                // from a non-public field by reflection, falling back to the box's title.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    msgs.Add(box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(box) as string ?? box.Text);
                    box.Close();
                    idle.Restart();
                }
                else if ((msgs.Count > 0 && idle.ElapsedMilliseconds > 1500) || clock.ElapsedMilliseconds > 60000)
                {
                    // Reached 1.5 s after the last message box, or after 60 s in all. If the
                    // dialog closes itself first, FormClosed stops the timer and stayedOpen stays
                    // false.
                    timer.Stop();
                    open = !form.IsDisposed && form.Visible;
                    if (open) form.Close();
                }
            };
            // BeginInvoke queues press behind Shown, so the button is pressed from the running
            // message loop with the dialog already on screen.
            form.Shown += (s, e) => { timer.Start(); form.BeginInvoke(new Action(() => press(form))); };
            form.FormClosed += (s, e) => timer.Stop();
            // Mono's own context sends awaits back to the first UI thread; the dialog's come back here.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            System.Threading.SynchronizationContext.SetSynchronizationContext(new ThreadContext());
            Application.Run(form);
            timer.Dispose();
            stayedOpen = open;
            return msgs;
        }

        static void Press(Form f, string button, params string[] values)
        {
            var boxes = f.Controls.OfType<TextBox>().ToArray();
            // Values go into text boxes in Controls order; null keeps that box's default, and any
            // boxes past the given values are left untouched.
            for (int i = 0; i < values.Length; i++)
                if (values[i] != null) boxes[i].Text = values[i];
            f.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        [Fact]
        public void DeleteWav1And2CutHeadAndTailOfEachTrack()
        {
            var t = Tracks("a.wav=-c 2 @ synth 4 sine 440", "b.wav=-c 1 @ synth 4 sine 660");
            Show(new DeleteWav1(), f => Press(f, "実行", "1.5"), out _);
            Assert.All(t, f => Assert.Equal(2.5, Dur(f), 2));
            Assert.Equal(4.0, Dur(Path.Combine(back, "1", "a.wav")), 2);
            // DeleteWav2 given 1.0 leaves 1.0 s of each 2.5 s track, and its backup, back/2, holds
            // the state after the first cut.
            Show(new DeleteWav2(), f => Press(f, "実行", "1.0"), out _);
            Assert.All(t, f => Assert.Equal(1.0, Dur(f), 2));
            Assert.Equal(2.5, Dur(Path.Combine(back, "2", "b.wav")), 2);
            Assert.Equal(new[] { "先頭から削除を元に戻す(&U)\tCtrl + Z", "末尾を削除を元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        [Fact]
        public void TrimWavFormRefusesAnEmptyRangeAndAMissingFfmpeg()
        {
            var t = Tracks("a.wav=-c 2 @ synth 4 sine 440", "b.wav=-c 1 @ synth 4 sine 660");
            // Equal start and end positions are refused, and the dialog stays open.
            var msgs = Show(new TrimWavForm(), f => Press(f, "実行", "2.0", "2.0"), out bool open);
            Assert.Equal(new[] { "再生位置1は再生位置2より前である必要があります。" }, msgs);
            Assert.True(open);
            // This dialog looks for tools/ beside Application.StartupPath, the test host's folder
            // here, where there is no ffmpeg.exe (the cut itself is run through the example).
            msgs = Show(new TrimWavForm(), f => Press(f, "実行", "1.0", "2.5"), out open);
            Assert.Equal(new[] { "ffmpeg.exe が tools フォルダに存在しません。" }, msgs);
            Assert.True(open);
            Assert.False(Directory.Exists(back));
            Assert.All(t, f => Assert.Equal(4.0, Dur(f), 2));
        }

        [Fact]
        public void InsertSilentInsertsSilenceAtThePosition()
        {
            var t = Tracks("a.wav=-c 2 @ synth 2 sine 440", "b.wav=-c 1 @ synth 2 sine 660");
            Show(new InsertSilent(), f => Press(f, "実行", "1.0", "2.0"), out _);
            Assert.All(t, f => Assert.Equal(4.0, Dur(f), 2));
            // trim 1.0 2.0 covers 1–3 s, the inserted silence; trim 3.0 1.0 covers 3–4 s, where
            // the tone's second half now sits after the 2 s shift.
            Assert.All(t, f => Assert.Equal(0.0, Max(f, "1.0 2.0")));
            Assert.All(t, f => Assert.True(Max(f, "3.0 1.0") > 0.5));
            Assert.Equal(2.0, Dur(Path.Combine(back, "1", "a.wav")), 2);
            Assert.Equal(new[] { "無音を挿入を元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        [Fact]
        public void VoiceAdjustSetsThePercentOfTheLevel()
        {
            var t = Tracks("a.wav=-c 2 @ synth 2 sine 440 gain -6", "b.wav=-c 1 @ synth 2 sine 660 gain -6");
            Show(new VoiceAdjust(), f => Press(f, "実行", "50"), out _);
            // gain -6 puts the sine's peak near 0.5; 50 percent leaves 0.25, while b's backup
            // still has 0.5.
            Assert.All(t, f => Assert.Equal(0.25, Max(f), 2));
            Assert.Equal(0.5, Max(Path.Combine(back, "1", "b.wav")), 2);
            Assert.Equal(new[] { "音量調節を元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        static double Freq(string f) => double.Parse(Stat($"'{f}' -n", "Rough   frequency"));

        [Fact]
        public void SpeedFormChangesTheSpeedKeepingThePitch()
        {
            var t = Tracks("a.wav=-c 1 @ synth 4 sine 440", "b.wav=-c 1 @ synth 4 sine 660");
            Show(new SpeedForm(), f => Press(f, "実行", "2.0"), out _);
            // Speed 2.0 halves 4 s to 2 s, and frequencies still near 440 and 660 Hz show the
            // pitch is unchanged.
            Assert.All(t, f => Assert.Equal(2.0, Dur(f), 1));
            Assert.InRange(Freq(t[0]), 430, 450);
            Assert.InRange(Freq(t[1]), 645, 675);
            Assert.Equal(new[] { "スピード変更を元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        [Fact]
        public void PitchFormChangesThePitchKeepingTheSpeed()
        {
            var t = Tracks("a.wav=-c 1 @ synth 4 sine 440", "b.wav=-c 1 @ synth 4 sine 330");
            Show(new PitchForm(), f => Press(f, "実行", "12"), out _);
            Assert.All(t, f => Assert.Equal(4.0, Dur(f), 2));
            // A value of 12 doubles each frequency while the length stays 4 s: 440 Hz lands in
            // 860–900 and 330 Hz in 645–675.
            Assert.InRange(Freq(t[0]), 860, 900);
            Assert.InRange(Freq(t[1]), 645, 675);
            Assert.Equal(new[] { "pitch変更を元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        // Runs body with tools/ffmpeg.exe moved away (and the shell script standIn in its place, if given).
        static void WithoutFfmpeg(Action body, string standIn = null)
        {
            string ff = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "ffmpeg.exe");
            // The real ffmpeg waits as ffmpeg.exe.away. The finally block deletes whatever stands
            // at ff first, because File.Move fails onto an existing file, and File.Delete does
            // nothing when the file is absent.
            File.Move(ff, ff + ".away");
            if (standIn != null) { File.WriteAllText(ff, "#!/bin/sh\n" + standIn); Sh($"chmod +x '{ff}'"); }
            try { body(); } finally { File.Delete(ff); File.Move(ff + ".away", ff); }
        }

        // Gives the track a comment of 2000 lines, which ffmpeg's log shows line by line (well over a pipe's 64 KB).
        static void Comment(string f) => Sh($"ffmpeg -v error -i '{f}' -metadata comment=\"$(seq 2000)\" -c copy '{f}.wav' && mv '{f}.wav' '{f}'");

        static void InGerman(Action body)
        {
            var c = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, as in 1,0, and the finally block restores the
            // thread's previous culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { body(); } finally { System.Threading.Thread.CurrentThread.CurrentCulture = c; }
        }

        // Runs the dialog in the example host (TrimWavForm finds tools/ beside the running exe only; a dialog
        // that hangs is ended with it), focuses its first box named by the pattern box and types keys; true if
        // it closed within 60 s.
        static bool Example(string dialog, string box, string keys)
        {
            // The arguments are the dialog name, the work and back folders and the bare file names
            // of the selection; the working folder is the test assembly's, where tools/ sits.
            var psi = new ProcessStartInfo("mono", $"AudioDialogs.exe {dialog} \"{SetData.tmpPath}\" \"{SetData.tmpBack}\" " + string.Join(" ", SetData.SelectList.Select(Path.GetFileName)))
            { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            using (var p = Process.Start(psi))
            {
                // xdotool waits up to 60 s for a visible window matching box, takes the lowest
                // window id, focuses it, waits a second and types keys 100 ms apart. A tab in keys
                // moves the focus on, and the closing space presses the focused button.
                Sh($"w=$(timeout 60 xdotool search --sync --onlyvisible --name '{box}' | sort -n | head -1) && xdotool windowfocus --sync $w sleep 1 type --delay 100 '{keys}'");
                if (!p.WaitForExit(60000)) { p.Kill(); return false; }
                return true;
            }
        }

        [Fact]
        public void PanFormPansATrackWithALongComment()
        {
            var t = Tracks("a.wav=-c 1 @ synth 2 sine 660 gain -6");
            Comment(t[0]);
            Assert.True(Example("PanForm", "^50$", "0\t "));
            // Channel 1 has a peak above 0.3 (gain -6 gives about 0.5) and channel 2 is silent, so
            // the track was panned fully left.
            Assert.True(Max(t[0], "", 1) > 0.3);
            Assert.Equal(0.0, Max(t[0], "", 2));
        }

        [Fact]
        public void TrimWavFormCutsA24BitTrackAndOneWithALongComment()
        {
            var t = Tracks("a.wav=-b 24 -c 2 @ synth 10 sine 440 gain -6", "b.wav=-c 1 @ synth 10 sine 660 gain -6");
            Comment(t[1]);
            // 2.5 and 4.0 go into the two position boxes, and the space presses the button that
            // has focus after them.
            Assert.True(Example("TrimWavForm", "^0\\.0$", "2.5\t4.0\t "));
            // 0–2.5 s and 4.0–10 s remain, each track in its own format.
            Assert.All(t, f => Assert.Equal(8.5, Dur(f), 1));
            // Peaks stay near the 0.5 set by gain -6, so the cut does not rescale the audio.
            Assert.All(t, f => Assert.InRange(Max(f), 0.45, 0.55));
            Assert.Equal("24", Sh($"soxi -b '{t[0]}'").Trim());
        }

        [Fact]
        public void PanAndDistortionOverdriveFormWorkUnderACommaCulture()
        {
            var t = Tracks("a.wav=-c 2 @ synth 2 sine 440 gain -6", "b.wav=-c 1 @ synth 2 sine 660 gain -6");
            // Each dialog gets a single track, so the pan's backup is back/1 and the distortion's
            // is back/2, where b.wav is still the original.
            SetData.SelectList = new[] { t[0] };
            InGerman(() => Show(new PanForm(), f => Press(f, "実行", "50"), out _));
            // The middle keeps half the level on each side.
            Assert.All(new[] { 1, 2 }, ch => Assert.Equal(0.25, Max(t[0], "", ch), 2));
            SetData.SelectList = new[] { t[1] };
            object mix = null;
            InGerman(() => Show(new DistortionOverdriveForm(), f =>
            {
                var boxes = f.Controls.OfType<ComboBox>().ToArray();
                // The mix box's default item is read before it is changed; under de-DE it has to
                // read 1,0.
                mix = boxes[1].SelectedItem;
                boxes[0].SelectedItem = "4";
                boxes[1].SelectedIndex = 0;
                f.Controls.OfType<Button>().First(b => b.Text == "実行").PerformClick();
            }, out _));
            Assert.Equal("1,0", mix);
            // -m with -v -1 mixes the output with the inverted backup, so the peak of the mix
            // measures how far the two differ; above 0.03 means the track was changed.
            Assert.True(double.Parse(Stat($"-m '{t[1]}' -v -1 '{Path.Combine(back, "2", "b.wav")}' -n", "Maximum amplitude")) > 0.03);
        }

        [Fact]
        public void SilenceTrimFormKeepsTheTrackWhenFfmpegFailsMidway()
        {
            var t = Tracks("a.wav=-c 1 @ synth 1 sine 440 pad 1 1");
            var msgs = new List<string>();
            // As on a full disk: the output gets the head of the track, then ffmpeg fails.
            WithoutFfmpeg(() => msgs = Show(new SilenceTrimForm(), f => Press(f, "実行"), out _), "for a; do :; done; head -c 1000 \"$3\" > \"$a\"; exit 1");
            // The track matches its backup byte for byte, and work holds only a.wav, so the
            // partial output neither replaced the track nor stayed behind.
            Assert.Equal(File.ReadAllBytes(Path.Combine(back, "1", "a.wav")), File.ReadAllBytes(t[0]));
            Assert.Equal(new[] { "a.wav" }, Directory.GetFiles(work).Select(Path.GetFileName));
            Assert.Contains("終了コード 1", Assert.Single(msgs));
        }

        [Fact]
        public void ChorusFormAddsTheEchoesOrStopsWithoutFfmpeg()
        {
            // 0.2 s of tone followed by 1.8 s of silence, 2 s in all, so 0.65–0.75 s is silent
            // before the effect.
            var t = Tracks("a.wav=-c 2 @ synth 0.2 sine 440 pad 0 1.8", "b.wav=-c 1 @ synth 0.2 sine 660 pad 0 1.8");
            bool open = true;
            WithoutFfmpeg(() => Assert.Equal(new[] { "ffmpeg.exe が見つかりません。" }, Show(new ChorusForm(), f => Press(f, "実行"), out open)));
            // Unlike a refusal of bad values, a missing ffmpeg leaves the dialog closed, and no
            // backup was made.
            Assert.False(open);
            Assert.False(Directory.Exists(back));
            Assert.All(t, f => Assert.Equal(0.0, Max(f, "0.65 0.1")));
            Show(new ChorusForm(), f => Press(f, "実行"), out _);
            // The taps at 100, 300 and 600 ms repeat the 0.2 s tone in the silence after it.
            Assert.All(t, f => Assert.True(Max(f, "0.65 0.1") > 0.1));
            // aecho lengthens each track by its longest delay.
            Assert.All(t, f => Assert.Equal(2.6, Dur(f), 2));
            Assert.Equal(new[] { "a.wav", "b.wav" }, Directory.GetFiles(work).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "chorusなどeffectを元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        [Fact]
        public void PanFormPansAndRefusesBadValuesOrAMissingFfmpeg()
        {
            var t = Tracks("a.wav=-c 2 @ synth 2 sine 440 gain -6", "b.wav=-c 1 @ synth 2 sine 660 gain -6");
            // An out-of-range number and text that is not a number both get the same range
            // message, with the dialog left open.
            foreach (string bad in new[] { "101", "abc" })
            {
                Assert.Equal(new[] { "パンの値は 0 から 100 の間で指定してください。" }, Show(new PanForm(), f => Press(f, "実行", bad), out bool open));
                Assert.True(open);
            }
            WithoutFfmpeg(() => Assert.Equal(new[] { "ffmpeg.exe が見つかりません。" }, Show(new PanForm(), f => Press(f, "実行", "0"), out _)));
            Assert.False(Directory.Exists(back));
            Assert.Equal("1", Sh($"soxi -c '{t[1]}'").Trim());
            Show(new PanForm(), f => Press(f, "実行", "0"), out _);
            // 0 is the left end: both tracks are stereo with the sound on the left only.
            Assert.All(t, f => Assert.Equal("2", Sh($"soxi -c '{f}'").Trim()));
            Assert.All(t, f => Assert.True(Max(f, "", 1) > 0.3));
            Assert.All(t, f => Assert.Equal(0.0, Max(f, "", 2)));
            Assert.Equal(new[] { "a.wav", "b.wav" }, Directory.GetFiles(work).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "panの変更を元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        [Fact]
        public void SilenceTrimFormTrimsBothEndsAndRefusesOutOfRange()
        {
            // a is 1 s of tone between two 1 s silences; b has 1.5 s of silence before it and 0.5
            // s after. Both are 3 s long.
            var t = Tracks("a.wav=-c 2 @ synth 1 sine 440 pad 1 1", "b.wav=-c 1 @ synth 1 sine 660 pad 1.5 0.5");
            Assert.Equal(new[] { "開始閾値は -100 から 0 の間で指定してください。" }, Show(new SilenceTrimForm(), f => Press(f, "実行", "-101"), out bool open));
            Assert.True(open);
            Assert.False(Directory.Exists(back));
            Show(new SilenceTrimForm(), f => Press(f, "実行"), out _);
            // Lengths of 1.0–1.25 s, and a peak above 0.5 within the first 0.15 s, show that both
            // ends were cut down to the tone.
            Assert.All(t, f => Assert.InRange(Dur(f), 1.0, 1.25));
            Assert.All(t, f => Assert.True(Max(f, "0 0.15") > 0.5));
            Assert.Equal(3.0, Dur(Path.Combine(back, "1", "a.wav")), 2);
            Assert.Equal(new[] { "無音を削除を元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        [Fact]
        public void DistortionOverdriveFormCrushesEachTrack()
        {
            var t = Tracks("a.wav=-c 2 @ synth 2 sine 440 gain -6", "b.wav=-c 1 @ synth 2 sine 660 gain -6");
            Show(new DistortionOverdriveForm(), f =>
            {
                var boxes = f.Controls.OfType<ComboBox>().ToArray();
                boxes[0].SelectedItem = "4";
                boxes[1].SelectedItem = "0.0";
                f.Controls.OfType<Button>().First(b => b.Text == "実行").PerformClick();
            }, out _);
            // Four bits with no original mixed in leave a clear difference from the backed-up original.
            Assert.All(t, f => Assert.True(Max(f) > 0.3 && double.Parse(Stat($"-m '{f}' -v -1 '{Path.Combine(back, "1", Path.GetFileName(f))}' -n", "Maximum amplitude")) > 0.03));
            Assert.All(t, f => Assert.Equal(2.0, Dur(f), 2));
            Assert.Equal(new[] { "リストーション/オーバードライブを元に戻す(&U)\tCtrl + Z" }, Undo());
        }

        [Fact]
        public void EditFormShowsTheHelpTextOfItsKey()
        {
            string text = null;
            // The help text is read before 閉じる is pressed, and a false stayedOpen shows the dialog
            // closed itself.
            Show(new EditForm("help15"), f => { text = f.Controls.OfType<TextBox>().First().Text; Press(f, "閉じる"); }, out bool open);
            Assert.StartsWith("スピード調整\r\n再生スピードを変更します。\r\n0.5から、2.0までです。", text);
            Assert.False(open);
        }
    }

    /// <summary>
    /// Runs callbacks on the thread that built it, the one that runs Application.Run in Show, by
    /// way of a hidden control's BeginInvoke or Invoke.
    /// </summary>
    sealed class ThreadContext : System.Threading.SynchronizationContext
    {
        readonly Control control = new Control();
        public ThreadContext() { control.CreateControl(); }
        public override void Post(System.Threading.SendOrPostCallback d, object state) => control.BeginInvoke(d, new[] { state });
        public override void Send(System.Threading.SendOrPostCallback d, object state) => control.Invoke(d, new[] { state });
    }
}
