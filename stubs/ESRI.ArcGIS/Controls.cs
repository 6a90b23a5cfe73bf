// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Controls): a plain map control that paints the map's layers, selection,
// graphics and live feedbacks, and hands its mouse and keys to its current tool.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;

namespace ESRI.ArcGIS.Controls
{
    public class AxMapControl : Control
    {
        private readonly MapClass m_Map = new MapClass();
        private ITool m_CurrentTool;

        public AxMapControl()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            ((ScreenDisplayClass)m_Map.ScreenDisplay).Control = this;
        }

        public IMap Map { get { return m_Map; } }
        public IActiveView ActiveView { get { return m_Map; } }

        public IEnvelope Extent
        {
            get { return m_Map.Extent; }
            set { m_Map.Extent = value; Invalidate(); }
        }

        /// <summary>The tool that gets the mouse and keys; the one it replaces is deactivated.</summary>
        public ITool CurrentTool
        {
            get { return m_CurrentTool; }
            set
            {
                if (m_CurrentTool != null && m_CurrentTool != value) m_CurrentTool.Deactivate();
                m_CurrentTool = value;
            }
        }

        /// <summary>
        /// toIndex is ignored in this stub, unlike ArcGIS, which inserts the layer at that position
        /// in the map.
        /// </summary>
        public void AddLayer(ILayer Layer, int toIndex)
        {
            m_Map.AddLayer(Layer);
        }

        #region mouse and keys
        private static int Button(MouseButtons button)
        {
            return (button.HasFlag(MouseButtons.Left) ? 1 : 0) | (button.HasFlag(MouseButtons.Right) ? 2 : 0) | (button.HasFlag(MouseButtons.Middle) ? 4 : 0);
        }

        private static int Shift()
        {
            Keys keys = ModifierKeys;
            return (keys.HasFlag(Keys.Shift) ? 1 : 0) | (keys.HasFlag(Keys.Control) ? 2 : 0) | (keys.HasFlag(Keys.Alt) ? 4 : 0);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            //the second press of a double click comes as OnDblClick only
            if (m_CurrentTool != null && e.Clicks < 2) m_CurrentTool.OnMouseDown(Button(e.Button), Shift(), e.X, e.Y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_CurrentTool != null) m_CurrentTool.OnMouseMove(Button(e.Button), Shift(), e.X, e.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_CurrentTool != null) m_CurrentTool.OnMouseUp(Button(e.Button), Shift(), e.X, e.Y);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (m_CurrentTool != null) m_CurrentTool.OnDblClick();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (m_CurrentTool != null) m_CurrentTool.OnKeyDown(e.KeyValue, Shift());
        }
        #endregion

        #region painting
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ScreenDisplayClass display = (ScreenDisplayClass)m_Map.ScreenDisplay;
            Color[] colors = { Color.SteelBlue, Color.SaddleBrown, Color.DarkGreen };
            for (int i = m_Map.LayerCount - 1; i >= 0; i--)
            {
                IFeatureLayer layer = m_Map.get_Layer(i) as IFeatureLayer;
                if (layer == null || !layer.Visible || layer.FeatureClass == null) continue;
                // Every layer is drawn as a 2-px line in a color picked by layer index, whereas
                // ArcGIS draws layers with their renderers and symbols.
                ISymbol symbol = Symbol(colors[i % colors.Length]);
                IFeatureCursor cursor = layer.FeatureClass.Search(null, false);
                for (IFeature f = cursor.NextFeature(); f != null; f = cursor.NextFeature())
                    display.Paint(e.Graphics, f.Shape, symbol);
            }
            foreach (Feature f in m_Map.Selection.Select(s => ((Feature)s.Item2).StoredRow).Where(f => f != null && f.StoredShape != null))
                display.Paint(e.Graphics, f.StoredShape, Symbol(Color.Cyan));
            foreach (Element element in m_Map.Elements.OfType<Element>().Where(el => el.Geometry != null))
                display.Paint(e.Graphics, element.Geometry, element.ElementSymbol);
            foreach (DisplayFeedback feedback in display.Feedbacks)
                display.Paint(e.Graphics, feedback.Current, feedback.Symbol);
        }

        private static ISymbol Symbol(Color color)
        {
            return new SimpleLineSymbolClass { Width = 2, Color = new RgbColorClass { Red = color.R, Green = color.G, Blue = color.B } };
        }
        #endregion
    }
}
