/*
 * Runs the polygon edit tool against a square on the polygon layer: a click inside selects it, a
 * drag moves one vertex or the whole ring, context-menu items insert and delete nodes, and the
 * Delete key removes the feature. Each step asserts the stored ring left by the step before, so
 * the order of steps matters. The other tests check that the property panel follows the vertex
 * under the mouse, that node deletion is refused on a triangle, and that a panel delete with a bad
 * index shows an error and leaves the ring unchanged.
 */
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorCommandLib;
using IXVOTEC.TELVOZO.EditorFramework;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapEditPolygonTests : EditorTestBase
    {
        [Fact]
        public void SelectThenDragVertexMoveInsertDeleteNodeAndDelete()
        {
            AddFeature(Host.PolygonLayer, 100, 100, 100, 400, 400, 400, 400, 100);
            var tool = Use<MapEditPolygon>();
            Click(250, 250);                       // selects the polygon

            // Hovering on the corner before pressing starts a vertex drag, so only (400,400)
            // moves, by (100,100), to (500,500).
            Move(400, 400);
            Down(400, 400);
            Move(500, 500, 1);
            Up(500, 500);
            MapDrawPolygonTests.AssertRing(Features(Host.PolygonLayer)[0], 100, 100, 100, 400, 500, 500, 400, 100);

            // Pressing inside, away from any vertex, moves the whole ring: each vertex shifts by
            // (0,50), e.g. (100,100) becomes (100,150).
            Move(250, 250);
            Down(250, 250);
            Move(250, 300, 1);
            Up(250, 300);
            MapDrawPolygonTests.AssertRing(Features(Host.PolygonLayer)[0], 100, 150, 100, 450, 500, 550, 400, 150);

            // right click on an edge, then 插入节点
            Move(100, 300);
            // (100,300) lies on the edge from (100,150) to (100,450), so the new node is inserted
            // between those two vertices.
            Up(100, 300, 2);
            Menu(tool, "mnuAddNode");
            MapDrawPolygonTests.AssertRing(Features(Host.PolygonLayer)[0], 100, 150, 100, 300, 100, 450, 500, 550, 400, 150);

            // Hovering on (500,550) makes it the node that mnuDeleteNode removes.
            Move(500, 550);
            Menu(tool, "mnuDeleteNode");
            MapDrawPolygonTests.AssertRing(Features(Host.PolygonLayer)[0], 100, 150, 100, 300, 100, 450, 400, 150);

            Key(Keys.Delete);
            Assert.Empty(Features(Host.PolygonLayer));
        }

        [Fact]
        public void VertexUnderTheMouseIsTheOneThePanelShows()
        {
            AddFeature(Host.PolygonLayer, 100, 100, 100, 400, 400, 400, 400, 100);
            Use<MapEditPolygon>();
            Click(250, 250);
            Move(100, 100);
            Move(400, 400);
            // In ring order (100,100), (100,400), (400,400), the corner at (400,400) has index 2.
            Assert.Equal("2", Host.PropertyPanel.TxtIndex.Text);
            Assert.Equal("400", Host.PropertyPanel.TxtX.Text);
        }

        /// <summary>Both polygon tools refuse 删除节点 on a triangle (four points, closing point included).</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteNodeIsRefusedWhenTooFewVertices(bool editTool)
        {
            // Two clicks and a double click draw a triangle whose stored ring has four points,
            // counting the closing point.
            EditorCmdToolBase tool = Use<MapDrawPolygon>();
            Click(100, 100);
            Click(400, 100);
            DblClick(250, 400);
            if (editTool)
            {
                tool = Use<MapEditPolygon>();
                // A click inside the triangle selects it for the edit tool.
                Click(250, 200);
            }
            string message = null;
            Answer(box => { message = MapDrawArcTests.MessageText(box); Press(box, "OK"); });
            // Hover over the apex so that it is the node the menu tries to delete.
            Move(250, 400);
            Menu(tool, "mnuDeleteNode");
            Assert.Equal("结点过少不能再进行删除!", message);
            Assert.Equal(4, Vertices(Features(Host.PolygonLayer)[0]).Length);
        }

        [Fact]
        public void PanelDeleteOfAVertexThatIsNotThereShowsTheErrorAndChangesNothing()
        {
            AddFeature(Host.PolygonLayer, 100, 100, 100, 400, 400, 400, 400, 100);
            Use<MapEditPolygon>();
            Click(250, 250);
            string message = null;
            Answer(box => { message = MapDrawArcTests.MessageText(box); Press(box, "OK"); });
            // Index 9 is past the five stored points: four corners plus the closing point.
            Host.PropertyPanel.TxtIndex.Text = "9";
            ((Button)Host.PropertyPanel.Controls["Btn2"]).PerformClick();   // 删除节点
            Assert.StartsWith("在编辑多边形过程中发生错误", message);
            Assert.Equal(5, Vertices(Features(Host.PolygonLayer)[0]).Length);
        }
    }
}
