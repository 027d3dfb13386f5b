// 例のプログラム: ワークシートのホストの役だけをする。InitPython のあと領域を作り、言語ごとにコードを箱に入れて
// Store で計算し、XML に保存して新しい領域に読み込み、スクリプトが Store に入れたものと読み戻した文字を表示する。
using System;
using System.IO;
using System.Text;
using System.Xml;
using Regions.FastColoredTextBoxNS;
using SMath.Manager;
using SMath.Math;

class Program
{
    static void Main()
    {
        ScriptRegion.ScriptRegion.InitPython();
        var profile = new SessionProfile();
        var context = new FileParsingContext(profile);
        var region = new ScriptRegion.ScriptRegion(profile);
        // Each entry pairs a language with one line that calls store.TraceData. If the code runs,
        // the traces are "C#: 6 * 7 = 42", "VB: 2 ^ 10 = 1024" and "Python: 1, 4, 9, 16".
        var codes = new[]
        {
            Tuple.Create(Language.CS, "store.TraceData(\"C#: 6 * 7 = \" + (6 * 7));"),
            Tuple.Create(Language.VB, "store.TraceData(\"VB: 2 ^ 10 = \" & (2 ^ 10))"),
            Tuple.Create(Language.Python, "store.TraceData('Python: ' + ', '.join(str(i * i) for i in range(1, 5)))"),
        };
        foreach (var code in codes)
        {
            region.Textbox.Language = code.Item1;
            region.Textbox.Text = code.Item2;
            // A new Store on each pass means the printed trace holds only what this pass's code
            // traced, in the order it was called.
            var store = new Store();
            region.OnEvaluation(store);
            Console.WriteLine("{0} store: {1}", code.Item1, string.Join(" | ", store.Trace));

            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // This wrapping element stands in for the element the host opens around a region;
                // ToXml writes inside it.
                writer.WriteStartElement("region");
                region.ToXml(new StorageWriter(new PropertiesWriter(), writer), context);
                writer.WriteEndElement();
            }
            // A second region is used, so the read-back shows only what the XML carried and not
            // state left in the first region.
            var loaded = new ScriptRegion.ScriptRegion(profile);
            using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
            {
                reader.MoveToContent();
                // Arguments are evaluated left to right. PropertiesReader therefore reads the
                // attributes and reader.Name gives "region" before ReadInnerXml moves the reader
                // past the element.
                loaded.FromXml(new StorageReader(new PropertiesReader(reader), reader.Name, reader.ReadInnerXml()), context);
            }
            Console.WriteLine("{0} read back: {1}", loaded.Textbox.Language, loaded.Textbox.Text);
        }
    }
}
