// Plain stand-in for the worksheet host's SMath.Manager.dll (namespaces SMath.Manager and SMath.Drawing).
// It holds only the types and members src/ScriptRegion/ScriptRegion.cs calls, written from those calls:
// the profiles, the XML storage a region reads and writes itself through, and drawing on a System.Drawing Graphics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace SMath.Manager
{
    // ワークシートのセッション（領域はこれから作られる）
    public class SessionProfile
    {
    }

    // ファイルを読み書きしている間の情報
    public class FileParsingContext
    {
        public FileParsingContext(SessionProfile sessionProfile)
        {
            SessionProfile = sessionProfile;
        }

        public SessionProfile SessionProfile { get; private set; }
    }

    public static class GlobalProfile
    {
        // ホストプログラムのフォルダ: このスタンドインの DLL が置かれたフォルダ
        public static string ApplicationPath
        {
            get { return Path.GetDirectoryName(new Uri(typeof(GlobalProfile).Assembly.CodeBase).LocalPath); }
        }

        // ファイルに書く数の小数点と引数の区切り
        public static char DecimalSymbolStandard { get { return '.'; } }
        public static char ArgumentsSeparatorStandard { get { return ','; } }
    }

    // 領域の要素の属性（プロパティ）
    public class PropertiesReader : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _properties = new List<KeyValuePair<string, string>>();

        public PropertiesReader(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do _properties.Add(new KeyValuePair<string, string>(reader.Name, reader.Value));
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }

        public string GetString(string name)
        {
            return _properties.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
        }

        public int GetInt32(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetString(name), out value) ? value : defaultValue;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return _properties.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // 領域が自分を読む所: 要素の属性と中身
    public class StorageReader
    {
        private readonly string _name;
        private readonly string _innerXml;

        public StorageReader(PropertiesReader properties, string name, string innerXml)
        {
            Properties = properties;
            _name = name;
            _innerXml = innerXml;
        }

        public PropertiesReader Properties { get; private set; }

        // 領域の要素の開始タグに置いた XmlReader
        public XmlReader GetXmlReader()
        {
            var reader = XmlReader.Create(new StringReader("<" + _name + ">" + _innerXml + "</" + _name + ">"), new XmlReaderSettings { IgnoreWhitespace = true });
            reader.MoveToContent();
            return reader;
        }
    }

    // 領域の要素の属性（このスタンドインの領域は属性を書かない）
    public class PropertiesWriter
    {
    }

    // 領域が自分を書く所: ホストが開いた要素の中
    public class StorageWriter
    {
        private readonly XmlWriter _writer;

        public StorageWriter(PropertiesWriter properties, XmlWriter writer)
        {
            _writer = writer;
        }

        public XmlWriter GetXmlWriter()
        {
            return _writer;
        }
    }
}

namespace SMath.Drawing
{
    public interface IGraphics
    {
        void DrawRectangle(ColorPen pen, float x, float y, float width, float height);
        void FillRectangle(ColorBrush brush, float x, float y, float width, float height);
        T Unwrap<T>();
    }

    // System.Drawing の Graphics に描く IGraphics
    public class GdiGraphics : IGraphics
    {
        private readonly Graphics _graphics;

        public GdiGraphics(Graphics graphics)
        {
            _graphics = graphics;
        }

        public void DrawRectangle(ColorPen pen, float x, float y, float width, float height)
        {
            using (var p = new Pen(pen.Color)) _graphics.DrawRectangle(p, x, y, width, height);
        }

        public void FillRectangle(ColorBrush brush, float x, float y, float width, float height)
        {
            using (var b = new SolidBrush(brush.Color)) _graphics.FillRectangle(b, x, y, width, height);
        }

        public T Unwrap<T>()
        {
            return (T)(object)_graphics;
        }
    }

    public class ColorPen
    {
        public ColorPen(Color color) { Color = color; }
        public Color Color { get; private set; }
    }

    public class ColorBrush
    {
        public ColorBrush(Color color) { Color = color; }
        public Color Color { get; private set; }
    }

    public class FontInfo
    {
        public FontInfo(string name, float size)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; private set; }
        public float Size { get; private set; }
    }
}
