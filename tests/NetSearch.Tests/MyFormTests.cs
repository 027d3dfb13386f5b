using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms tests share Application.OpenForms, the clipboard and the tools folder: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetSearch.Tests
{
    public class MyFormTests
    {
        // The main window lists source/*.ini; back from 設定, Return on the list opens the chosen site's
        // Area1 with it as SetData.Source, and after Area1's キャンセル the window takes Escape again and closes.
        [Fact]
        public void ChosenSiteOpensItsSearchFormAfterSetupAndEscapeCloses()
        {
            string dir = Path.Combine(Path.GetTempPath(), "myform" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "source"));
            File.WriteAllText(Path.Combine(dir, "source", "b.ini"), "[area1]\n1=text;word;q=;;\n");
            File.WriteAllText(Path.Combine(dir, "source", "a.ini"), "[area1]\n1=text;word;q=;;\n");
            Program.folder = dir;
            string seen = null;
            bool started = false;
            var form = new MyForm();
            var timer = new Timer { Interval = 200 };
            var limit = DateTime.Now.AddSeconds(30);
            timer.Tick += (s, e) =>
            {
                var setup = Application.OpenForms.OfType<Setup>().FirstOrDefault();
                var area = Application.OpenForms.OfType<Area1>().FirstOrDefault();
                if (setup != null)
                    setup.back();
                else if (area != null)
                {
                    seen = SetData.Source;
                    area.Controls.OfType<Button>().First(b => b.Text == "キャンセル").PerformClick();
                }
                else if (seen != null || DateTime.Now > limit)
                {
                    timer.Stop();
                    typeof(MyForm).GetMethod("FormKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(form, new object[] { form, new KeyEventArgs(Keys.Escape) });
                }
            };
            form.Shown += (s, e) =>
            {
                if (started) return;
                started = true;
                timer.Start();
                // Tab, Tab, Space: 設定 has the focus when Setup opens.
                var settings = form.Controls.OfType<Button>().First(b => b.Text == "設定");
                form.ActiveControl = settings;
                settings.PerformClick();
                typeof(MyForm).GetMethod("FormKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { form, new KeyEventArgs(Keys.Return) });
            };
            Application.Run(form);
            Assert.Equal(Path.Combine(dir, "source", "a.ini"), seen);
            Assert.True(form.IsDisposed);
            Directory.Delete(dir, true);
        }
    }
}
