// Plain stand-in for the worksheet host's SMath.Controls.dll: the region base classes and the event data
// that src/ScriptRegion/ScriptRegion.cs overrides and uses, written from its calls. A region holds its size
// and sub-regions, takes keys and mouse, paints on a System.Drawing Graphics and reads and writes its XML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SMath.Drawing;
using SMath.Manager;
using SMath.Math;

namespace SMath.Controls
{
    public enum ElementPosition
    {
        Top,
    }

    public enum MouseButton
    {
        None,
        Left,
    }

    public interface IClipboardManager
    {
    }

    public class MouseEventOptions
    {
        public MouseEventOptions(MouseButton button, int clicks, float x, float y, int delta)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
        }

        public MouseButton Button { get; private set; }
        public int Clicks { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public int Delta { get; private set; }
        public PointF Location { get { return new PointF(X, Y); } }
    }

    public class KeyEventOptions
    {
        public KeyEventOptions(Keys keyCode) { KeyCode = keyCode; }
        public Keys KeyCode { get; private set; }
    }

    public class KeyPressEventOptions
    {
        public KeyPressEventOptions(char keyChar) { KeyChar = keyChar; }
        public char KeyChar { get; private set; }
    }

    public class PaintEventOptions
    {
        public PaintEventOptions(IGraphics graphics, RectangleF clipRectangle)
        {
            Graphics = graphics;
            ClipRectangle = clipRectangle;
        }

        public IGraphics Graphics { get; private set; }
        public RectangleF ClipRectangle { get; private set; }
    }

    // ワークシート上の領域
    public abstract class RegionBase
    {
        private Size _size;

        protected RegionBase(SessionProfile sessionProfile)
        {
            SessionProfile = sessionProfile;
            Font = new FontInfo(FontFamily.GenericMonospace.Name, 10);
            DrawBase = true;
            BackColor = Color.White;
        }

        protected RegionBase(RegionBase region) : this(region.SessionProfile)
        {
            _size = region._size;
            Font = region.Font;
            DescriptionLocation = region.DescriptionLocation;
        }

        public SessionProfile SessionProfile { get; private set; }
        public List<RegionBase> Regions { get; set; }
        public ElementPosition DescriptionLocation { get; set; }
        public FontInfo Font { get; set; }

        // ホストがフォーカスを移すときに設定する
        public bool Focused { get; set; }

        // 下地を BackColor で塗るか、枠を描くか
        public bool DrawBase { get; set; }
        public bool Border { get; set; }
        public Color BackColor { get; set; }

        public virtual Size Size
        {
            get { return _size; }
            set
            {
                _size = value;
                Resize();
            }
        }

        // ワークシートに描き直しを頼む（このスタンドインにはワークシートの画面がない）
        public void Invalidate()
        {
        }

        protected virtual void Resize()
        {
        }

        public abstract RegionBase Clone();
        public virtual bool Copy(IClipboardManager clipboard) { return false; }
        public virtual bool Paste(IClipboardManager clipboard) { return false; }

        public virtual void OnKeyDown(KeyEventOptions e) { }
        public virtual void OnKeyUp(KeyEventOptions e) { }
        public virtual void OnKeyPress(KeyPressEventOptions e) { }
        public virtual void OnMouseDown(MouseEventOptions e) { }
        public virtual void OnMouseMove(MouseEventOptions e) { }
        public virtual void OnMouseUp(MouseEventOptions e) { }
        public virtual bool OnMouseWheel(MouseEventOptions e, int wheelDelta) { return false; }

        public virtual void OnPaint(PaintEventOptions e)
        {
            RectangleF r = e.ClipRectangle;
            if (DrawBase) e.Graphics.FillRectangle(new ColorBrush(BackColor), r.X, r.Y, r.Width, r.Height);
            if (Border) e.Graphics.DrawRectangle(new ColorPen(Color.Black), r.X, r.Y, r.Width - 1, r.Height - 1);
        }

        // ホストが領域の要素を読み書きするときに呼ぶ（位置などホスト自身の分はこのスタンドインにない）
        public virtual void FromXml(StorageReader storage, FileParsingContext parsingContext) { }
        public virtual void ToXml(StorageWriter storage, FileParsingContext parsingContext) { }
    }

    // 計算される領域
    public abstract class RegionEvaluable : RegionBase
    {
        protected RegionEvaluable(SessionProfile sessionProfile) : base(sessionProfile)
        {
            Evaluable = true;
        }

        protected RegionEvaluable(RegionEvaluable region) : base(region)
        {
            Evaluable = region.Evaluable;
        }

        // 計算に加わるか（ホストが切り替える）
        public bool Evaluable { get; set; }

        public abstract void OnEvaluation(Store store);
    }
}
