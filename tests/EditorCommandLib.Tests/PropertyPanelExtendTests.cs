using System;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using IXVOTEC.TELVOZO.EditorHost;
using Xunit;

namespace EditorCommandLib.Tests
{
    /// <summary>The property panel extends the selected line by survey data (MapEditPolyline's handlers).</summary>
    public class PropertyPanelExtendTests : EditorTestBase
    {
        // Line (100,100,Z4) -> (x2,y2,Z10); azimuth is in degrees clockwise from north, grade in degrees.
        [Theory]
        [InlineData("Btn5", 160, 180, "X=300,Y=400,Z=5", 300, 400, 5)]                    // XYZ
        [InlineData("Btn6", 160, 180, "Length=100,Grade=30,Azimuth=90", 246.60254038, 180, 60)] // slope length 100 at 30° to the east
        [InlineData("Btn7", 160, 180, "Z=-40,Grade=45,Azimuth=180", 160, 130, -40)]      // to Z -40 at 45° (the grade counts downward here)
        [InlineData("Btn8", 160, 180, "Length=50,Azimuth=270", 110, 180, 13)]            // same grade (6 per 100), new azimuth
        [InlineData("Btn9", 160, 180, "Length=50", 190, 220, 13)]                        // straight on, same grade
        [InlineData("Btn10", 160, 180, "Length=50,Grade=30", 190, 220, 35)]              // straight on, Z + 50·sin30°
        [InlineData("Btn11", 160, 180, "Length=50,Warp=90", 200, 150, 13)]               // line turned 90° clockwise, same grade
        public void PanelButtonAppendsComputedEndVertex(string button, double x2, double y2, string inputs, double ex, double ey, double ez)
        {
            // Worked numbers for (160,180): horizontal length 100 (60 east, 80 north), rise 6,
            // azimuth about 36.87°. Btn6: 100·cos30°=86.6 east, Z 10+50. Btn7: rise -50 at 45°
            // gives 50 south. Btn11: (0.6,0.8) turned clockwise is (0.8,-0.6), times 50 is
            // (+40,-30).
            var line = AddFeature(Host.LineLayer, 100, 100, x2, y2);
            IPointCollection points = (IPointCollection)line.ShapeCopy;
            // Z is set after the line is added and then stored; vertex 1 must keep Z 10.
            SetZ(points, 0, 4);
            SetZ(points, 1, 10);
            line.Shape = (IGeometry)points;
            line.Store();

            Use<MapEditPolyline>();
            // The segment's midpoint lies on the line.
            Click((100 + x2) / 2, (100 + y2) / 2);   // select the line
            foreach (string input in inputs.Split(','))
            {
                string[] nameValue = input.Split('=');
                ((TextBox)typeof(GeoPropEditPanel).GetField("Txt" + nameValue[0]).GetValue(Host.PropertyPanel)).Text = nameValue[1];
            }
            ((Button)Host.PropertyPanel.Controls[button]).PerformClick();

            IPoint[] vertices = Vertices(Features(Host.LineLayer).Single());
            Assert.Equal(3, vertices.Length);
            // Compared to six decimal places.
            Assert.Equal(ex, vertices[2].X, 6);
            Assert.Equal(ey, vertices[2].Y, 6);
            Assert.Equal(ez, vertices[2].Z, 6);
            Assert.Equal(10, vertices[1].Z, 6);
        }

        private static void SetZ(IPointCollection points, int i, double z)
        {
            IPoint p = points.get_Point(i);
            p.Z = z;
            points.UpdatePoint(i, p);
        }
    }
}
