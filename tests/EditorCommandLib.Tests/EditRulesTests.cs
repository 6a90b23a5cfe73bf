/*
 * Checks editing rules the tools share, as seen through MapDrawPoint. LayerCanBeEditedControl's
 * verdict on the current layer and on single features is tested first; then the warning and
 * message shown when no feature may be made, and the snapping of clicks onto a nearby line vertex.
 */
using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.SubSystemManager;
using Xunit;

namespace EditorCommandLib.Tests
{
    /// <summary>Rules shared by the tools: editable layer, snapping.</summary>
    public class EditRulesTests : EditorTestBase
    {
        [Theory]
        [InlineData(false, LayerEditType.Normal)]     // workspace edit session stopped
        [InlineData(true, LayerEditType.LayerNull)]   // point layer hidden: no edited layer
        public void ToolOnALayerThatCannotBeEditedWarnsAndStoresNothing(bool hideLayer, LayerEditType expected)
        {
            // The control is built on the host's editor bus before any tool is picked. Its
            // LayerEditTypeValue changes after each Use, so it follows what picking a tool reports
            // on that bus.
            var control = new LayerCanBeEditedControl(Host.EditorBus);
            var feature = AddFeature(Host.PointLayer, 500, 500);
            Use<MapDrawPoint>();
            Assert.Equal(LayerEditType.LayerEditable, control.LayerEditTypeValue);
            Assert.True(control.IsInputFeatureCanBeEdited(feature));
            // A null feature is never editable.
            Assert.False(control.IsInputFeatureCanBeEdited(null));

            // The edit session is stopped without saving its edits; the InlineData gives the
            // verdict expected in each case.
            if (hideLayer) Host.PointLayer.Visible = false; else Host.WorkspaceEdit.StopEditing(false);
            // The tool is picked again so that the control is handed the new layer state.
            Use<MapDrawPoint>();
            Assert.Equal(expected, control.LayerEditTypeValue);
            Assert.False(control.IsInputFeatureCanBeEdited(feature));

            bool warned = false;
            // The warning box is modal and blocks the click, so the answer is armed before the
            // click, and its timer presses OK.
            Answer(box => { warned = true; Press(box, "OK"); });
            Click(100, 200);
            Assert.True(warned);
            Assert.Equal("当前图层不能新建图元", Host.OperateResultMsg);
            // The click stored nothing; only the feature added at the start is left.
            Assert.Single(Features(Host.PointLayer));
        }

        [Fact]
        public void PointClickedNearALineVertexSnapsOntoIt()
        {
            AddFeature(Host.LineLayer, 100, 100, 300, 300);
            // Snapping looks through the map's layers, so this layer at the top must be passed
            // over without failing.
            Host.MapControl.AddLayer(new ESRI.ArcGIS.Carto.FeatureLayerClass { Name = "数据源缺失" }, 0);   // a visible layer without its data
            Use<MapDrawPoint>();
            Click(102, 101);   // within the tolerance (view width / 200)
            Click(120, 100);   // outside it
            var points = Features(Host.PointLayer);
            // The click at (102,101) was about 2.2 units from the vertex (100,100), inside the
            // tolerance of 5, so it lands exactly on the vertex.
            Assert.Equal(100, ((IPoint)points[0].Shape).X);
            Assert.Equal(100, ((IPoint)points[0].Shape).Y);
            // The click at (120,100) is about 14 units from the line y = x and 20 from its nearest
            // vertex, so it stays where it was clicked.
            Near(120, 100, (IPoint)points[1].Shape);
        }
    }
}
