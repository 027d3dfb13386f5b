// Plain stand-in for the worksheet host's SMath.Math.Numeric.dll: the Store a region is evaluated with
// (src/ScriptRegion/ScriptRegion.cs OnEvaluation), and the namespace SMath.Math.Numeric its scripts import.
using System.Collections.Generic;

namespace SMath.Math
{
    // 計算の記憶域: TraceData に渡されたものを渡された順に保つ
    public class Store
    {
        public List<string> Trace { get; } = new List<string>();

        public void TraceData(string text)
        {
            Trace.Add(text);
        }
    }
}

namespace SMath.Math.Numeric
{
    // スクリプトが import / using する名前空間（名前空間は公開の型があって初めてアセンブリに現れる）
    public static class Placeholder
    {
    }
}
