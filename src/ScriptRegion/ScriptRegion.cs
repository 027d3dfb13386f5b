/*
 * Hosts a worksheet region that holds a code editor and runs the editor's text as C#, VB or Python
 * when the worksheet evaluates. The region keeps a list of child regions, normally one
 * FastColoredTextBox at index 0. It passes keyboard, mouse, resize and paint events to each child
 * that derives from Regions.Control, moving mouse points into that child's frame. A mouse press on
 * one of three square handles starts a resize, which later moves apply and the release ends.
 * Saving writes every XmlSerializable property through reflection, recursing into nested
 * properties, and loading reads them back the same way, or through a second, attribute-based
 * layout when a "language" property is present; Python evaluation also needs InitPython to have
 * created the shared engine first.
 */
using SMath.Controls;
using SMath.Manager;
using SMath.Drawing;
using SMath.Math;
using Microsoft.Scripting.Hosting;
using Tech.CodeGeneration;
using Regions;
using Regions.FastColoredTextBoxNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using IronPython.Hosting;
using System.Xml;
using System.IO;
using Microsoft.Scripting;

namespace ScriptRegion
{
    public class ScriptRegion : RegionEvaluable
    {

        #region Construct
        /// <summary>
        /// Builds a fresh region with one editor child parented to this region, so Textbox finds it
        /// at index 0; the Size setter's clamp leaves 300x200 unchanged.
        /// </summary>
        public ScriptRegion(SessionProfile sessionProfile)
            : base(sessionProfile)
        {
            // Must run before the editor is added, because Initialize replaces Regions with a new
            // empty list.
            Initialize();
            global::Regions.Control textbox = new FastColoredTextBox(SessionProfile);
            textbox.Parent = this;
            this.Regions.Add(textbox);
            this.Size = new Size(300, 200);
        }

        /// <summary>
        /// Copy constructor used by Clone: the new region gets its own child list filled with
        /// clones of the source's children, so edits to one copy's editor do not show in the other.
        /// </summary>
        public ScriptRegion(ScriptRegion region) : base(region)
        {
            Initialize();

            _showBorder = region.ShowBorder;
            this.DescriptionLocation = region.DescriptionLocation;

            if (region.Regions != null)
            {
                foreach (RegionBase r in region.Regions)
                {
                    this.Regions.Add(r.Clone());
                }
            }
            // Copies the size last so the 200x40 minimum in the Size setter applies to the copied
            // value as well.
            this.Size = new Size(region.Size.Width, region.Size.Height);
        }

        /// <summary>
        /// Resets the border, resize state, description position and child list to their starting
        /// values; both constructors call it before filling in their own data.
        /// </summary>
        private void Initialize()
        {
            _showBorder = true;
            _resizeDirection = EnumResizeDirection.None;
            this.DescriptionLocation = ElementPosition.Top;
            this.Regions = new List<RegionBase>();
        }

        #endregion

        #region BaseClass

        /// <summary>
        /// Returns a deep copy through the copy constructor, including cloned child regions.
        /// </summary>
        public override RegionBase Clone()
        {
            return new ScriptRegion(this);
        }

        public override bool Copy(IClipboardManager clipboard)
        {
            return true;
        }

        public override bool Paste(IClipboardManager clipboard)
        {
            return true;
        }
        #endregion

        #region Movement and Resizing

        /// <summary>
        /// True between a left-button press on a resize handle and the matching release; while set,
        /// mouse events are not passed to the children.
        /// </summary>
        private bool _resizeInitiated;
        private bool _showBorder;

        /// <summary>
        /// Side length in pixels of each square resize handle and of the marker drawn when the
        /// region is not evaluable.
        /// </summary>
        private const int HOLDER_SIZE = 6;

        /// <summary>
        /// Chosen by DoMouseDown from the index of the handle that was hit, and read by DoMouseMove
        /// to decide which dimensions change.
        /// </summary>
        private EnumResizeDirection _resizeDirection;
        /// <summary>
        /// Mouse position at the previous resize step; each move resizes by the distance from this
        /// point and then stores the new one.
        /// </summary>
        private PointF _lastPoint;

        /// <summary>
        /// Works out the three handle squares for a rectangle: index 0 centred on the bottom edge,
        /// index 1 centred on the right edge, index 2 in the bottom-right corner; DoMouseDown
        /// depends on this index order.
        /// </summary>
        private RectangleF[] CalculateHolders(RectangleF rect)
        {
            RectangleF[] result = new RectangleF[3];
            // Works with the last pixel column and row (size minus 1), so the handles sit flush
            // against the edge that DrawFrame draws.
            float rw = rect.Width - 1;
            float rh = rect.Height - 1;
            Size HolderSize = new Size(HOLDER_SIZE, HOLDER_SIZE);

            // Bottom - ns
            float x = rect.X + ((rw - HOLDER_SIZE) / 2);
            // For a 0,0,300,200 rectangle, rw is 299 and rh is 199, so this handle sits at x
            // 146.5, y 194.
            float y = rect.Y + rh - HOLDER_SIZE + 1;
            result[0] = new RectangleF(new PointF(x, y), HolderSize);

            // Right - ew
            x = rect.X + rw - HOLDER_SIZE + 1;
            // With the same rectangle this gives x 294, y 96.5.
            y = rect.Y + ((rh - HOLDER_SIZE) / 2);
            result[1] = new RectangleF(new PointF(x, y), HolderSize);

            // Bottom Right - nwse 
            x = rect.X + rw - HOLDER_SIZE + 1;
            // With the same rectangle this gives x 294, y 194, the shared corner of the two edges.
            y = rect.Y + rh - HOLDER_SIZE + 1;
            result[2] = new RectangleF(new PointF(x, y), HolderSize);

            return result;
        }

        /// <summary>
        /// Shrinks the rectangle by one pixel in each direction before drawing, so the right and
        /// bottom lines fall inside the area rather than just past it.
        /// </summary>
        private void DrawFrame(IGraphics g, RectangleF rect)
        {
            rect.Width--;
            rect.Height--;
            g.DrawRectangle(new ColorPen(Color.Black), rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Fills each handle square in black; DoPaint calls it only while the region has focus.
        /// </summary>
        private void DrawHolders(IGraphics g, RectangleF rect)
        {
            RectangleF[] rects = CalculateHolders(rect);
            foreach (RectangleF r in rects)
            {
                g.FillRectangle(new ColorBrush(Color.Black), r.X, r.Y, r.Width, r.Height);
            }
        }

        private enum EnumResizeDirection
        {
            None,
            UpDown,     // ns 
            LeftRight,  // ew
            Both        // nwse
        }

        /// <summary>
        /// Starts a resize when the press lands inside a handle, testing handles worked out from
        /// the region size less 8 on each axis; a press outside every handle leaves the resize
        /// state unchanged.
        /// </summary>
        private void DoMouseDown(MouseEventOptions e)
        {
            RectangleF[] rects = CalculateHolders(new RectangleF(0, 0, this.Size.Width - 8, this.Size.Height - 8));

            for (int i = 0; i < rects.Length; i++)
            {
                if (rects[i].Contains(new PointF(e.X, e.Y)))
                {
                    _resizeInitiated = true;
                    _lastPoint = e.Location;

                    // Handle index 0 (bottom) changes height only, 1 (right) width only and 2
                    // (corner) both.
                    if (i == 0) _resizeDirection = EnumResizeDirection.UpDown;
                    else if (i == 1) _resizeDirection = EnumResizeDirection.LeftRight;
                    else if (i == 2) _resizeDirection = EnumResizeDirection.Both;

                    return;
                }
            }
        }

        /// <summary>
        /// Applies the pointer's movement since the last step to the size while the left button is
        /// held during a resize.
        /// </summary>
        private void DoMouseMove(MouseEventOptions e)
        {
            if (e.Button == MouseButton.Left && _resizeInitiated)
            {
                // The deltas are previous minus current, so subtracting them grows the size when
                // the pointer moves right or down: last X 100 and current X 110 give dw -10, and
                // the width grows by 10.
                int dw = (int)(_lastPoint.X - e.X);
                int dh = (int)(_lastPoint.Y - e.Y);
                switch (_resizeDirection)
                {
                    case EnumResizeDirection.UpDown:
                        this.Size = new Size(this.Size.Width, this.Size.Height - dh);
                        break;
                    case EnumResizeDirection.LeftRight:
                        this.Size = new Size(this.Size.Width - dw, this.Size.Height);
                        break;
                    case EnumResizeDirection.Both:
                        this.Size = new Size(this.Size.Width - dw, this.Size.Height - dh);
                        break;
                }
                // Stores the current point so the next move adds only its own difference and does
                // not repeat earlier movement.
                _lastPoint = e.Location;
            }
        }

        /// <summary>
        /// Ends a resize on left-button release and repaints, which takes down the resize state set
        /// by DoMouseDown.
        /// </summary>
        private void DoMouseUp(MouseEventOptions e)
        {
            if (e.Button == MouseButton.Left && _resizeInitiated)
            {
                _lastPoint = new PointF(-1, -1);
                _resizeInitiated = false;
                Invalidate();
            }
        }
        #endregion

        #region Paint
        /// <summary>
        /// Paints the region's own decorations after the children: a frame and handles while
        /// focused, otherwise a frame only when ShowBorder is set.
        /// </summary>
        private void DoPaint(IGraphics g, RectangleF rect)
        {
            if (Focused)
            {
                DrawFrame(g, rect);
                DrawHolders(g, rect);
            }
            else
            {
                if (_showBorder) DrawFrame(g, rect);
            }

            // A non-evaluable region gets a filled HOLDER_SIZE square in its top-right corner.
            if (!Evaluable)
            {
                float x = rect.Left + rect.Size.Width - HOLDER_SIZE;
                float y = rect.Top;
                g.FillRectangle(new ColorBrush(Color.Black), x, y, HOLDER_SIZE, HOLDER_SIZE);
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Reads one property element from the reader into result, choosing among three cases: a
        /// child-region list, an object with readable and writable properties, or a single value
        /// read with a TypeConverter.
        /// </summary>
        private void DeserializeProperty(XmlReader reader, FileParsingContext parsingContext, PropertyInfo info, ref object result, ref string path)
        {
            Type type = info.PropertyType;

            // Child list case: the existing list is cleared and rebuilt from the XML; only
            // elements named after FastColoredTextBox become children, and any other element is
            // skipped.
            if (type == typeof(List<RegionBase>))
            {
                List<RegionBase> list = result as List<RegionBase>;
                list.Clear();
                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    string name = reader.Name;
                    // Reads until the end tag with the same name as the start element, so reading
                    // stops at the close of this property and no sibling content is consumed.
                    while (reader.Read())
                    {
                        reader.MoveToContent();

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == typeof(FastColoredTextBox).Name)
                            {
                                global::Regions.Control item = new FastColoredTextBox(parsingContext.SessionProfile);
                                item.Parent = this;
                                var box = item as FastColoredTextBox;
                                // The editor parses its own inner XML, and ReadInnerXml moves the
                                // reader past that element.
                                box.FromXml(new StorageReader(new PropertiesReader(reader), reader.Name, reader.ReadInnerXml()), parsingContext);
                                // Moves the new editor's caret to the start of its text after
                                // loading.
                                box.GoHome();
                                list.Add(box);
                            }
                        }

                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (reader.Name.Equals(name)) break;
                        }

                    }
                    return;
                }
            }

            else
            {
                // For class types, only properties that carry at least one custom attribute are
                // kept; for value types such as Size, every readable and writable property is
                // kept.
                var props = type.GetProperties().Where(p =>
                {
                    if (type.IsClass) if (!p.GetCustomAttributes(false).Any()) return false;
                    return p.CanRead && p.CanWrite;
                }).ToList();
                if (props.Any())
                {
                    reader.MoveToElement();
                    if (!reader.IsEmptyElement)
                    {
                        string name = reader.Name;
                        while (reader.Read())
                        {
                            reader.MoveToContent();

                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // A nested element that matches a kept property is read by
                                // recursing with a dotted path, for example "Size.Width", starting
                                // from the current value that GetPropValue returns for that path.
                                if (props.Select(p => p.Name).Contains(reader.Name))
                                {
                                    var childInfo = props.Find(p => p.Name == reader.Name);
                                    var reference = path + "." + childInfo.Name;
                                    try
                                    {
                                        object value = this.GetPropValue(reference);
                                        DeserializeProperty(reader, parsingContext, childInfo, ref value, ref reference);
                                        // The child value is written back into result; for a boxed
                                        // struct this updates the boxed copy that the caller then
                                        // assigns to its own parent.
                                        childInfo.SetValue(result, value, null);
                                    }
                                    catch { }
                                }
                            }

                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (reader.Name.Equals(name)) break;
                            }
                        }
                        return;
                    }
                }
                else 
                {
                    // Culture with no name is the invariant culture; only its decimal separator is
                    // replaced with the program's standard symbol, so numbers read the same
                    // whatever the machine's locale.
                    CultureInfo standardCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = GlobalProfile.DecimalSymbolStandard.ToString() } };
                    TypeConverter converter = TypeDescriptor.GetConverter(type);
                    result = converter.ConvertFromString(null, standardCulture, reader.ReadString());
                }
            }
        }

        /// <summary>
        /// Writes one property as an element named after it: a child list as each child's own XML,
        /// an object as one nested element per kept property, and anything else as converter text.
        /// </summary>
        private void SerializeProperty(XmlWriter writer, FileParsingContext parsingContext, PropertyInfo info, ref string path)
        {
            writer.WriteStartElement(info.Name);

            try
            {
                // The value is looked up by dotted path from this region, so the path must match
                // the nesting that the recursion below builds.
                var result = this.GetPropValue(path);
                var type = result.GetType();
                if (type == typeof(List<RegionBase>))
                {
                    foreach (RegionBase item in result as List<RegionBase>)
                    {
                        item.ToXml(new StorageWriter(new PropertiesWriter(), writer), parsingContext);
                    }
                    return;
                }

                // Uses the same property filter as DeserializeProperty, so reading and writing see
                // the same set of nested properties.
                var props = result.GetType().GetProperties().Where(p =>
                {
                    if (type.IsClass) if (!p.GetCustomAttributes(false).Any()) return false;
                    return p.CanRead && p.CanWrite;
                }).ToList();
                if (props.Any())
                {
                    foreach (var prop in props)
                    {
                        string reference = path + "." + prop.Name;
                        SerializeProperty(writer, parsingContext, prop, ref reference);
                    }
                    return;
                }

                // Formats the value with the same invariant culture and standard decimal separator
                // that reading expects.
                CultureInfo standardCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = GlobalProfile.DecimalSymbolStandard.ToString() } };
                var converter = TypeDescriptor.GetConverter(type);
                var value = converter.ConvertToString(null, standardCulture, result);
                // A null string from the converter leaves the element empty rather than writing
                // text.
                if (value != null) writer.WriteString(value);

                return;
            }
            catch 
            {
                return;
            }
            finally
            {
                // Runs on every path, including the early returns above, so each WriteStartElement
                // gets a matching end element and the document stays well formed.
                writer.WriteEndElement();
            }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Turns raw bytes into a string by copying every two bytes into one char in the machine's
        /// byte order; FromXmlVer1 uses it on the decoded editor text.
        /// </summary>
        private static string GetString(byte[] bytes)
        {
            char[] chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
        #endregion

        #region Public
        [XmlSerializable]
        public List<RegionBase> Regions
        {
            get { return base.Regions; }
            set { base.Regions = value; }
        }

        [XmlSerializable]
        public override Size Size
        {
            get { return base.Size; }
            set
            {
                base.Size = new Size(value.Width < 200 ? 200 : value.Width, value.Height < 40 ? 40 : value.Height);
            }
        }

        [XmlSerializable]
        public bool ShowBorder
        {
            get { return _showBorder; }
            set
            {
                _showBorder = value;
                Invalidate();
            }
        }
       
        /// <summary>
        /// Folder of the executing assembly, taken from its CodeBase URI turned into a local path;
        /// the compilers' temporary folder and LinqBridge.dll are located relative to it.
        /// </summary>
        public string AssemblyDirectory 
        {
            get
            {
                return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }
        }

        /// <summary>
        /// The editor is assumed to be the first child; this returns null when there are no
        /// children, and callers such as OnResize check for that.
        /// </summary>
        public FastColoredTextBox Textbox 
        {
            get 
            {
                if (this.Regions.Count == 0) return null;
                return (FastColoredTextBox)(object)this.Regions[0];
            }
        }

        #endregion

        /// <summary>
        /// One Python engine shared by every ScriptRegion; Python evaluation does nothing while it
        /// is null.
        /// </summary>
        private static ScriptEngine _pythonEngine;

        /// <summary>
        /// Creates the shared Python engine once and returns at once on later calls.
        /// </summary>
        public static void InitPython()
        {
            if (_pythonEngine != null) return;
            var executingAssembly = Assembly.GetExecutingAssembly();
            var rootFolder = Path.GetDirectoryName(new Uri(executingAssembly.CodeBase).LocalPath);
            _pythonEngine = IronPython.Hosting.Python.CreateEngine();
            // Python modules are looked up in a Lib folder next to this assembly.
            _pythonEngine.SetSearchPaths(new List<string>() { Path.Combine(rootFolder, "Lib") });
            var runtime = _pythonEngine.Runtime;
            var assemblies = new List<string>()
            {
                Path.Combine(rootFolder, "LinqBridge.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Controls.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Manager.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Math.Numeric.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Math.Symbolic.dll"),
            };
            // Loads this assembly and the listed libraries into the runtime so scripts can import
            // their namespaces, including those listed in RunScript's header.
            runtime.LoadAssembly(executingAssembly);
            assemblies.ForEach(s =>
            {
                runtime.LoadAssembly(Assembly.LoadFile(s));
            });
        }

        #region Overrides
        #region Evaluable

        /// <summary>
        /// Runs Python text with a header of star imports, and the store is made visible to the
        /// script as the variable "store".
        /// </summary>
        private void RunScript(ScriptEngine engine, string text, ref Store store)
        {
            string[] imports = new string[]
            {
                "System",
                "SMath.Manager",
                "SMath.Controls",
                "SMath.Math",
                "SMath.Math.Numeric",
            };

            string scriptHeader = string.Empty;
            // Each namespace becomes a line such as "from SMath.Manager import *", placed before
            // the user's text, so any script line numbers in errors are moved down by the header
            // length.
            foreach (var i in imports) scriptHeader += (string.Format("from {0} import *{1}", i, Environment.NewLine));
            text = scriptHeader + text;

            ScriptSource source = engine.CreateScriptSourceFromString(text, SourceCodeKind.AutoDetect);
            ScriptScope scope = engine.CreateScope();
            scope.SetVariable("store", store);
            // Compiles and runs in a new scope on each call, so variables defined by one run do
            // not carry over to the next.
            source.Compile().Execute(scope);
        }

        /// <summary>
        /// Runs the editor text in the language chosen on the editor, passing the evaluation store
        /// as the only argument named "store"; any exception is sent to the store as a trace
        /// message instead of being thrown.
        /// </summary>
        public override void OnEvaluation(Store store)
        {
            var parameters = new CodeParameter[]
			{
				new CodeParameter("store", typeof(Store))
			};

            var imports = new string[]
            {              
                "SMath.Manager",
                "SMath.Controls",
                "SMath.Math",
                "SMath.Math.Numeric",
            };

            // Assemblies the compiled C# or VB code may reference, with framework libraries given
            // by name and the program's libraries given by full path.
            var references = new string[]
            {
                "System.dll",
                "System.Drawing.dll",
                "System.Xml.dll",
                Path.Combine(AssemblyDirectory,"LinqBridge.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Controls.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Manager.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Math.Numeric.dll"),
                Path.Combine(GlobalProfile.ApplicationPath, "SMath.Math.Symbolic.dll"),
            };

			try
			{
                // Textbox is not checked for null here; if it is missing, the resulting exception
                // goes to the catch below and is traced.
                if (Textbox.Language == Language.CS)
				{
                    // The text is compiled with its output placed in a "tmp" folder under
                    // AssemblyDirectory, then run with the store as its argument.
                    CodeGenerator.CreateCode<int>(Tech.CodeGeneration.Compilers.CS.Compiler, Textbox.Text, Path.Combine(AssemblyDirectory, "tmp"), imports, references, parameters).Execute(new object[]
					{
						store
					});
				}
                else if (Textbox.Language == Language.VB)
				{
                    CodeGenerator.CreateCode<int>(Tech.CodeGeneration.Compilers.VB.Compiler, Textbox.Text, Path.Combine(AssemblyDirectory, "tmp"), imports, references, parameters).Execute(new object[]
					{
						store
					});
				}
                else if (Textbox.Language == Language.Python)
                {
                    // When InitPython has not been called, Python text is skipped and nothing is
                    // traced.
                    if (_pythonEngine != null)
                    {
                        RunScript(_pythonEngine, Textbox.Text, ref store);
                    }
                }
			}
			catch (Exception ex)
			{
				store.TraceData(ex.Message);
			}
        }

        #endregion
        #region Message Loop

        /// <summary>
        /// After the base resize, fits the editor to the region and then tells each Control child
        /// to resize; a failing child is skipped so the others still update.
        /// </summary>
        protected override void Resize()
        {
            base.Resize();
            this.OnResize(new EventArgs());
            if (this.Regions != null)
            {
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        try
                        {
                            region.OnResize(new EventArgs());
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Makes the editor as large as the whole region; returns without change when there is no
        /// editor.
        /// </summary>
        public void OnResize(EventArgs e)
        {
            if (Textbox == null) return;
            this.Textbox.Size = new Size(this.Size.Width, this.Size.Height);
        }

        /// <summary>
        /// Key events go to every Control child, whatever the mouse position; an exception in one
        /// child does not stop delivery to the others.
        /// </summary>
        public override void OnKeyDown(KeyEventOptions e)
        {
            base.OnKeyDown(e);
            if (this.Regions != null)
            {
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        try
                        {
                            region.OnKeyDown(e);
                        }
                        catch { }
                    }
                }
            }
        }

        public override void OnKeyUp(KeyEventOptions e)
        {
            base.OnKeyUp(e);
            if (this.Regions != null)
            {
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        try
                        {
                            region.OnKeyUp(e);
                        }
                        catch { }
                    }
                }
            }
        }

        public override void OnKeyPress(KeyPressEventOptions e)
        {
            base.OnKeyPress(e);
            if (this.Regions != null)
            {
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        try
                        {
                            region.OnKeyPress(e);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Resize handles are checked first; if the press started a resize, the children do not see
        /// it.
        /// </summary>
        public override void OnMouseDown(MouseEventOptions e)
        {
            base.OnMouseDown(e);
            DoMouseDown(e);
            if (this.Regions != null && !_resizeInitiated)
            {
                PointF point = new PointF(e.X, e.Y);
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        var rect = new RectangleF(region.Left, region.Top, region.Width, region.Height);
                        if (rect.Contains(point))
                        {
                            // Changes the point into the child's own coordinates by subtracting
                            // its left and top, so a press at 50,30 on a child placed at 10,10
                            // reaches it as 40,20.
                            point = new PointF(point.X - region.Left, point.Y - region.Top);
                            try
                            {
                                region.OnMouseDown(new MouseEventOptions(e.Button, e.Clicks, point.X, point.Y, e.Delta));
                            }
                            catch { }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// While a resize is in progress, moves change the size and are not passed to children.
        /// </summary>
        public override void OnMouseMove(MouseEventOptions e)
        {
            base.OnMouseMove(e);
            DoMouseMove(e);
            if (this.Regions != null && !_resizeInitiated)
            {
                PointF point = new PointF(e.X, e.Y);
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        var rect = new RectangleF(region.Left, region.Top, region.Width, region.Height);
                        if (rect.Contains(point))
                        {
                            point = new PointF(point.X - region.Left, point.Y - region.Top);
                            try
                            {
                                region.OnMouseMove(new MouseEventOptions(e.Button, e.Clicks, point.X, point.Y, e.Delta));
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Children are checked before DoMouseUp clears the resize flag, so the release that ends a
        /// resize is kept from the children as well.
        /// </summary>
        public override void OnMouseUp(MouseEventOptions e)
        {
            if (this.Regions != null && !_resizeInitiated)
            {
                PointF point = new PointF(e.X, e.Y);
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        var rect = new RectangleF(region.Left, region.Top, region.Width, region.Height);
                        if (rect.Contains(point))
                        {
                            point = new PointF(point.X - region.Left, point.Y - region.Top);
                            try
                            {
                                region.OnMouseUp(new MouseEventOptions(e.Button, e.Clicks, point.X, point.Y, e.Delta));
                            }
                            catch { }
                        }
                    }
                }
            }
            DoMouseUp(e);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Passes the wheel to the Control child under the pointer, in that child's coordinates,
        /// and returns the base class's result.
        /// </summary>
        public override bool OnMouseWheel(MouseEventOptions e, int wheelDelta)
        {
            if (this.Regions != null)
            {
                PointF point = new PointF(e.X, e.Y);
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        var rect = new RectangleF(region.Left, region.Top, region.Width, region.Height);
                        if (rect.Contains(point))
                        {
                            point = new PointF(point.X - region.Left, point.Y - region.Top);
                            try
                            {
                                region.OnMouseWheel(new MouseEventOptions(e.Button, e.Clicks, point.X, point.Y, e.Delta), wheelDelta);
                            }
                            catch { }
                        }
                    }
                }
            }
            return base.OnMouseWheel(e, wheelDelta);
        }

        /// <summary>
        /// Paints the base, then each Control child, then the frame and handles on top, all inside
        /// a clip matching the area being painted; the graphics state is restored at the end.
        /// </summary>
        public override void OnPaint(PaintEventOptions e)
        {
            // Keep the background transparent
            this.DrawBase = false;
            this.Border = false;
            this.BackColor = Color.Transparent;

            // Garantee correct smoothing
            Graphics Graphics = e.Graphics.Unwrap<Graphics>();
            SmoothingMode oldSmoothingMode = Graphics.SmoothingMode;
            Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            base.OnPaint(e);

            float clipRectX = e.ClipRectangle.X;
            float clipRectY = e.ClipRectangle.Y;
            GraphicsState gs = Graphics.Save();
            System.Drawing.Region oldRegion = Graphics.Clip;

            // Moves the origin to the top-left of the clip rectangle, so the children and DoPaint
            // draw in coordinates relative to it.
            Graphics.TranslateTransform(clipRectX, clipRectY);
            var rect = new RectangleF(0, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);
            System.Drawing.Region clipRegion = new System.Drawing.Region(rect);
            Graphics.Clip = clipRegion;
            if (this.Regions != null)
            {
                foreach (var subRegion in this.Regions)
                {
                    if (subRegion.GetType().IsSubclassOf(typeof(global::Regions.Control)))
                    {
                        var region = subRegion as global::Regions.Control;
                        // Each child gets its own bounds as its paint rectangle, together with the
                        // shared graphics that now carry the translation and clip.
                        var evt = new PaintEventOptions(e.Graphics, new RectangleF(region.Left, region.Top, region.Width, region.Height));
                        try
                        {
                            region.OnPaint(evt);
                        }
                        catch { }
                    }
                }
            }
            // Drawn after the children so the frame, handles and marker appear above the editor.
            DoPaint(e.Graphics, rect);

            // Undoes the translation and clip first, then puts back the old clip and smoothing
            // mode, so later drawing by the caller is not affected.
            Graphics.Restore(gs);
            Graphics.Clip = oldRegion;
            oldRegion.Dispose();
            clipRegion.Dispose();
            Graphics.SmoothingMode = oldSmoothingMode;
        }

        #endregion
        #region Load/Save
        /// <summary>
        /// Loads the attribute-based layout: size, editor options, font size and language come from
        /// storage properties, and the script text from a base64 "text" element.
        /// </summary>
        public void FromXmlVer1(StorageReader storage, FileParsingContext parsingContext)
        {
            // Used when the properties are empty or when width or height is absent.
            int nWidth = 300;
            int nHeight = 200;

            //read properties first
            CultureInfo standardCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = GlobalProfile.DecimalSymbolStandard.ToString() } };
            standardCulture.TextInfo.ListSeparator = GlobalProfile.ArgumentsSeparatorStandard.ToString();
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Language));
            NumberFormatInfo numberFormatInfo = new NumberFormatInfo() { NumberDecimalSeparator = GlobalProfile.DecimalSymbolStandard.ToString() };

            if (storage.Properties.Any())
            {
                nWidth = storage.Properties.GetInt32("width", 300);
                nHeight = storage.Properties.GetInt32("height", 200);

                Textbox.AutoIndent = storage.Properties.GetBoolean("autoindent", false);
                Textbox.ShowLineNumbers = storage.Properties.GetBoolean("linenumbers", false);

                string fontSizeString = storage.Properties.GetString("fontsize");
                if (!string.IsNullOrEmpty(fontSizeString))
                {
                    // The font size is parsed with the standard decimal symbol, so "10.5" reads
                    // the same on any locale when that symbol is a point; the font name is taken
                    // from this region's Font.
                    Textbox.Font = new FontInfo(Font.Name, float.Parse(fontSizeString, numberFormatInfo));
                }

                string strLanguage = storage.Properties.GetString("language");
                if (!string.IsNullOrEmpty(strLanguage))
                {
                    // A language string the converter rejects is ignored, leaving the editor's
                    // current language as it is.
                    if (converter.IsValid(strLanguage))
                    {
                        Textbox.Language = (Language)converter.ConvertFromString(null, standardCulture, strLanguage);
                    }
                }
            }

            Size = new Size(nWidth, nHeight);
            var reader = storage.GetXmlReader();
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                string name = reader.Name;
                while (reader.Read())
                {
                    reader.MoveToContent();

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "text")
                        {
                            // Decodes the base64 text to bytes, then to characters through
                            // GetString, two bytes to each char.
                            Textbox.Text = GetString(Convert.FromBase64String(reader.ReadString()));
                            Textbox.GoHome();
                        }
                        // Reaching an "input" element ends reading, so content from that element
                        // onward is left for the base class.
                        if (reader.Name == "input")
                        {
                            break;
                        }
                    }

                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.Name.Equals(name)) break;
                    }
                }
            }
            // Sizes the editor to the loaded region size before the base class reads its own part.
            Resize();
            base.FromXml(storage, parsingContext);
        }

        /// <summary>
        /// Uses FromXmlVer1 when a "language" property exists; otherwise reads each element that
        /// names an XmlSerializable property of this region, in document order.
        /// </summary>
        public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
        {
            if (storage.Properties.Any(p => p.Key == "language"))
            {
                FromXmlVer1(storage, parsingContext);
                return;
            }
            var reader = storage.GetXmlReader();
            if (!reader.IsEmptyElement)
            {
                string name = reader.Name;
                // Property list comes from the runtime type, so properties marked XmlSerializable
                // anywhere in its class chain are included.
                var props = base.GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(XmlSerializable), false).Any()).ToList();
                while (reader.Read())
                {
                    reader.MoveToContent();

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (props.Select(p => p.Name).Contains(reader.Name))
                        {
                            var info = props.Find(p => p.Name == reader.Name);
                            var reference = info.Name;
                            try
                            {
                                object value = this.GetPropValue(reference);
                                // Loads into the current value and then assigns it back, so for
                                // Regions the same list instance is refilled and for Size the
                                // setter's minimum applies.
                                DeserializeProperty(reader, parsingContext, info, ref value, ref reference);
                                info.SetValue(this, value, null);
                            }
                            catch { }
                        }
                    }
                    // Reading stops at an "input" element or at this region's own end tag,
                    // whichever comes first.
                    if (reader.Name == "input" || (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals(name)))
                    {
                        break;
                    }
                }
            }
            Resize();
            base.FromXml(storage, parsingContext);
        }

        /// <summary>
        /// Writes each XmlSerializable property as its own element through SerializeProperty, then
        /// lets the base class add its part.
        /// </summary>
        public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
        {
            var writer = storage.GetXmlWriter();
            var props = base.GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(XmlSerializable), false).Any()).ToList();
            try
            {
                if (props.Any())
                {
                    foreach (var prop in props)
                    {
                        string reference = prop.Name;
                        SerializeProperty(writer, parsingContext, prop, ref reference);
                    }
                }
            }
            catch { }

            base.ToXml(storage, parsingContext);
        }
        #endregion
        #endregion
    }
}
