/*
 * Exercises MapDrawPolygon: a ring is ended by Enter or by a double-click; then one vertex or the
 * whole polygon is dragged, and nodes or the polygon are deleted from the context menu. A second
 * test checks that a click just outside the current polygon starts a new one, which is reported
 * through OnEditEntityAddVertexNode.
 */
using System.Linq;
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorCommandLib;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawPolygonTests : EditorTestBase
    {
        /// <summary>The polygon's ring is closed and holds these corners (in any order and start).</summary>
        internal static void AssertRing(ESRI.ArcGIS.Geodatabase.IFeature polygon, params double[] xy)
        {
            // A ring of n corners has n + 1 vertices, because the closing vertex repeats the
            // first; each corner may sit anywhere in it, within 2 units.
            var v = Vertices(polygon);
            Assert.Equal(xy.Length / 2 + 1, v.Length);
            Near(v[0].X, v[0].Y, v[v.Length - 1]);
            for (int i = 0; i < xy.Length; i += 2)
                Assert.Contains(v, p => System.Math.Abs(p.X - xy[i]) <= 2 && System.Math.Abs(p.Y - xy[i + 1]) <= 2);
        }

        [Fact]
        public void DrawByEnterOrDoubleClickThenDragVertexMoveDeleteNodeAndFeature()
        {
            var tool = Use<MapDrawPolygon>();
            Click(100, 600);
            Click(300, 600);
            Click(200, 800);
            // Enter ends the ring after three corners.
            Key(Keys.Enter);
            AssertRing(Features(Host.PolygonLayer).Single(), 100, 600, 300, 600, 200, 800);

            Click(100, 100);
            Click(400, 100);
            Click(400, 400);
            // The double-click adds (100,400) as the fourth corner.
            DblClick(100, 400);
            Assert.Equal(2, Features(Host.PolygonLayer).Length);
            AssertRing(Features(Host.PolygonLayer)[1], 100, 100, 400, 100, 400, 400, 100, 400);

            // drag the vertex (400,400)
            Move(400, 400);
            // Pressing on the vertex (400,400) and dragging moves only that corner, to (500,500).
            Down(400, 400);
            Move(500, 500, 1);
            Up(500, 500);
            AssertRing(Features(Host.PolygonLayer)[1], 100, 100, 400, 100, 500, 500, 100, 400);

            // drag the whole polygon from inside
            Move(250, 250);
            // A press inside the ring moves the whole polygon; a drag of +50 in x shifts every
            // corner, e.g. 400 → 450 and 500 → 550.
            Down(250, 250);
            Move(300, 250, 1);
            Up(300, 250);
            AssertRing(Features(Host.PolygonLayer)[1], 150, 100, 450, 100, 550, 500, 150, 400);

            // menu: 删除节点 on the vertex under the mouse, then 删除图元
            Move(550, 500);
            // The menu item is clicked directly and acts on the vertex under the mouse, (550,500).
            Menu(tool, "mnuDeleteNode");
            AssertRing(Features(Host.PolygonLayer)[1], 150, 100, 450, 100, 150, 400);
            // Deleting the polygon just edited leaves only the first one.
            Menu(tool, "mnuDeleteFeature");
            AssertRing(Features(Host.PolygonLayer).Single(), 100, 600, 300, 600, 200, 800);
        }

        [Fact]
        public void ClickJustOutsideTheCurrentPolygonStartsANewOneAndLeavesTheCurrentOneAlone()
        {
            var tool = Use<MapDrawPolygon>();
            Click(100, 100);
            Click(400, 100);
            Click(400, 400);
            DblClick(100, 400);

            var indexes = new System.Collections.Generic.List<int>();
            // Subscribed after the first polygon, so only the new polygon's vertex additions are
            // counted.
            tool.OnEditEntityAddVertexNode += (p, i) => indexes.Add(i);
            Move(400, 400);                        // over the current polygon's vertex 2
            Move(402, 250);                        // within the tolerance of the current polygon's edge
            // A click 2 units from the edge x = 400 starts a new polygon instead of editing the
            // current one.
            Click(402, 250);
            Click(600, 250);
            Click(600, 400);
            DblClick(450, 450);
            Assert.Equal(new[] { 0, 1, 2, 3 }, indexes);   // the new polygon's vertices, counted from 0
            Move(500, 350);                        // right click inside the new polygon, then a left click there
            // Button 2 released: a right click inside the new polygon. The following left click
            // there must not change any polygon either.
            Up(500, 350, 2);
            Move(500, 350);
            Click(500, 350);

            var polygons = Features(Host.PolygonLayer);
            Assert.Equal(2, polygons.Length);
            AssertRing(polygons[0], 100, 100, 400, 100, 400, 400, 100, 400);
            // The first polygon is unchanged, and the new one holds the four points clicked for
            // it.
            AssertRing(polygons[1], 402, 250, 600, 250, 600, 400, 450, 450);
        }
    }
}
