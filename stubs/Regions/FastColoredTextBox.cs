// Stand-in for the plug-in maker's code box (Regions.FastColoredTextBoxNS, not served): a small working
// box that holds the code text, edits it from key presses and mouse clicks, paints it, and reads and writes
// itself as an element of the worksheet XML. Only what src/ScriptRegion/ScriptRegion.cs calls.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using SMath.Controls;
using SMath.Manager;

namespace Regions.FastColoredTextBoxNS
{
    public enum Language
    {
        CS,
        VB,
        Python,
    }

    public class FastColoredTextBox : Control
    {
        private string _text = "";
        private int _caret;     // 文字列の中のカーソル位置

        public FastColoredTextBox(SessionProfile sessionProfile) : base(sessionProfile)
        {
        }

        private FastColoredTextBox(FastColoredTextBox box) : base(box)
        {
            _text = box._text;
            Language = box.Language;
            AutoIndent = box.AutoIndent;
            ShowLineNumbers = box.ShowLineNumbers;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? "";
                _caret = Math.Min(_caret, _text.Length);
            }
        }

        public Language Language { get; set; }
        public bool AutoIndent { get; set; }
        public bool ShowLineNumbers { get; set; }

        // カーソルを先頭へ
        public void GoHome()
        {
            _caret = 0;
        }

        public override RegionBase Clone()
        {
            return new FastColoredTextBox(this);
        }

        #region Keys and mouse
        public override void OnKeyPress(KeyPressEventOptions e)
        {
            char c = e.KeyChar;
            if (c == '\b')
            {
                if (_caret == 0) return;
                _text = _text.Remove(--_caret, 1);
            }
            else if (c == '\r' || c == '\n')
            {
                // 改行: AutoIndent なら今の行の字下げを次の行にも付ける
                string line = _text.Substring(LineStart(_caret));
                string indent = AutoIndent ? new string(line.TakeWhile(ch => ch == ' ' || ch == '\t').ToArray()) : "";
                Insert("\n" + indent);
            }
            else if (!char.IsControl(c))
            {
                Insert(c.ToString());
            }
        }

        public override void OnKeyDown(KeyEventOptions e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left: if (_caret > 0) _caret--; break;
                case Keys.Right: if (_caret < _text.Length) _caret++; break;
                case Keys.Delete: if (_caret < _text.Length) _text = _text.Remove(_caret, 1); break;
            }
        }

        // クリックした行と桁へカーソルを移す
        public override void OnMouseDown(MouseEventOptions e)
        {
            using (var font = new System.Drawing.Font(Font.Name, Font.Size))
            {
                SizeF cell = Cell(font);
                string[] lines = _text.Split('\n');
                int line = Math.Max(0, Math.Min(lines.Length - 1, (int)(e.Y / cell.Height)));
                int column = (int)Math.Round((e.X - Gutter(cell)) / cell.Width);
                column = Math.Max(0, Math.Min(lines[line].TrimEnd('\r').Length, column));
                _caret = lines.Take(line).Sum(l => l.Length + 1) + column;
            }
        }

        private void Insert(string s)
        {
            _text = _text.Insert(_caret, s);
            _caret += s.Length;
        }

        private int LineStart(int index)
        {
            return index == 0 ? 0 : _text.LastIndexOf('\n', index - 1) + 1;
        }
        #endregion

        #region Paint
        public override void OnPaint(PaintEventOptions e)
        {
            Graphics g = e.Graphics.Unwrap<Graphics>();
            RectangleF r = e.ClipRectangle;
            g.FillRectangle(Brushes.White, r);
            using (var font = new System.Drawing.Font(Font.Name, Font.Size))
            {
                SizeF cell = Cell(font);
                string[] lines = _text.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    float y = r.Y + i * cell.Height;
                    if (ShowLineNumbers) g.DrawString((i + 1).ToString(), font, Brushes.Gray, r.X, y, StringFormat.GenericTypographic);
                    g.DrawString(lines[i].TrimEnd('\r'), font, Brushes.Black, r.X + Gutter(cell), y, StringFormat.GenericTypographic);
                }
            }
        }

        // 1 字の幅と 1 行の高さ
        private static SizeF Cell(System.Drawing.Font font)
        {
            using (var bitmap = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bitmap))
            {
                return new SizeF(g.MeasureString("M", font, PointF.Empty, StringFormat.GenericTypographic).Width, font.GetHeight(g));
            }
        }

        // 行番号の欄の幅
        private float Gutter(SizeF cell)
        {
            return ShowLineNumbers ? cell.Width * 4 : 0;
        }
        #endregion

        #region Load/Save
        // <FastColoredTextBox language=".." autoindent=".." linenumbers="..">コード</FastColoredTextBox>
        public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
        {
            XmlWriter writer = storage.GetXmlWriter();
            writer.WriteStartElement(GetType().Name);
            writer.WriteAttributeString("language", Language.ToString());
            writer.WriteAttributeString("autoindent", AutoIndent.ToString());
            writer.WriteAttributeString("linenumbers", ShowLineNumbers.ToString());
            writer.WriteString(_text);
            writer.WriteEndElement();
        }

        public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
        {
            Language language;
            if (Enum.TryParse(storage.Properties.GetString("language"), out language)) Language = language;
            AutoIndent = storage.Properties.GetBoolean("autoindent", false);
            ShowLineNumbers = storage.Properties.GetBoolean("linenumbers", false);
            Text = storage.GetXmlReader().ReadElementContentAsString();
        }
        #endregion
    }
}
