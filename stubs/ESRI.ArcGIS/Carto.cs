// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Carto): a plain map that is also the active view and the graphics
// container; layers, selection and elements are plain values that AxMapControl paints.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    [Flags]
    public enum esriViewDrawPhase { esriViewNone = 0, esriViewGeography = 2, esriViewGeoSelection = 4, esriViewGraphics = 8, esriViewAll = 255 }

    #region interfaces
    public interface ILayer
    {
        string Name { get; set; }
        bool Visible { get; set; }
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; set; }
    }

    public interface IFeatureRenderer { }

    public interface IGeoFeatureLayer : IFeatureLayer
    {
        IFeatureRenderer Renderer { get; set; }
    }

    public interface ISimpleRenderer : IFeatureRenderer
    {
        ISymbol Symbol { get; set; }
    }

    public interface IUniqueValueRenderer : IFeatureRenderer
    {
        bool UseDefaultSymbol { get; }
        ISymbol DefaultSymbol { get; }
        int ValueCount { get; }
        string get_Value(int Index);
        ISymbol get_Symbol(string Value);
    }

    public interface IMap
    {
        int LayerCount { get; }
        ILayer get_Layer(int Index);
        void AddLayer(ILayer Layer);
        double MapScale { get; }
        double ReferenceScale { get; }
        ISpatialReference SpatialReference { get; }
        void SelectFeature(ILayer Layer, IFeature Feature);
        void ClearSelection();
    }

    public interface IActiveView
    {
        IEnvelope Extent { get; set; }
        IScreenDisplay ScreenDisplay { get; }
        IGraphicsContainer GraphicsContainer { get; }
        void PartialRefresh(esriViewDrawPhase phase, object Data, IEnvelope envelope);
        void Refresh();
    }

    public interface IGraphicsContainer
    {
        void AddElement(IElement Element, int zorder);
        void DeleteAllElements();
        void UpdateElement(IElement Element);
    }

    public interface IElement
    {
        IGeometry Geometry { get; set; }
    }

    public interface IElementProperties
    {
        string Name { get; set; }
    }

    public interface IMarkerElement
    {
        IMarkerSymbol Symbol { get; set; }
    }

    public interface ILineElement
    {
        ILineSymbol Symbol { get; set; }
    }

    public interface IFillShapeElement
    {
        IFillSymbol Symbol { get; set; }
    }
    #endregion

    public class FeatureLayerClass : IGeoFeatureLayer
    {
        public FeatureLayerClass()
        {
            Visible = true;
        }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public IFeatureClass FeatureClass { get; set; }
        public IFeatureRenderer Renderer { get; set; }
    }

    public class SimpleRendererClass : ISimpleRenderer
    {
        public ISymbol Symbol { get; set; }
    }

    public abstract class Element : IElement, IElementProperties
    {
        public IGeometry Geometry { get; set; }
        public string Name { get; set; }
        internal abstract ISymbol ElementSymbol { get; }
    }

    public class MarkerElementClass : Element, IMarkerElement
    {
        public IMarkerSymbol Symbol { get; set; }
        internal override ISymbol ElementSymbol { get { return Symbol; } }
    }

    public class LineElementClass : Element, ILineElement
    {
        public ILineSymbol Symbol { get; set; }
        internal override ISymbol ElementSymbol { get { return Symbol; } }
    }

    public class PolygonElementClass : Element, IFillShapeElement
    {
        public IFillSymbol Symbol { get; set; }
        internal override ISymbol ElementSymbol { get { return Symbol; } }
    }

    /// <summary>The map: layers (index 0 on top), the feature selection, graphics, and the visible extent.</summary>
    public class MapClass : IMap, IActiveView, IGraphicsContainer
    {
        private readonly List<ILayer> m_Layers = new List<ILayer>();
        internal readonly List<Tuple<ILayer, IFeature>> Selection = new List<Tuple<ILayer, IFeature>>();
        internal readonly List<IElement> Elements = new List<IElement>();
        private readonly ScreenDisplayClass m_ScreenDisplay = new ScreenDisplayClass();

        public int LayerCount { get { return m_Layers.Count; } }
        public ILayer get_Layer(int Index) { return m_Layers[Index]; }
        public void AddLayer(ILayer Layer) { m_Layers.Insert(0, Layer); Refresh(); }
        /// <summary>
        /// Always 0 in this stub, whereas ArcGIS lets the map's reference scale be set; 0 there
        /// means no reference scale.
        /// </summary>
        public double ReferenceScale { get { return 0; } }
        public ISpatialReference SpatialReference { get; set; }

        /// <summary>Scale 1:N at 96 dpi, the map units being meters.</summary>
        public double MapScale
        {
            get { return m_ScreenDisplay.Transformation.Resolution * 96 / 0.0254; }
        }

        public void SelectFeature(ILayer Layer, IFeature Feature)
        {
            Selection.Add(Tuple.Create(Layer, Feature));
        }

        public void ClearSelection()
        {
            Selection.Clear();
        }

        public IEnvelope Extent
        {
            get { return m_ScreenDisplay.Transformation.VisibleBounds; }
            set { m_ScreenDisplay.Transformation.VisibleBounds = value; }
        }

        public IScreenDisplay ScreenDisplay { get { return m_ScreenDisplay; } }
        public IGraphicsContainer GraphicsContainer { get { return this; } }

        /// <summary>
        /// Ignores the phase, data and envelope and invalidates the whole control, whereas ArcGIS
        /// redraws only the given phase within the given envelope.
        /// </summary>
        public void PartialRefresh(esriViewDrawPhase phase, object Data, IEnvelope envelope)
        {
            Refresh();
        }

        public void Refresh()
        {
            if (m_ScreenDisplay.Control != null) m_ScreenDisplay.Control.Invalidate();
        }

        public void AddElement(IElement Element, int zorder)
        {
            Elements.Add(Element);
        }

        public void DeleteAllElements()
        {
            Elements.Clear();
        }

        public void UpdateElement(IElement Element)
        {
            Refresh();
        }
    }
}
