/*
 * Drives ScriptRegion directly, without a host window. The tests cover evaluation into a Store in
 * C#, VB and Python, an XML round trip through a region element, the older attribute format,
 * resizing with the mouse holders, painting, key and mouse forwarding to the code box, and Clone.
 * Every region and parsing context uses one shared SessionProfile. Mouse coordinates are relative
 * to the region, and the default region size is taken as 300x200.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Regions.FastColoredTextBoxNS;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;
using SMath.Math;
using Xunit;

namespace ScriptRegion.Tests
{
    public class ScriptRegionTests
    {
        static readonly SessionProfile Profile = new SessionProfile();

        /// <summary>
        /// Sets the language before the text; the default gives an empty C# region.
        /// </summary>
        static ScriptRegion NewRegion(Language language = Language.CS, string text = "")
        {
            var region = new ScriptRegion(Profile);
            region.Textbox.Language = language;
            region.Textbox.Text = text;
            return region;
        }

        // ホストと同じく <region> の中に書き、その要素から読む
        static string Save(ScriptRegion region)
        {
            var xml = new StringBuilder();
            // Without the declaration, the string holds just the region element that Load reads
            // back.
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("region");
                region.ToXml(new StorageWriter(new PropertiesWriter(), writer), new FileParsingContext(Profile));
                writer.WriteEndElement();
            }
            return xml.ToString();
        }

        static ScriptRegion Load(string xml)
        {
            var region = new ScriptRegion(Profile);
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                // Arguments are evaluated left to right, so the PropertiesReader and the name are
                // taken while the reader is still on the element, before ReadInnerXml moves it
                // past.
                region.FromXml(new StorageReader(new PropertiesReader(reader), reader.Name, reader.ReadInnerXml()), new FileParsingContext(Profile));
            }
            return region;
        }

        static MouseEventOptions Mouse(float x, float y) { return new MouseEventOptions(MouseButton.Left, 1, x, y, 0); }

        [Theory]
        [InlineData(Language.CS, "store.TraceData(\"cs \" + (6 * 7));", "cs 42")]
        [InlineData(Language.VB, "store.TraceData(\"vb \" & (6 * 7))", "vb 42")]
        [InlineData(Language.Python, "store.TraceData('py ' + str(6 * 7))", "py 42")]
        [InlineData(Language.VB, "store.TraceData(notDeclared)", "BC30451")]
        public void EvaluationWritesToStore(Language language, string code, string expected)
        {
            // Called before every row, including the C# and VB rows.
            ScriptRegion.InitPython();
            var store = new Store();
            NewRegion(language, code).OnEvaluation(store);
            // Assert.Single requires exactly one trace entry. In the VB error row, the compiler's
            // undeclared-name code BC30451 is expected in that entry rather than an exception.
            Assert.Contains(expected, Assert.Single(store.Trace));
        }

        [Fact]
        public void SavedRegionLoadsBack()
        {
            var region = NewRegion(Language.Python, "a = 1\nb = 2");
            region.Size = new Size(420, 150);
            region.ShowBorder = false;

            var loaded = Load(Save(region));

            Assert.Equal("a = 1\nb = 2", loaded.Textbox.Text);
            Assert.Equal(Language.Python, loaded.Textbox.Language);
            Assert.False(loaded.ShowBorder);
            Assert.Equal(new Size(420, 150), loaded.Size);
            // The code box follows the region's size after loading.
            Assert.Equal(new Size(420, 150), loaded.Textbox.Size);
        }

        [Fact]
        public void OlderFormatWithLanguageLoads()
        {
            // The older format stores the text as Base64 of UTF-16 bytes.
            string text = Convert.ToBase64String(Encoding.Unicode.GetBytes("Dim x = 1"));
            var loaded = Load("<region width=\"350\" height=\"20\" language=\"VB\" autoindent=\"true\" linenumbers=\"true\" fontsize=\"12.5\"><text>" + text + "</text><input /></region>");

            Assert.Equal("Dim x = 1", loaded.Textbox.Text);
            Assert.Equal(Language.VB, loaded.Textbox.Language);
            Assert.True(loaded.Textbox.AutoIndent);
            Assert.True(loaded.Textbox.ShowLineNumbers);
            Assert.Equal(12.5f, loaded.Textbox.Font.Size);
            // A height of 20 is saved in the XML, but the region loads at 40, the minimum height;
            // the width of 350 is kept.
            Assert.Equal(new Size(350, 40), loaded.Size);
            Assert.Equal(new Size(350, 40), loaded.Textbox.Size);
        }

        // 300x200 の領域の三つの持ち手（下、右、右下）を引く。引きすぎると Size の最小 200x40 で止まる
        [Theory]
        [InlineData(145, 189, 300, 230, 300, 40)]
        [InlineData(289, 95, 340, 200, 200, 200)]
        [InlineData(289, 189, 340, 230, 200, 40)]
        public void HoldersResize(float x, float y, int width, int height, int minWidth, int minHeight)
        {
            var region = NewRegion();
            // Row one grabs the bottom holder, so a +40,+30 drag changes only the height (200 to
            // 230). The right holder changes only the width (300 to 340), and the corner changes
            // both.
            region.OnMouseDown(Mouse(x, y));
            region.OnMouseMove(Mouse(x + 40, y + 30));
            Assert.Equal(new Size(width, height), region.Size);
            // Dragging far back clamps only the dimensions that the grabbed holder controls, so
            // the bottom holder ends at 300x40.
            region.OnMouseMove(Mouse(x - 1000, y - 1000));
            region.OnMouseUp(Mouse(x - 1000, y - 1000));
            Assert.Equal(new Size(minWidth, minHeight), region.Size);
            Assert.Equal(region.Size, region.Textbox.Size);
        }

        // 領域を (10,10) に描く: 枠は左の辺、持ち手は三つの中ほど
        [Theory]
        [InlineData(true, false, true, true)]
        [InlineData(false, true, true, false)]
        [InlineData(false, false, false, false)]
        public void PaintsFrameAndHolders(bool focused, bool showBorder, bool frame, bool holders)
        {
            var region = NewRegion();
            region.Focused = focused;
            region.ShowBorder = showBorder;
            using (var bitmap = new Bitmap(320, 220))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    region.OnPaint(new PaintEventOptions(new GdiGraphics(g), new RectangleF(10, 10, 300, 200)));
                }
                // The colors are compared by ARGB because Color equality also compares the
                // named-color state, which GetPixel results lack.
                Func<int, int, bool> black = (px, py) => bitmap.GetPixel(px, py).ToArgb() == Color.Black.ToArgb();
                Assert.Equal(frame, black(10, 60));
                // These are the midpoints of the bottom, right and bottom-right holders inside the
                // rectangle from (10,10) to (310,210). Holders appear only when the region has
                // focus.
                Assert.Equal(new[] { holders, holders, holders }, new[] { black(159, 207), black(307, 109), black(307, 207) });
            }
        }

        [Fact]
        public void KeysAndMouseReachTheCodeBox()
        {
            var region = NewRegion(Language.CS, "ab");
            // With the caret at the start, 'x' goes before 'a'. Right then steps past 'a', so 'y'
            // lands between 'a' and 'b'.
            region.Textbox.GoHome();
            region.OnKeyPress(new KeyPressEventOptions('x'));
            region.OnKeyDown(new KeyEventOptions(Keys.Right));
            region.OnKeyUp(new KeyEventOptions(Keys.Right));
            region.OnKeyPress(new KeyPressEventOptions('y'));
            Assert.Equal("xayb", region.Textbox.Text);

            // 行の右の空きをクリックすると行末へ
            region.OnMouseDown(Mouse(250, 3));
            region.OnMouseUp(Mouse(250, 3));
            region.OnKeyPress(new KeyPressEventOptions('z'));
            Assert.Equal("xaybz", region.Textbox.Text);
        }

        [Fact]
        public void CloneKeepsSizeBorderAndText()
        {
            var region = NewRegion(Language.VB, "Dim y = 2");
            region.Size = new Size(350, 120);
            region.ShowBorder = false;

            var clone = (ScriptRegion)region.Clone();

            Assert.Equal(new Size(350, 120), clone.Size);
            Assert.False(clone.ShowBorder);
            Assert.Equal("Dim y = 2", clone.Textbox.Text);
            // The clone owns its own code box, so edits to one region do not reach the other.
            Assert.NotSame(region.Textbox, clone.Textbox);
        }
    }
}
