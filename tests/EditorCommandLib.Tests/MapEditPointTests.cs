using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapEditPointTests : EditorTestBase
    {
        [Fact]
        public void ClickSelectsPointDragMovesItZoomAndDeleteRemoveIt()
        {
            AddFeature(Host.PointLayer, 100, 200);
            AddFeature(Host.LineLayer, 300, 400, 600, 600);
            var tool = Use<MapEditPoint>();
            Click(100, 200);                       // select; the tool's own move check arms the drag
            Down(100, 200);
            Move(302, 401, 1);                     // dropped within the snapping tolerance of the line's vertex
            Up(302, 401);
            // (302, 401) snaps to the line's vertex, so the point ends exactly at (300, 400) and
            // is compared without tolerance.
            Assert.Equal(300, ((IPoint)Features(Host.PointLayer)[0].Shape).X);
            Assert.Equal(400, ((IPoint)Features(Host.PointLayer)[0].Shape).Y);

            Menu(tool, "mnuZoomToCurFeature");     // extent = point expanded by a tenth of the view each side
            var extent = Host.MapControl.ActiveView.Extent;
            Assert.Equal(200, System.Math.Min(extent.Width, extent.Height), 0);   // the view keeps its aspect
            // The view is centred on the point.
            Near((extent.XMin + extent.XMax) / 2, (extent.YMin + extent.YMax) / 2, (IPoint)Features(Host.PointLayer)[0].Shape);

            Key(Keys.Delete);
            Assert.Empty(Features(Host.PointLayer));
        }

        [Fact]
        public void OnALayerThatCannotBeEditedOnlyThePressWarnsNotTheMouseMoves()
        {
            AddFeature(Host.PointLayer, 100, 200);
            Use<MapEditPoint>();
            // Ending the edit session without saving leaves the layer uneditable for the tool.
            Host.WorkspaceEdit.StopEditing(false);
            var texts = new System.Collections.Generic.List<string>();
            var timer = new Timer { Interval = 50 };   // answers every message box, as a user would
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Host && f.Visible && f.Modal);
                if (box == null) return;
                timer.Stop();
                texts.Add(MapDrawArcTests.MessageText(box));
                Press(box, "OK");
                // The timer restarts after each box, so any later box is recorded too; exactly one
                // text must be collected.
                timer.Start();
            };
            timer.Start();
            Move(300, 300);
            // The moves come before the press and must raise no box.
            Move(310, 300);
            Click(100, 200);
            timer.Dispose();
            Assert.Equal(new[] { "当前图层不能修改图元!" }, texts);
        }

        // Two points within the tolerance: the list dialog picks one (OK) or none (Cancel); Delete then removes the pick.
        [Theory]
        [InlineData(1, "确定", 1)]
        [InlineData(0, "取消", -1)]
        public void TwoPointsWithinToleranceAskWhichOne(int item, string button, int deleted)
        {
            // The points are 2 apart, and the click at (101, 100) is within tolerance of both.
            var points = new[] { AddFeature(Host.PointLayer, 100, 100), AddFeature(Host.PointLayer, 102, 100) };
            Use<MapEditPoint>();
            // The list dialog is answered with the given item and button before the click opens
            // it.
            Answer(f => { All(f).OfType<ListBox>().Single().SelectedIndex = item; Press(f, button); });
            Click(101, 100);
            Key(Keys.Delete);
            var left = Features(Host.PointLayer).Select(p => p.OID).ToArray();
            // deleted = -1 matches no index, so both points remain after Cancel.
            Assert.Equal(points.Where((p, i) => i != deleted).Select(p => p.OID), left);
        }
    }
}
