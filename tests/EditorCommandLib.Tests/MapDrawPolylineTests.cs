/*
 * Exercises MapDrawPolyline: drawing a line, dragging a vertex or the whole line, and the context
 * menu items that insert or delete a node, break the line and delete it. Also covers Enter ending
 * a line and passing it to the property panel, and the print preview of the current line read back
 * from the preview page.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawPolylineTests : EditorTestBase
    {
        [Fact]
        public void DrawThenDragVertexAndLineInsertDeleteNodeBreakAndDelete()
        {
            var tool = Use<MapDrawPolyline>();
            Click(100, 100);
            Click(300, 100);
            // The double-click adds its point as the third and last vertex.
            DblClick(500, 100);
            var v = Vertices(Features(Host.LineLayer).Single());
            Assert.Equal(3, v.Length);
            Near(100, 100, v[0]); Near(300, 100, v[1]); Near(500, 100, v[2]);

            Move(300, 100);                        // over vertex 1: drag it
            Down(300, 100); Move(300, 300, 1); Up(300, 300);
            v = Vertices(Features(Host.LineLayer).Single());
            Near(300, 300, v[1]);

            Move(200, 200);                        // on the first segment: drag the line
            // Dragging from a point on a segment moves the whole line by (+50, −50).
            Down(200, 200); Move(250, 150, 1); Up(250, 150);
            var moved = Vertices(Features(Host.LineLayer).Single());
            // Each vertex moved 50 right and 50 down, within 2 units.
            for (int i = 0; i < 3; i++) { Assert.InRange(moved[i].X - v[i].X, 48, 52); Assert.InRange(moved[i].Y - v[i].Y, -52, -48); }

            // After the move the vertices are (150,50), (350,250) and (550,50); (450,150) is the
            // middle of the second segment.
            Move(450, 150);                        // right click on the second segment, 插入节点
            Up(450, 150, 2);
            // The node is inserted at the mouse point as vertex 2.
            Menu(tool, "mnuAddNode");
            v = Vertices(Features(Host.LineLayer).Single());
            Assert.Equal(4, v.Length);
            Near(450, 150, v[2]);

            Move(moved[1].X, moved[1].Y);          // over vertex 1, 删除节点
            // Deleting vertex 1, (350,250), makes (450,150) vertex 1.
            Menu(tool, "mnuDeleteNode");
            v = Vertices(Features(Host.LineLayer).Single());
            Assert.Equal(3, v.Length);
            Near(450, 150, v[1]);

            Move(450, 150);                        // over the middle vertex, 打断图元 (Yes)
            // Breaking asks for a confirmation that is modal, so the Yes answer is armed first.
            Answer(f => Press(f, "Yes"));
            Menu(tool, "mnuBreakFeature");
            var parts = Features(Host.LineLayer).Select(Vertices).ToArray();
            Assert.Equal(2, parts.Length);
            Assert.All(parts, p => Assert.Equal(2, p.Length));
            // Both parts share the break vertex (450,150): it ends the first part and starts the
            // second.
            Near(450, 150, parts[0][1]); Near(450, 150, parts[1][0]);

            Menu(tool, "mnuDeleteFeature");        // deletes the tool's feature: the first part
            var left = Features(Host.LineLayer).Single();
            // The part left starts at (450,150), so it is the second part.
            Near(450, 150, Vertices(left)[0]);
        }

        [Fact]
        public void EnterEndsTheLineAsADoubleClickDoesAndMakesItTheCurrentFeature()
        {
            Use<MapDrawPolyline>();
            Click(100, 100);
            Click(300, 300);
            Click(500, 100);
            // Enter ends the line after three clicks, like a double-click.
            Key(Keys.Enter);
            Assert.Equal(3, Vertices(Features(Host.LineLayer).Single()).Length);
            // The panel's vertex list holds one item per vertex of the new line.
            Assert.Equal(3, Host.PropertyPanel.VertexList.Items.Count);   // the created event reached the panel
            // Delete removes the line, which proves Enter made it the current feature.
            Key(Keys.Delete);
            Assert.Empty(Features(Host.LineLayer));
        }

        [Fact]
        public void PrintPreviewDrawsTheCurrentLineOnThePageWithYUp()
        {
            var tool = Use<MapDrawPolyline>();
            Click(100, 100);
            Click(300, 300);
            DblClick(500, 100);
            Bitmap page = null;
            Form preview = null;
            // Instead of letting the dialog render the page, the document is printed again to a
            // PreviewPrintController, whose first page image is kept; the dialog is then closed.
            Answer(f =>                            // the preview's page, as the dialog shows it; then close it
            {
                preview = f;
                var controller = new PreviewPrintController();
                PrintDocument document = ((PrintPreviewDialog)f).Document;
                document.PrintController = controller;
                document.Print();
                page = (Bitmap)controller.GetPreviewPageInfo()[0].Image;
                f.Close();
            });
            Menu(tool, "mnuPreviewGeometry");      // 打印预览线图元
            Assert.NotNull(page);
            Assert.True(preview.IsDisposed);
            // Ink is every pixel that is mostly opaque and darker than mid brightness.
            var ink = (from x in Enumerable.Range(0, page.Width) from y in Enumerable.Range(0, page.Height)
                       let c = page.GetPixel(x, y) where c.A > 128 && c.GetBrightness() < 0.5f select new Point(x, y)).ToList();
            Assert.NotEmpty(ink);
            int left = ink.Min(p => p.X), right = ink.Max(p => p.X), top = ink.Min(p => p.Y), bottom = ink.Max(p => p.Y);
            Assert.InRange((right - left) / (double)(bottom - top), 1.9, 2.1);     // the 400 x 200 envelope, to scale,
            // 100 pixels of blank page are left on the left and on the right.
            Assert.InRange(left, 99, 101); Assert.InRange(page.Width - right, 99, 101);   // fit to the 1-inch margins
            // The topmost ink sits near the middle of the width, so the apex, which has the
            // highest y, is drawn at the top of the page.
            Assert.InRange(ink.First(p => p.Y == top).X, (left + right) / 2 - 5, (left + right) / 2 + 5);  // the apex (300, 300) is on top
        }
    }
}
