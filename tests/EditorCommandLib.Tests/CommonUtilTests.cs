/*
 * Tests CommonUtil's static helpers against the live example host: finding a feature near a point
 * within a tolerance, resetting a feature's attributes, drawing graphic elements and vertex
 * markers, flashing geometries, and turning point sizes into map units. Features come from
 * AddFeature, and the graphics are read back from the map's private element list by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    /// <summary>CommonUtil on the host's map and layers.</summary>
    public class CommonUtilTests : EditorTestBase
    {
        private static IPoint Pt(double x, double y) { IPoint p = new PointClass(); p.PutCoords(x, y); return p; }

        /// <summary>
        /// Reads the map's private "Elements" list by reflection, so the test sees graphics exactly
        /// as the map holds them; a renamed field or a different map class makes this fail with an
        /// exception.
        /// </summary>
        private List<IElement> Elements()
        {
            return (List<IElement>)typeof(MapClass).GetField("Elements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.MapControl.Map);
        }

        [Fact]
        public void FindFeatureByLayerFindsOnlyWithinTheTolerance()
        {
            // A horizontal line on y = 100 from x 100 to 300.
            var line = AddFeature(Host.LineLayer, 100, 100, 300, 100);
            IActiveView view = Host.MapControl.ActiveView;
            // The point is 3 map units off the line, inside the tolerance of 5, so the line is
            // found.
            Assert.Equal(line.OID, CommonUtil.FindFeatureByLayer(5, view, Pt(200, 103), Host.LineLayer).OID);
            // 10 units off is beyond the tolerance of 5, so nothing is found.
            Assert.Null(CommonUtil.FindFeatureByLayer(5, view, Pt(200, 110), Host.LineLayer));
            // A null layer yields null instead of throwing.
            Assert.Null(CommonUtil.FindFeatureByLayer(5, view, Pt(200, 103), null));
        }

        [Fact]
        public void SetFeatureDefaultValueEmptiesStringsAndZeroesNumbers()
        {
            // The feature is created but never stored; values are set on it in memory only.
            var feature = Host.LineLayer.FeatureClass.CreateFeature();
            feature.set_Value(feature.Fields.FindField("NAME"), "旧");
            feature.set_Value(feature.Fields.FindField("CODE"), 7);
            // Returns true and resets the fields by type: the string field to "" and the integer
            // field to 0.
            Assert.True(CommonUtil.SetFeatureDefaultValue(feature));
            Assert.Equal("", feature.get_Value(feature.Fields.FindField("NAME")));
            Assert.Equal(0, System.Convert.ToInt32(feature.get_Value(feature.Fields.FindField("CODE"))));
        }

        [Fact]
        public void DrawVertexReplacesGraphicsWithOneMarkerPerVertexTheLastRed()
        {
            IActiveView view = Host.MapControl.ActiveView;
            IGeometry polygon = AddFeature(Host.PolygonLayer, 0, 0, 0, 10, 10, 10).ShapeCopy;
            // The element type follows the geometry (a polygon gives a PolygonElementClass), and
            // the last argument becomes its name.
            IElement element = CommonUtil.DrawGraphic(view, polygon, null, 1, 2, 3, 1, 0, "面");
            Assert.IsType<PolygonElementClass>(element);
            Assert.Equal("面", ((IElementProperties)element).Name);
            // A null geometry gives null and adds nothing, so the map holds only the polygon
            // element.
            Assert.Null(CommonUtil.DrawGraphic(view, null, null, 1, 2, 3, 1, 0, "空"));
            Assert.Single(Elements());

            IGeometry line = AddFeature(Host.LineLayer, 0, 0, 50, 0, 50, 50).ShapeCopy;
            // Every element is cast to MarkerElementClass below, so a surviving polygon element
            // would fail the test; this proves DrawVertex cleared the map's earlier graphics.
            CommonUtil.DrawVertex(view, line);
            var markers = Elements().Cast<MarkerElementClass>().ToArray();
            // One marker per vertex, in vertex order: (0,0), (50,0), (50,50).
            Assert.Equal(new[] { 0.0, 50, 50 }, markers.Select(m => ((IPoint)m.Geometry).X));
            // Only the last marker has red 255; the others have 0.
            Assert.Equal(new[] { 0, 0, 255 }, markers.Select(m => ((IRgbColor)m.Symbol.Color).Red));
        }

        [Fact]
        public void FlashGeometryRunsForPointLineAndPolygon()
        {
            // Passes as long as FlashGeometry does not throw; for the point layer AddFeature uses
            // only the first pair, (0,0).
            foreach (var layer in new[] { Host.PointLayer, Host.LineLayer, Host.PolygonLayer })
                CommonUtil.FlashGeometry(AddFeature(layer, 0, 0, 0, 10, 10, 10).ShapeCopy, Host.MapControl.ActiveView);
        }

        [Fact]
        public void RefreshSizesArePointSizesInMapUnits()
        {
            IMap map = Host.MapControl.Map;
            // Map units per pixel, times 96/72 pixels per point. For example, if 1000 map units
            // span 800 pixels, that is 1.25 units per pixel and about 1.667 units per point.
            double mapUnitsPerPoint = 1000.0 / (Px(1000, 0).X - Px(0, 0).X) * 96 / 72;   // 1 pt = 96/72 px
            // The vertex marker size is 10 points, converted to map units, to within 1%.
            Assert.InRange(CommonUtil.GetVertexMapSize(map) / (10 * mapUnitsPerPoint), 0.99, 1.01);
            // With the layer's starting renderer, the refresh expand size is 0.
            Assert.Equal(0, CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)Host.LineLayer, map));
            ((IGeoFeatureLayer)Host.LineLayer).Renderer = new SimpleRendererClass { Symbol = new SimpleLineSymbolClass { Width = 6 } };
            // After a simple line symbol of width 6 is set, the expand size is those 6 points in
            // map units.
            Assert.InRange(CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)Host.LineLayer, map) / (6 * mapUnitsPerPoint), 0.99, 1.01);
        }
    }
}
