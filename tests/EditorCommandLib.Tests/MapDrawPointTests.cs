/*
 * MapDrawPoint stores a point with each click; pressing on the point and dragging moves it, and
 * Delete removes the current point.
 */
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorCommandLib;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawPointTests : EditorTestBase
    {
        [Fact]
        public void ClickCreatesPointThenDragMovesItAndDeleteRemovesIt()
        {
            Use<MapDrawPoint>();
            Click(100, 200);
            var points = Features(Host.PointLayer);
            Assert.Single(points);
            Near(100, 200, (IPoint)points[0].Shape);

            // The test hovers over the point before pressing on it, as a user would.
            Move(100, 200);
            Down(100, 200);
            Move(300, 400, 1);
            Up(300, 400);
            // The stored point moved with the drag; no second point was made.
            Near(300, 400, (IPoint)Features(Host.PointLayer)[0].Shape);

            // Delete removes the point just created and moved.
            Key(Keys.Delete);
            Assert.Empty(Features(Host.PointLayer));
        }
    }
}
