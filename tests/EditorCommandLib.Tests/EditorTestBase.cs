using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.EditorHost;

// One WinForms UI at a time: Mono's WinForms is not thread-safe, and Answer() looks through the process-wide Application.OpenForms.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EditorCommandLib.Tests
{
    /// <summary>
    /// The example host, shown, with its map extent 0..1000; tools are used through its map control's mouse and keys.
    /// </summary>
    public abstract class EditorTestBase : IDisposable
    {
        /// <summary>
        /// xUnit creates a new test-class instance per test, so each test gets a fresh host and
        /// map.
        /// </summary>
        protected readonly FrmEditorHost Host = new FrmEditorHost();

        protected EditorTestBase()
        {
            Host.Show();
            // Lets the shown window handle its pending messages before the tests convert points to
            // pixels.
            Application.DoEvents();
        }

        public void Dispose()
        {
            Host.Close();
            Host.Dispose();
            // Mono's libgdiplus is not thread-safe: finalize the drawing objects now, while no window is painting
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>Picks the tool on the toolbar.</summary>
        protected T Use<T>() where T : EditorCmdToolBase
        {
            // Throws if the toolbar holds no tool of this type or more than one.
            T tool = Host.Tools.OfType<T>().Single();
            tool.OnClick();
            return tool;
        }

        /// <summary>A point clicked at (x, y) lands within one pixel of it.</summary>
        protected static void Near(double x, double y, IPoint p)
        {
            // ±2 map units allows for the round trip through whole pixels in Px.
            Xunit.Assert.InRange(p.X, x - 2, x + 2);
            Xunit.Assert.InRange(p.Y, y - 2, y + 2);
        }

        /// <summary>The pixel of a map point.</summary>
        protected System.Drawing.Point Px(double x, double y)
        {
            IPoint p = new PointClass();
            p.PutCoords(x, y);
            int px, py;
            Host.MapControl.ActiveView.ScreenDisplay.DisplayTransformation.FromMapPoint(p, out px, out py);
            return new System.Drawing.Point(px, py);
        }

        /// <summary>
        /// Button 1 is the left button. Move defaults to 0, meaning no button is held.
        /// </summary>
        protected void Down(double x, double y, int button = 1) { var p = Px(x, y); Host.MapControl.CurrentTool.OnMouseDown(button, 0, p.X, p.Y); }
        protected void Move(double x, double y, int button = 0) { var p = Px(x, y); Host.MapControl.CurrentTool.OnMouseMove(button, 0, p.X, p.Y); }
        protected void Up(double x, double y, int button = 1) { var p = Px(x, y); Host.MapControl.CurrentTool.OnMouseUp(button, 0, p.X, p.Y); }
        protected void Click(double x, double y) { Down(x, y); Up(x, y); }
        /// <summary>
        /// Follows the event order of a real double click, where down and up come before the
        /// double-click event.
        /// </summary>
        protected void DblClick(double x, double y) { Click(x, y); Host.MapControl.CurrentTool.OnDblClick(); }
        protected void Key(Keys key) { Host.MapControl.CurrentTool.OnKeyDown((int)key, 0); }

        /// <summary>Clicks a context-menu item of the current tool, as a user picks it after a right click.</summary>
        protected void Menu(EditorCmdToolBase tool, string itemName)
        {
            // Items is looked up by item Name, not by its text, and a missing name throws on the
            // null item.
            FieldInfo field = typeof(EditorCmdToolBase).GetField("m_RightButton", BindingFlags.NonPublic | BindingFlags.Instance);
            ((ContextMenuStrip)field.GetValue(tool)).Items[itemName].PerformClick();
        }

        /// <summary>The feedbacks the map control still draws.</summary>
        protected System.Collections.IList Feedbacks()
        {
            FieldInfo field = typeof(ESRI.ArcGIS.Display.ScreenDisplayClass).GetField("Feedbacks", BindingFlags.NonPublic | BindingFlags.Instance);
            return (System.Collections.IList)field.GetValue(Host.MapControl.ActiveView.ScreenDisplay);
        }

        /// <summary>All stored features of a layer.</summary>
        protected static IFeature[] Features(IFeatureLayer layer)
        {
            // A null filter returns every row. Without recycling, each feature is its own object
            // and stays valid in the array.
            IFeatureCursor cursor = layer.FeatureClass.Search(null, false);
            // int.MaxValue only bounds an open-ended loop, and the first null from the cursor ends
            // it.
            return Enumerable.Range(0, int.MaxValue).Select(i => cursor.NextFeature()).TakeWhile(f => f != null).ToArray();
        }

        protected static IPoint[] Vertices(IFeature feature)
        {
            IPointCollection points = (IPointCollection)feature.Shape;
            return Enumerable.Range(0, points.PointCount).Select(points.get_Point).ToArray();
        }

        /// <summary>Stores a feature in a layer, as drawn before.</summary>
        protected static IFeature AddFeature(IFeatureLayer layer, params double[] xy)
        {
            IGeometry shape;
            // Point layers use only the first pair, and any further coordinates are ignored.
            if (layer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPoint)
            {
                IPoint p = new PointClass();
                p.PutCoords(xy[0], xy[1]);
                p.Z = 0;
                shape = p;
            }
            else
            {
                IPointCollection points = layer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPolygon
                    ? (IPointCollection)new ESRI.ArcGIS.Geometry.Polygon() : new PolylineClass();
                // Passing Missing for both the before and after index appends each vertex at the
                // end.
                object missing = Type.Missing;
                // xy must hold pairs, because an odd count throws on xy[i + 1].
                for (int i = 0; i < xy.Length; i += 2)
                {
                    IPoint p = new PointClass();
                    p.PutCoords(xy[i], xy[i + 1]);
                    p.Z = 0;
                    points.AddPoint(p, ref missing, ref missing);
                }
                shape = (IGeometry)points;
            }
            IFeature feature = layer.FeatureClass.CreateFeature();
            feature.Shape = shape;
            // Store persists the feature, so Features sees it afterwards.
            feature.Store();
            return feature;
        }

        /// <summary>
        /// Answers the next modal dialog or message box as a user would: a timer started before the call finds
        /// the open form and runs the answer on it (e.g. types a value and clicks a button).
        /// </summary>
        protected void Answer(Action<Form> answer)
        {
            // A WinForms timer ticks on the UI thread while messages are pumped. That includes the
            // modal loop of the dialog the tested call is blocked in.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Modal is true only for forms shown as dialogs. The host itself is excluded.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Host && f.Visible && f.Modal);
                // Ticks keep coming until the dialog appears.
                if (dialog == null) return;
                timer.Stop();
                // The timer is stopped and disposed before answering, so the answer runs only once
                // even if it pumps messages or opens another dialog.
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        /// <summary>Clicks the dialog's button with the given text, once the dialog is shown far enough to take clicks.</summary>
        protected static void Press(Form dialog, string text)
        {
            // Matches ignoring '&' mnemonic markers. First throws if no button has this text.
            Button button = All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == text);
            // Waits at most 250 × 20 ms = 5 s, then clicks anyway.
            for (int i = 0; i < 250 && !button.CanSelect; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            button.PerformClick();
        }

        protected static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            // Depth-first, listing each control before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
