/*
 * MapDrawBezierCurve stores a curve made of many vertices that passes through each clicked point;
 * a double-click adds its point as the end, while Enter ends at the last click.
 */
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorCommandLib;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawBezierCurveTests : EditorTestBase
    {
        [Fact]
        public void ClicksThenDoubleClickOrEnterStoreCurveThroughThePoints()
        {
            Use<MapDrawBezierCurve>();
            Click(100, 100);
            Click(200, 300);
            Click(300, 100);
            // The double-click adds (400,300) as the fourth and last point.
            DblClick(400, 300);

            var lines = Features(Host.LineLayer);
            Assert.Single(lines);
            var v = Vertices(lines[0]);
            Near(100, 100, v[0]);
            Near(400, 300, v[v.Length - 1]);
            // More than 10 vertices means the curve was split into many vertices rather than
            // stored as the four clicked points.
            Assert.True(v.Length > 10);
            // passes through the clicked points, but bends away from the straight legs
            Assert.Contains(v, p => MapDrawCircleTests.Dist(p, 200, 300) < 2);
            Assert.Contains(v, p => MapDrawCircleTests.Dist(p, 300, 100) < 2);
            // The clicks span x 100 to 400, so a vertex more than 4 units outside them shows the
            // curve swings past its ends.
            Assert.Contains(v, p => p.X < 96 || p.X > 404);

            Click(100, 600);
            Click(200, 800);
            Click(300, 600);
            // Enter ends after three points, so the curve ends at the last click, (300,600).
            Key(Keys.Enter);
            lines = Features(Host.LineLayer);
            Assert.Equal(2, lines.Length);
            v = Vertices(lines[1]);
            Near(100, 600, v[0]);
            Near(300, 600, v[v.Length - 1]);
            Assert.True(v.Length > 10);
        }
    }
}
