/*
 * MapDrawCircle takes the press point as the centre and the drag distance as the radius, and on
 * release stores the circle as a closed line. Dist, the plain Euclidean distance, is shared by the
 * other drawing tests.
 */
using System.Linq;
using IXVOTEC.TELVOZO.EditorCommandLib;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawCircleTests : EditorTestBase
    {
        [Fact]
        public void PressDragReleaseStoresCircleAroundPressPoint()
        {
            Use<MapDrawCircle>();
            Down(300, 300);                                 // a press and release without a move: no circle, the tool goes on
            Up(300, 300);
            Down(500, 500);
            // Button 1 held while moving makes this a drag.
            Move(600, 500, 1);
            Up(600, 500);

            var lines = Features(Host.LineLayer);
            Assert.Single(lines);
            var v = Vertices(lines[0]);
            // Over 100 vertices means the circle is stored as a dense ring of points.
            Assert.True(v.Length > 100);
            Near(v[0].X, v[0].Y, v[v.Length - 1]);          // closed
            Assert.All(v, p => Assert.InRange(Dist(p, 500, 500), 98, 102));
            // The rightmost vertex is the centre's x plus the radius of 100.
            Assert.InRange(v.Max(p => p.X), 598, 602);
        }

        internal static double Dist(IPoint p, double x, double y)
        {
            return System.Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y));
        }
    }
}
