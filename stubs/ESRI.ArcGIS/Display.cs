// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Display): symbols are plain values; the screen display maps pixels to
// map units and draws on its map control; the feedbacks compute the geometry that Stop returns.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.Shape;

namespace ESRI.ArcGIS.Display
{
    public enum esriSimpleMarkerStyle { esriSMSCircle = 0, esriSMSSquare = 1, esriSMSX = 3 }
    public enum esriSimpleLineStyle { esriSLSSolid = 0 }
    public enum esriSimpleFillStyle { esriSFSSolid = 0 }
    public enum esriArrowMarkerStyle { esriAMSPlain = 0 }
    public enum esriRasterOpCode { esriROPNot = 6, esriROPNotXOrPen = 10, esriROPCopyPen = 13 }
    public enum esriScreenCache { esriNoScreenCache = -1, esriScreenRecording = -3 }

    #region interfaces
    public interface IColor { }

    public interface IRgbColor : IColor
    {
        int Red { get; set; }
        int Green { get; set; }
        int Blue { get; set; }
    }

    public interface ISymbol
    {
        esriRasterOpCode ROP2 { get; set; }
    }

    public interface IMarkerSymbol : ISymbol
    {
        IColor Color { get; set; }
        double Size { get; set; }
    }

    public interface ISimpleMarkerSymbol : IMarkerSymbol
    {
        esriSimpleMarkerStyle Style { get; set; }
    }

    public interface IArrowMarkerSymbol : IMarkerSymbol
    {
        esriArrowMarkerStyle Style { get; set; }
    }

    public interface ILineSymbol : ISymbol
    {
        IColor Color { get; set; }
        double Width { get; set; }
    }

    public interface ISimpleLineSymbol : ILineSymbol
    {
        esriSimpleLineStyle Style { get; set; }
    }

    public interface ICartographicLineSymbol : ILineSymbol { }

    public interface ILineProperties { }

    public interface IFillSymbol : ISymbol
    {
        IColor Color { get; set; }
        ILineSymbol Outline { get; set; }
    }

    public interface ISimpleFillSymbol : IFillSymbol
    {
        esriSimpleFillStyle Style { get; set; }
    }

    public interface ILineDecorationElement { }

    public interface ISimpleLineDecorationElement : ILineDecorationElement
    {
        bool Rotate { get; set; }
        IMarkerSymbol MarkerSymbol { get; set; }
        void AddPosition(double Position);
    }

    public interface ILineDecoration
    {
        void AddElement(ILineDecorationElement Element);
        void Draw(int hDC, IDisplayTransformation Transform, IGeometry Geometry);
    }

    public interface IDisplayTransformation
    {
        IEnvelope VisibleBounds { get; set; }
        IPoint ToMapPoint(int X, int Y);
        void FromMapPoint(IPoint mapPoint, out int X, out int Y);
    }

    public interface IScreenDisplay
    {
        IDisplayTransformation DisplayTransformation { get; }
        int hDC { get; }
        short ActiveCache { get; set; }
        void StartDrawing(int hDC, short cacheID);
        void FinishDrawing();
        void SetSymbol(ISymbol sym);
        void DrawPoint(IGeometry Point);
        void DrawPolyline(IGeometry Polyline);
        void DrawPolygon(IGeometry Polygon);
    }

    public interface IDisplayFeedback
    {
        IScreenDisplay Display { get; set; }
        ISymbol Symbol { get; set; }
        void MoveTo(IPoint Point);
    }

    public interface INewLineFeedback : IDisplayFeedback
    {
        void Start(IPoint Point);
        void AddPoint(IPoint Point);
        IPolyline Stop();
    }

    public interface INewPolygonFeedback : IDisplayFeedback
    {
        void Start(IPoint Point);
        void AddPoint(IPoint Point);
        IPolygon Stop();
    }

    public interface INewBezierCurveFeedback : IDisplayFeedback
    {
        void Start(IPoint Point);
        void AddPoint(IPoint Point);
        IPolyline Stop();
    }

    public interface INewCircleFeedback : IDisplayFeedback
    {
        void Start(IPoint Point);
        ICircularArc Stop();
    }

    public interface IMoveLineFeedback : IDisplayFeedback
    {
        void Start(IPolyline Polyline, IPoint Point);
        IPolyline Stop();
    }

    public interface IMovePolygonFeedback : IDisplayFeedback
    {
        void Start(IPolygon Polygon, IPoint Point);
        IPolygon Stop();
    }

    public interface IMovePointFeedback : IDisplayFeedback
    {
        void Start(IPoint Point, IPoint anchor);
        IPoint Stop();
    }

    public interface ILineMovePointFeedback : IDisplayFeedback
    {
        void Start(IPolyline Polyline, int moveVertexIndex, IPoint startPoint);
        IPolyline Stop();
    }

    public interface IPolygonMovePointFeedback : IDisplayFeedback
    {
        void Start(IPolygon Polygon, int moveVertexIndex, IPoint startPoint);
        IPolygon Stop();
    }
    #endregion

    #region symbols
    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
    }

    public abstract class Symbol : ISymbol
    {
        /// <summary>
        /// ROP2 is stored but painting ignores it, whereas ArcGIS draws with that raster operation;
        /// feedbacks here are repainted in normal color, not XOR-drawn.
        /// </summary>
        public esriRasterOpCode ROP2 { get; set; }
        public IColor Color { get; set; }

        internal Color DrawColor
        {
            get
            {
                IRgbColor c = Color as IRgbColor;
                return c == null ? System.Drawing.Color.Black : System.Drawing.Color.FromArgb(c.Red, c.Green, c.Blue);
            }
        }
    }

    public class SimpleMarkerSymbolClass : Symbol, ISimpleMarkerSymbol
    {
        public SimpleMarkerSymbolClass() { Size = 8; }
        public double Size { get; set; }
        public esriSimpleMarkerStyle Style { get; set; }
    }

    public class ArrowMarkerSymbolClass : Symbol, IArrowMarkerSymbol
    {
        public ArrowMarkerSymbolClass() { Size = 8; }
        public double Size { get; set; }
        public esriArrowMarkerStyle Style { get; set; }
    }

    public class SimpleLineSymbolClass : Symbol, ISimpleLineSymbol
    {
        public SimpleLineSymbolClass() { Width = 1; }
        public double Width { get; set; }
        public esriSimpleLineStyle Style { get; set; }
    }

    public class CartographicLineSymbolClass : Symbol, ICartographicLineSymbol, ILineProperties
    {
        public CartographicLineSymbolClass() { Width = 1; }
        public double Width { get; set; }
    }

    public class SimpleFillSymbolClass : Symbol, ISimpleFillSymbol
    {
        public SimpleFillSymbolClass() { Outline = new SimpleLineSymbolClass(); }
        public ILineSymbol Outline { get; set; }
        public esriSimpleFillStyle Style { get; set; }
    }

    public class SimpleLineDecorationElementClass : ISimpleLineDecorationElement
    {
        internal readonly List<double> Positions = new List<double>();
        public bool Rotate { get; set; }
        public IMarkerSymbol MarkerSymbol { get; set; }
        public void AddPosition(double Position) { Positions.Add(Position); }
    }

    /// <summary>Draws each element's marker at its positions along the line (0 = from point, 1 = to point).</summary>
    public class LineDecorationClass : ILineDecoration
    {
        private readonly List<SimpleLineDecorationElementClass> m_Elements = new List<SimpleLineDecorationElementClass>();

        public void AddElement(ILineDecorationElement Element)
        {
            m_Elements.Add((SimpleLineDecorationElementClass)Element);
        }

        public void Draw(int hDC, IDisplayTransformation Transform, IGeometry Geometry)
        {
            ScreenDisplayClass display = ((DisplayTransformation)Transform).Display;
            IPointCollection points = (IPointCollection)Geometry;
            foreach (SimpleLineDecorationElementClass element in m_Elements)
            {
                display.SetSymbol(element.MarkerSymbol);
                foreach (double position in element.Positions)
                    display.DrawPoint(points.get_Point((int)Math.Round(position * (points.PointCount - 1))));
            }
        }
    }
    #endregion

    #region screen display
    /// <summary>Maps the visible bounds onto the control's client area, keeping the aspect ratio.</summary>
    public class DisplayTransformation : IDisplayTransformation
    {
        internal ScreenDisplayClass Display;
        private IEnvelope m_Bounds = new EnvelopeClass { XMin = 0, YMin = 0, XMax = 1000, YMax = 1000 };

        private Size DeviceSize
        {
            get
            {
                Size size = Display.Control == null ? Size.Empty : Display.Control.ClientSize;
                return size.Width > 0 && size.Height > 0 ? size : new Size(800, 600);
            }
        }

        /// <summary>Map units per pixel.</summary>
        internal double Resolution
        {
            get { return Math.Max(m_Bounds.Width / DeviceSize.Width, m_Bounds.Height / DeviceSize.Height); }
        }

        public IEnvelope VisibleBounds
        {
            get
            {
                double cx = (m_Bounds.XMin + m_Bounds.XMax) / 2, cy = (m_Bounds.YMin + m_Bounds.YMax) / 2;
                double w = Resolution * DeviceSize.Width / 2, h = Resolution * DeviceSize.Height / 2;
                IEnvelope visible = new EnvelopeClass();
                visible.PutCoords(cx - w, cy - h, cx + w, cy + h);
                return visible;
            }
            set { m_Bounds = value.Envelope; }
        }

        public IPoint ToMapPoint(int X, int Y)
        {
            IEnvelope visible = VisibleBounds;
            IPoint point = new PointClass();
            point.PutCoords(visible.XMin + X * Resolution, visible.YMax - Y * Resolution);
            return point;
        }

        public void FromMapPoint(IPoint mapPoint, out int X, out int Y)
        {
            IEnvelope visible = VisibleBounds;
            X = (int)Math.Round((mapPoint.X - visible.XMin) / Resolution);
            Y = (int)Math.Round((visible.YMax - mapPoint.Y) / Resolution);
        }
    }

    /// <summary>The map control's display: draws straight onto the control between StartDrawing and FinishDrawing.</summary>
    public class ScreenDisplayClass : IScreenDisplay
    {
        internal Control Control;
        internal readonly DisplayTransformation Transformation = new DisplayTransformation();
        internal readonly List<DisplayFeedback> Feedbacks = new List<DisplayFeedback>();
        private Graphics m_Graphics;
        private ISymbol m_Symbol;

        public ScreenDisplayClass()
        {
            Transformation.Display = this;
        }

        public IDisplayTransformation DisplayTransformation { get { return Transformation; } }
        /// <summary>
        /// This stub always reports 0 instead of a real device context handle.
        /// </summary>
        public int hDC { get { return 0; } }
        public short ActiveCache { get; set; }

        /// <summary>
        /// hDC and cacheID are ignored in this stub; drawing goes onto a Graphics created from the
        /// control, and only once the control's handle exists.
        /// </summary>
        public void StartDrawing(int hDC, short cacheID)
        {
            if (Control != null && Control.IsHandleCreated) m_Graphics = Control.CreateGraphics();
        }

        public void FinishDrawing()
        {
            if (m_Graphics != null) m_Graphics.Dispose();
            m_Graphics = null;
        }

        public void SetSymbol(ISymbol sym) { m_Symbol = sym; }
        public void DrawPoint(IGeometry Point) { Draw(Point); }
        public void DrawPolyline(IGeometry Polyline) { Draw(Polyline); }
        public void DrawPolygon(IGeometry Polygon) { Draw(Polygon); }

        private void Draw(IGeometry geometry)
        {
            if (m_Graphics != null) Paint(m_Graphics, geometry, m_Symbol);
        }

        /// <summary>Paints a geometry with a symbol's color and size.</summary>
        internal void Paint(Graphics g, IGeometry geometry, ISymbol symbol)
        {
            Symbol s = symbol as Symbol;
            Color color = s == null ? Color.Black : s.DrawColor;
            if (geometry is IPoint)
            {
                int x, y;
                Transformation.FromMapPoint((IPoint)geometry, out x, out y);
                int size = Math.Max(4, (int)(symbol is IMarkerSymbol ? ((IMarkerSymbol)symbol).Size : 8));
                // Every marker is drawn as a filled square at least 4 px wide, whatever its Style,
                // unlike ArcGIS, which honors circle, square and X styles.
                using (Brush brush = new SolidBrush(color)) g.FillRectangle(brush, x - size / 2, y - size / 2, size, size);
                return;
            }
            if (geometry is ICircularArc)
            {
                Polyline line = new Polyline();
                object missing = Type.Missing;
                line.AddSegment((ISegment)geometry, ref missing, ref missing);
                geometry = line;
            }
            Polycurve curve = geometry as Polycurve;
            if (curve == null) return;
            // Only line symbols set the pen width, and a fill symbol's Outline is ignored.
            // Polygons are filled with the symbol color at alpha 60, and both the outline and the
            // fill use that color.
            float width = symbol is ILineSymbol ? (float)((ILineSymbol)symbol).Width : 1.5f;
            using (Pen pen = new Pen(color, Math.Max(1f, width)))
            using (Brush fill = new SolidBrush(Color.FromArgb(60, color)))
            {
                foreach (List<IPoint> part in curve.Parts)
                {
                    PointF[] pixels = part.Select(p =>
                    {
                        int x, y;
                        Transformation.FromMapPoint(p, out x, out y);
                        return new PointF(x, y);
                    }).ToArray();
                    if (pixels.Length < 2) continue;
                    if (curve is IPolygon)
                    {
                        g.FillPolygon(fill, pixels);
                        g.DrawPolygon(pen, pixels);
                    }
                    else g.DrawLines(pen, pixels);
                }
            }
        }
    }
    #endregion

    #region feedbacks
    /// <summary>A feedback shows its current geometry on its display from Start to Stop.</summary>
    public abstract class DisplayFeedback : IDisplayFeedback
    {
        private ScreenDisplayClass m_Display;
        protected IPoint m_Current;

        public IScreenDisplay Display
        {
            get { return m_Display; }
            set { m_Display = (ScreenDisplayClass)value; }
        }

        public ISymbol Symbol { get; set; } = new SimpleLineSymbolClass { Color = new RgbColorClass { Red = 200 } };

        internal abstract IGeometry Current { get; }

        public void MoveTo(IPoint Point)
        {
            m_Current = (IPoint)((IClone)Point).Clone();
            // In this stub, moving a feedback only invalidates the control, and the next OnPaint
            // redraws every active feedback from its Current geometry. ArcGIS instead redraws the
            // feedback on the display straight away.
            Invalidate();
        }

        protected void Begin(IPoint point)
        {
            m_Current = (IPoint)((IClone)point).Clone();
            if (m_Display != null && !m_Display.Feedbacks.Contains(this)) m_Display.Feedbacks.Add(this);
            Invalidate();
        }

        protected void End()
        {
            if (m_Display != null) m_Display.Feedbacks.Remove(this);
            Invalidate();
        }

        private void Invalidate()
        {
            if (m_Display != null && m_Display.Control != null) m_Display.Control.Invalidate();
        }

        protected static T Copy<T>(T geometry)
        {
            return (T)((IClone)geometry).Clone();
        }
    }

    /// <summary>New line, polygon and Bezier curve: the points added since Start.</summary>
    public abstract class NewPointsFeedback : DisplayFeedback
    {
        protected readonly List<IPoint> m_Points = new List<IPoint>();

        public void Start(IPoint Point)
        {
            m_Points.Clear();
            m_Points.Add(Copy(Point));
            Begin(Point);
        }

        public void AddPoint(IPoint Point)
        {
            m_Points.Add(Copy(Point));
        }

        protected T Build<T>(IEnumerable<IPoint> points) where T : Polycurve, new()
        {
            T geometry = new T();
            foreach (IPoint p in points) geometry.AddPoint(p);
            return geometry;
        }
    }

    public class NewLineFeedback : NewPointsFeedback, INewLineFeedback
    {
        internal override IGeometry Current { get { return Build<Polyline>(m_Points.Concat(new[] { m_Current })); } }

        public IPolyline Stop()
        {
            End();
            return m_Points.Count < 2 ? null : Build<Polyline>(m_Points);
        }
    }

    public class NewLineFeedbackClass : NewLineFeedback { }

    public class NewPolygonFeedbackClass : NewPointsFeedback, INewPolygonFeedback
    {
        internal override IGeometry Current { get { return Build<Polygon>(m_Points.Concat(new[] { m_Current })); } }

        public IPolygon Stop()
        {
            End();
            return m_Points.Count < 3 ? null : Build<Polygon>(m_Points);
        }
    }

    /// <summary>A smooth curve through the points: cubic Bezier segments, kept as their densified vertices.</summary>
    public class NewBezierCurveFeedback : NewPointsFeedback, INewBezierCurveFeedback
    {
        internal override IGeometry Current { get { return Curve(m_Points.Concat(new[] { m_Current }).ToList()); } }

        private Polyline Curve(List<IPoint> points)
        {
            Polyline line = Build<Polyline>(points);
            if (points.Count < 3) return line;
            double z = points[0].Z;
            List<IPoint> curve = NtsUtil.FromCoords(CubicBezierCurve.Create(NtsUtil.ToNts(line), 1.0).Coordinates);
            foreach (IPoint p in curve) p.Z = z;
            return Build<Polyline>(curve);
        }

        public IPolyline Stop()
        {
            End();
            return m_Points.Count < 2 ? null : Curve(m_Points);
        }
    }

    /// <summary>A circle around the start point through the current point.</summary>
    public class NewCircleFeedbackClass : DisplayFeedback, INewCircleFeedback
    {
        private IPoint m_Center;

        public void Start(IPoint Point)
        {
            m_Center = Copy(Point);
            Begin(Point);
        }

        internal override IGeometry Current
        {
            get
            {
                CircularArcClass arc = new CircularArcClass();
                arc.ConstructCircle(m_Center, Math.Sqrt(Math.Pow(m_Current.X - m_Center.X, 2) + Math.Pow(m_Current.Y - m_Center.Y, 2)), true);
                return arc;
            }
        }

        public ICircularArc Stop()
        {
            End();
            return (ICircularArc)Current;
        }
    }

    /// <summary>Moves a whole geometry by the offset of the current point from the start point.</summary>
    public abstract class MoveGeometryFeedback : DisplayFeedback
    {
        private IGeometry m_Geometry;
        private IPoint m_Start;

        protected void StartMove(IGeometry geometry, IPoint point)
        {
            m_Geometry = Copy(geometry);
            m_Start = Copy(point);
            Begin(point);
        }

        internal override IGeometry Current
        {
            get
            {
                double dx = m_Current.X - m_Start.X, dy = m_Current.Y - m_Start.Y;
                IGeometry moved = Copy(m_Geometry);
                IPointCollection points = moved as IPointCollection;
                if (points == null)
                {
                    IPoint p = (IPoint)moved;
                    p.PutCoords(p.X + dx, p.Y + dy);
                    return moved;
                }
                Polycurve curve = (Polycurve)moved;
                foreach (IPoint p in curve.Parts.SelectMany(part => part)) p.PutCoords(p.X + dx, p.Y + dy);
                return moved;
            }
        }

        protected T StopMove<T>()
        {
            End();
            return (T)Current;
        }
    }

    public class MoveLineFeedback : MoveGeometryFeedback, IMoveLineFeedback
    {
        public void Start(IPolyline Polyline, IPoint Point) { StartMove(Polyline, Point); }
        public IPolyline Stop() { return StopMove<IPolyline>(); }
    }

    public class MoveLineFeedbackClass : MoveLineFeedback { }

    public class MovePolygonFeedbackClass : MoveGeometryFeedback, IMovePolygonFeedback
    {
        public void Start(IPolygon Polygon, IPoint Point) { StartMove(Polygon, Point); }
        public IPolygon Stop() { return StopMove<IPolygon>(); }
    }

    public class MovePointFeedback : MoveGeometryFeedback, IMovePointFeedback
    {
        public void Start(IPoint Point, IPoint anchor) { StartMove(Point, anchor); }
        public IPoint Stop() { return StopMove<IPoint>(); }
    }

    /// <summary>Moves one vertex of a geometry to the current point.</summary>
    public abstract class MoveVertexFeedback : DisplayFeedback
    {
        private IGeometry m_Geometry;
        private int m_Index;

        protected void StartMove(IGeometry geometry, int index, IPoint point)
        {
            m_Geometry = Copy(geometry);
            m_Index = index;
            Begin(point);
        }

        internal override IGeometry Current
        {
            get
            {
                IGeometry moved = Copy(m_Geometry);
                IPoint vertex = ((IPointCollection)moved).get_Point(m_Index);
                vertex.PutCoords(m_Current.X, m_Current.Y);
                ((IPointCollection)moved).UpdatePoint(m_Index, vertex);
                return moved;
            }
        }

        protected T StopMove<T>()
        {
            End();
            return (T)Current;
        }
    }

    public class LineMovePointFeedbackClass : MoveVertexFeedback, ILineMovePointFeedback
    {
        public void Start(IPolyline Polyline, int moveVertexIndex, IPoint startPoint) { StartMove(Polyline, moveVertexIndex, startPoint); }
        public IPolyline Stop() { return StopMove<IPolyline>(); }
    }

    public class PolygonMovePointFeedbackClass : MoveVertexFeedback, IPolygonMovePointFeedback
    {
        public void Start(IPolygon Polygon, int moveVertexIndex, IPoint startPoint) { StartMove(Polygon, moveVertexIndex, startPoint); }
        public IPolygon Stop() { return StopMove<IPolygon>(); }
    }
    #endregion
}
