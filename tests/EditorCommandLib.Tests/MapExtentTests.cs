/*
 * Checks the extend tool. A click on a target line and then on an end of another line lengthens
 * that end along its own direction to the target and stores the new vertex. A ray that touches the
 * target only at the target's end vertex still extends, and a ray that misses leaves the line
 * unchanged and shows a message. StoredAt runs a spatial search on the line layer to prove that
 * the new segments were stored.
 */
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapExtentTests : EditorTestBase
    {
        private IFeature StoredAt(double x, double y)
        {
            IPoint p = new PointClass();
            p.PutCoords(x, y);
            return CommonUtil.FindFeatureByLayer(1, Host.MapControl.ActiveView, p, Host.LineLayer);
        }

        [Fact]
        public void ClickTargetThenLineEndExtendsThatEndToTheTarget()
        {
            AddFeature(Host.LineLayer, 500, 100, 500, 900);   // target at x=500
            AddFeature(Host.LineLayer, 50, 100, 50, 900);     // target at x=50
            var line = AddFeature(Host.LineLayer, 100, 400, 300, 500);
            Use<MapExtent>();

            Click(500, 200);   // target
            Click(300, 500);   // its To end: ray (100,400)->(300,500) meets x=500 at y=600
            Click(50, 800);
            Click(100, 400);   // its From end meets x=50 at y=375

            // The new From vertex is added at the start and the new To vertex at the end. The
            // slope is 0.5, so going back from (100,400) to x=50 gives y=375.
            var v = Vertices(Features(Host.LineLayer).Single(f => f.OID == line.OID));
            Assert.Equal(4, v.Length);
            Near(50, 375, v[0]);
            Near(100, 400, v[1]);
            Near(300, 500, v[2]);
            Near(500, 600, v[3]);
            // stored: a spatial search finds the line on both new segments
            Assert.Equal(line.OID, StoredAt(75, 387.5).OID);
            // (400,550) is the midpoint of the new To segment, from (300,500) to (500,600).
            Assert.Equal(line.OID, StoredAt(400, 550).OID);
        }

        [Fact]
        public void RayMeetingTheTargetAtItsEndVertexExtendsToIt()
        {
            // The ray along y=100 meets the target exactly at its From vertex (500,100).
            AddFeature(Host.LineLayer, 500, 100, 500, 500);   // target: its From vertex on the ray
            var line = AddFeature(Host.LineLayer, 100, 100, 300, 100);
            Use<MapExtent>();

            Click(500, 300);
            Click(300, 100);

            var v = Vertices(Features(Host.LineLayer).Single(f => f.OID == line.OID));
            // Only the To end was clicked, so one vertex is appended.
            Assert.Equal(3, v.Length);
            Near(500, 100, v[2]);
        }

        [Fact]
        public void LinesThatNeverCrossChangeNothing()
        {
            AddFeature(Host.LineLayer, 500, 100, 500, 300);
            var line = AddFeature(Host.LineLayer, 100, 400, 300, 500);   // its ray passes x=500 at y=600
            Use<MapExtent>();
            string message = null;
            Answer(box => { message = box.Text; Press(box, "OK"); });

            Click(500, 200);
            Click(300, 500);

            // The message box title is checked.
            Assert.Equal("系统提示！", message);   // 不相交,无法延伸
            var v = Vertices(Features(Host.LineLayer).Single(f => f.OID == line.OID));
            // The missed line keeps its two vertices and its end at (300,500).
            Assert.Equal(2, v.Length);
            Near(300, 500, v[1]);
        }
    }
}
