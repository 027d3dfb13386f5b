// Stand-in for the plug-in maker's Regions library (not served): the base of the parts put inside a region,
// the XmlSerializable attribute and GetPropValue, only what src/ScriptRegion/ScriptRegion.cs calls.
using System;
using SMath.Controls;
using SMath.Manager;

namespace Regions
{
    // 領域の中に置く部品の基底
    public abstract class Control : RegionBase
    {
        protected Control(SessionProfile sessionProfile) : base(sessionProfile)
        {
        }

        protected Control(Control control) : base(control)
        {
            Left = control.Left;
            Top = control.Top;
        }

        // 部品を持つ領域と、その中での位置
        public RegionBase Parent { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get { return Size.Width; } }
        public int Height { get { return Size.Height; } }

        // 持ち主の領域の大きさが変わったとき
        public virtual void OnResize(EventArgs e)
        {
        }
    }

    // ワークシートの XML に書くプロパティの印
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlSerializable : Attribute
    {
    }

    public static class ObjectExtensions
    {
        // "Size.Width" のように点で区切ったプロパティの道筋の値を読む
        public static object GetPropValue(this object obj, string path)
        {
            foreach (string name in path.Split('.'))
            {
                obj = obj.GetType().GetProperty(name).GetValue(obj, null);
            }
            return obj;
        }
    }
}
