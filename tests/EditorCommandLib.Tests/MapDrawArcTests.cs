/*
 * Tests MapDrawArc, whose arc has its two ends set by clicks and a third point given either by a
 * click or by typing into a frmPointCoor coordinate window owned by the host. The tests also cover
 * Escape, leaving and taking the tool again, and the window's input checks. The message text of
 * those checks is read from Mono's message box by reflection.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorCommandLib;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawArcTests : EditorTestBase
    {
        /// <summary>The open coordinate window: types X, Y and clicks 确定.</summary>
        private void TypeInWindow(string x, string y)
        {
            // Single throws unless exactly one visible coordinate window is owned by the host.
            frmPointCoor window = Application.OpenForms.OfType<frmPointCoor>().Single(f => f.Visible && f.Owner == Host);
            All(window).OfType<TextBox>().Single(t => t.Name == "TxtX").Text = x;
            All(window).OfType<TextBox>().Single(t => t.Name == "TxtY").Text = y;
            Press(window, "确定");
        }

        /// <summary>The text of Mono's message box.</summary>
        internal static string MessageText(Form box)
        {
            // Reads the private msgbox_text field, so this works only with Mono's message box
            // form.
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        private static void AssertArc(IFeature line, double fromX, double toX, double y, double midY)
        {
            // Checks the stored line is the half circle between the two ends that passes through
            // the third point.
            var v = Vertices(line);
            Near(fromX, y, v[0]);
            Near(toX, y, v[v.Length - 1]);
            // For ends at x 300 and 700 on y = 500, the centre is (500,500) and r = 200, so a
            // third point at y = 700 is the top of the half circle.
            double cx = (fromX + toX) / 2, r = (toX - fromX) / 2;
            Assert.All(v, p => Assert.InRange(MapDrawCircleTests.Dist(p, cx, y), r - 2, r + 2));
            IPoint mid = new PointClass();
            mid.PutCoords(cx, midY);
            // Each vertex is already at radius r; being within 2 of (cx, midY) tells which of the
            // two half circles was drawn.
            Assert.InRange(((IProximityOperator)line.Shape).ReturnDistance(mid), 0, 2);   // through the third point
        }

        [Fact]
        public void TwoClicksThenThirdClickOrCoordinateWindowStoreArc()
        {
            Use<MapDrawArc>();
            Click(300, 500);
            Click(700, 500);
            Click(700, 500);                     // a third click without a move keeps the two points
            Move(500, 700);
            // The third point, (500,700), is 200 above the centre.
            Click(500, 700);
            Assert.Single(Features(Host.LineLayer));
            AssertArc(Features(Host.LineLayer)[0], 300, 700, 500, 700);

            // the third point typed in frmPointCoor; the first arc's window is let go
            var window = typeof(MapDrawArc).GetField("m_frmPointCoor", BindingFlags.NonPublic | BindingFlags.Instance);
            // The tool's private window is kept so the test can show that the next arc lets it go.
            var first = (Form)window.GetValue(Host.Tools.OfType<MapDrawArc>().Single());
            Click(300, 400);
            Click(700, 400);
            // Starting a new arc disposed the previous coordinate window.
            Assert.True(first.IsDisposed);
            Move(500, 500);
            // For ends on y = 400, a typed (500,200) is 200 below the centre, so this arc is the
            // lower half.
            TypeInWindow("500", "200");
            Assert.Equal(2, Features(Host.LineLayer).Length);
            AssertArc(Features(Host.LineLayer)[1], 300, 700, 400, 200);

            // Esc drops the arc and hides the window; the tool can be left and taken again, twice
            Click(300, 300);
            Click(700, 300);
            Move(500, 400);
            // Escape drops the arc in progress and stores nothing.
            Key(Keys.Escape);
            Assert.Empty(Feedbacks());
            Assert.DoesNotContain(Application.OpenForms.OfType<frmPointCoor>(), f => f.Visible && f.Owner == Host);
            Assert.Equal(2, Features(Host.LineLayer).Length);
            Use<MapDrawPoint>();
            Use<MapDrawArc>();
            Use<MapDrawPoint>();
            // After switching between the tools, the last tool picked is the map control's current
            // tool.
            Assert.IsType<MapDrawPoint>(Host.MapControl.CurrentTool);
        }
    
        [Theory]
        [InlineData("abc", "300", "X坐标输入有误！")]   // X can't be read
        [InlineData("500", "-5", "Y坐标输入有误！")]    // Y below zero
        public void CoordinateWindowWithBadCoordinateShowsMessageAndStoresNothing(string x, string y, string expected)
        {
            Use<MapDrawArc>();
            Click(300, 400);
            Click(700, 400);
            Move(500, 500);
            string message = null;
            // Pressing 确定 opens a modal message box, so the answer must be armed before the
            // coordinates are typed in.
            Answer(box =>
            {
                message = MessageText(box);
                Press(box, "OK");
            });
            TypeInWindow(x, y);
            Assert.Equal(expected, message);
            // A bad coordinate stores no line.
            Assert.Empty(Features(Host.LineLayer));
        }
    }
}
