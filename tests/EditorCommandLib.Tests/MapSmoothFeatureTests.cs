/*
 * Checks the smoothing tool: a click on a line opens a dialog, and the value typed in TxtInput is
 * the smoothing parameter. After OK, the stored line must match, point for point in X and Y, a
 * copy smoothed with IPolyline.Smooth(50) and keep its end points. After Cancel, the dialog is
 * disposed and the vertex count is unchanged.
 */
using System.Linq;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapSmoothFeatureTests : EditorTestBase
    {
        [Fact]
        public void ClickLineAndEnterParameterStoresTheSmoothedLine()
        {
            var line = AddFeature(Host.LineLayer, 100, 100, 200, 110, 300, 100, 400, 300, 500, 100);
            // ShapeCopy is used so that smoothing the expected line leaves the stored feature
            // unchanged.
            IPolyline expected = (IPolyline)line.ShapeCopy;
            expected.Smooth(50);   // 50 drops the 10-unit bend at (200,110)
            Use<MapSmoothFeature>();
            Answer(dlg =>
            {
                All(dlg).Single(c => c.Name == "TxtInput").Text = "50";
                Press(dlg, "确定");
            });

            Click(450, 200);

            var v = Vertices(Features(Host.LineLayer).Single());
            // Smoothing adds points, so the result has more than the five input vertices.
            Assert.True(v.Length > 5);
            Assert.Equal(XYCoordinates(expected), v.SelectMany(p => new[] { p.X, p.Y }));
            Near(100, 100, v[0]);
            Near(500, 100, v[v.Length - 1]);

            System.Windows.Forms.Form cancelled = null;   // cancelled, the dialog is let go and the line stays
            Answer(dlg => { cancelled = dlg; Press(dlg, "取消"); });
            // Clicks a middle vertex of the smoothed line so that the click lands on it.
            Click(v[v.Length / 2].X, v[v.Length / 2].Y);
            Assert.True(cancelled.IsDisposed);
            Assert.Equal(v.Length, Vertices(Features(Host.LineLayer).Single()).Length);
        }

        /// <summary>
        /// Flattens to X,Y pairs, leaving out Z, to match the flattening of the stored vertices in
        /// the comparison.
        /// </summary>
        private static double[] XYCoordinates(IPolyline line)
        {
            var points = (IPointCollection)line;
            return Enumerable.Range(0, points.PointCount).Select(points.get_Point).SelectMany(p => new[] { p.X, p.Y }).ToArray();
        }
    }
}
