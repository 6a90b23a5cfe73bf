/*
 * Drives the polyline edit tool on line-layer features by mouse, context menu and property panel.
 * The actions are dragging a vertex or the whole line, inserting, deleting and selecting nodes,
 * breaking a line in two, and deleting it. Refusals on a two-vertex line and at an end vertex are
 * checked as well. Panel fills the panel's text boxes and presses a button, and Line reads back
 * the stored vertices, so each assertion sees the state that the previous step stored.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapEditPolylineTests : EditorTestBase
    {
        /// <summary>Types the vertex into the property panel and clicks its button Btn0..Btn4 (修改/插入/删除/选择节点, 打断线).</summary>
        private void Panel(int button, int index, double x = 0, double y = 0, double z = 0)
        {
            var panel = Host.PropertyPanel;
            panel.TxtIndex.Text = index.ToString();
            panel.TxtX.Text = x.ToString();
            panel.TxtY.Text = y.ToString();
            panel.TxtZ.Text = z.ToString();
            ((Button)panel.Controls["Btn" + button]).PerformClick();
        }

        /// <summary>
        /// Indexes features in the order Features returns them; after a break, 0 and 1 are the two
        /// parts.
        /// </summary>
        private IPoint[] Line(int i = 0) { return Vertices(Features(Host.LineLayer)[i]); }

        [Fact]
        public void ClickSelectsLineThenDragVertexAndLineInsertDeleteNodeBreakAndDelete()
        {
            AddFeature(Host.LineLayer, 100, 100, 300, 100, 500, 100);
            var tool = Use<MapEditPolyline>();
            Click(200, 100);                       // select the line

            Move(300, 100);                        // over vertex 1: drag it
            Down(300, 100); Move(300, 300, 1); Up(300, 300);
            var v = Line();
            Near(300, 300, v[1]);

            Move(200, 200);                        // on the first segment: drag the line
            Down(200, 200); Move(250, 150, 1); Up(250, 150);
            var moved = Line();
            // The drag from (200,200) to (250,150) shifts each vertex by about (+50,−50), e.g.
            // (300,300) becomes (350,250); the ranges allow two units either way.
            for (int i = 0; i < 3; i++) { Assert.InRange(moved[i].X - v[i].X, 48, 52); Assert.InRange(moved[i].Y - v[i].Y, -52, -48); }

            // After the line drag the second segment runs from (350,250) to (550,50), and at x=450
            // it passes y=150.
            Move(450, 150);                        // right click on the second segment, 插入节点
            Up(450, 150, 2);
            Menu(tool, "mnuAddNode");
            v = Line();
            Assert.Equal(4, v.Length);
            Near(450, 150, v[2]);

            // moved[1] is (350,250); deleting it leaves three vertices, and the inserted (450,150)
            // moves down to index 1.
            Move(moved[1].X, moved[1].Y);          // over vertex 1, 删除节点
            Menu(tool, "mnuDeleteNode");
            v = Line();
            Assert.Equal(3, v.Length);
            Near(450, 150, v[1]);

            // Breaking at the middle vertex gives two two-vertex parts that share (450,150).
            Move(450, 150);                        // over the middle vertex, 打断图元 (Yes)
            Answer(f => Press(f, "Yes"));
            Menu(tool, "mnuBreakFeature");
            var parts = Features(Host.LineLayer).Select(Vertices).ToArray();
            Assert.Equal(2, parts.Length);
            Assert.All(parts, p => Assert.Equal(2, p.Length));
            Near(450, 150, parts[0][1]); Near(450, 150, parts[1][0]);

            // The part left over starts at the break point (450,150).
            Menu(tool, "mnuDeleteFeature");        // deletes the selected line: the first part
            Near(450, 150, Vertices(Features(Host.LineLayer).Single())[0]);
        }

        [Fact]
        public void PropertyPanelModifiesInsertsDeletesSelectsVertexAndBreaksLine()
        {
            AddFeature(Host.LineLayer, 100, 100, 300, 100, 500, 100);
            Use<MapEditPolyline>();
            Click(200, 100);

            // Sets vertex 1 to (300,250) with Z 7.
            Panel(0, 1, 300, 250, 7);              // 修改节点
            var v = Line();
            Assert.Equal(new[] { 300.0, 250, 7 }, new[] { v[1].X, v[1].Y, v[1].Z });

            // Inserting at index 1 puts (200,50) before the old vertex 1, which shifts to index 2.
            Panel(1, 1, 200, 50);                  // 插入节点
            v = Line();
            Assert.Equal(4, v.Length);
            Assert.Equal(new[] { 200.0, 50 }, new[] { v[1].X, v[1].Y });

            // Deleting index 1 removes the inserted (200,50), so the X values are back to 100,
            // 300, 500.
            Panel(2, 1);                           // 删除节点
            v = Line();
            Assert.Equal(new[] { 100.0, 300, 500 }, v.Select(p => p.X));

            // The list item is selected before the button is pressed; the assert below checks that
            // the selection is still there afterwards.
            Host.PropertyPanel.VertexList.Items[1].Selected = true;
            Panel(3, 1);                           // 选择节点: a marker on vertex 1, after the vertex marks; the list keeps it selected
            Assert.Equal(1, Host.PropertyPanel.VertexList.SelectedIndices[0]);
            // Reads the map's non-public Elements list through reflection; the marker is expected
            // to be its last element.
            var elements = (System.Collections.Generic.List<IElement>)typeof(MapClass)
                .GetField("Elements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.MapControl.Map);
            var marker = (IPoint)elements.Last().Geometry;
            Assert.Equal(new[] { 300.0, 250 }, new[] { marker.X, marker.Y });

            // Breaking at vertex 1, (300,250), gives parts that share X 300.
            Answer(f => Press(f, "Yes"));          // 打断线 at vertex 1
            Panel(4, 1);
            var parts = Features(Host.LineLayer).Select(Vertices).ToArray();
            Assert.Equal(new[] { 100.0, 300 }, parts[0].Select(p => p.X));
            Assert.Equal(new[] { 300.0, 500 }, parts[1].Select(p => p.X));
        }

        // A two-vertex line keeps its nodes; a line is not broken at an end vertex (menu and panel alike).
        [Fact]
        public void RefusesNodeDeleteOnTwoVertexLineAndBreakAtEndVertex()
        {
            // Feature 0 has two vertices and feature 1 has three; Line(0) and Line(1) read them in
            // that order.
            AddFeature(Host.LineLayer, 100, 100, 300, 100);
            AddFeature(Host.LineLayer, 100, 500, 300, 500, 500, 500);
            var tool = Use<MapEditPolyline>();
            Click(200, 100);
            Move(300, 100);
            // A new Answer comes before each action that is expected to show a refusal box.
            Answer(f => Press(f, "OK"));
            Menu(tool, "mnuDeleteNode");
            Assert.Equal(2, Line(0).Length);
            Answer(f => Press(f, "OK"));
            // Deleting vertex 0 through the panel is refused the same way as the menu delete.
            Panel(2, 0);
            Assert.Equal(2, Line(0).Length);

            // Hover before clicking so that the second line is the one under the mouse.
            Move(200, 500);
            Click(200, 500);                       // select the three-vertex line
            Move(500, 500);                        // over its end vertex
            Answer(f => Press(f, "OK"));
            Menu(tool, "mnuBreakFeature");
            Assert.Equal(2, Features(Host.LineLayer).Length);
            Answer(f => Press(f, "OK"));
            // The panel tries vertex 0, the other end; the menu tried the last vertex (500,500);
            // neither end breaks the line.
            Panel(4, 0);
            Assert.Equal(2, Features(Host.LineLayer).Length);
            Assert.Equal(3, Line(1).Length);
        }
    }
}
