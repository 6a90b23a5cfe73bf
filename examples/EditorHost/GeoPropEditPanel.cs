/*
 * A side panel that lists the current feature's vertices and, through twelve buttons, raises the
 * IGeoPropEditUIControl vertex and extend events with values typed into eight boxes. ShowFeature
 * stores the feature and RefreshVertices rebuilds the list from its shape. Selecting a row copies
 * its index and XYZ into the boxes. After a button's handler runs, the list is rebuilt from the
 * feature's current shape and the previously selected row is reselected, so geometry changes made
 * by subscribers show at once. Text that fails to parse is read as 0.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorFramework;

namespace IXVOTEC.TELVOZO.EditorHost
{
    /// <summary>
    /// 图元几何属性面板:列出当前图元的节点,按输入值发出节点编辑和延伸事件
    /// </summary>
    public class GeoPropEditPanel : UserControl, IGeoPropEditUIControl
    {
        public readonly ListView VertexList = new ListView();
        public readonly TextBox TxtIndex = new TextBox(), TxtX = new TextBox(), TxtY = new TextBox(), TxtZ = new TextBox(),
            TxtLength = new TextBox(), TxtGrade = new TextBox(), TxtAzimuth = new TextBox(), TxtWarp = new TextBox();
        /// <summary>
        /// The feature whose vertices are listed; it is set only by ShowFeature, and null leaves
        /// the list empty.
        /// </summary>
        private IFeature m_CurFeature;
        /// <summary>
        /// Counts the buttons added so far; AddButton turns each button's number into a grid slot.
        /// </summary>
        private int m_ButtonCount;

        public event GeoPropVertexNodeDele OnGeoPropModifyVertxNode;
        public event GeoPropVertexNodeDele OnGeoPropInsertVertexNode;
        public event GeoPropVertexNodeDele OnGeoPropDeleteVertextNode;
        public event GeoPropSelectVertexNodeDele OnGeoPropSelectVertexNode;
        public event GeoPropVertexNodeDele OnGeoPropBreakPolyline;
        public event ExtendXYZDele OnExtendXYZFinished;
        public event ExtendThreeValueDele OnExtendAspectAzimuthLenFinished;
        public event ExtendThreeValueDele OnExtendAzimuthGradeDestZFinished;
        public event ExtendTwoValueDele OnExtendSameGradeAzimuthFinished;
        public event ExtendSameAspectDele OnExtendSameAspectFinished;
        public event ExtendTwoValueDele OnExtendSameAspectGradeFinished;
        public event ExtendTwoValueDele OnExtendSameGradeWarpAngleFinished;

        public GeoPropEditPanel()
        {
            Width = 300;
            VertexList.View = View.Details;
            VertexList.FullRowSelect = true;
            VertexList.HideSelection = false;
            VertexList.MultiSelect = false;
            VertexList.SetBounds(4, 4, 292, 260);
            foreach (string strColumn in new[] { "序号", "X", "Y", "Z" }) VertexList.Columns.Add(strColumn, 70);
            // Picking a row fills the index and XYZ boxes through FillInputs.
            VertexList.SelectedIndexChanged += (s, e) => FillInputs();
            Controls.Add(VertexList);

            string[] strLabels = { "序号", "X", "Y", "Z", "长度", "坡度", "方位角", "偏角" };
            TextBox[] pBoxes = { TxtIndex, TxtX, TxtY, TxtZ, TxtLength, TxtGrade, TxtAzimuth, TxtWarp };
            for (int i = 0; i < pBoxes.Length; i++)
            {
                // Two columns 148 px apart and rows 26 px apart. For example, i = 5 (坡度) goes in
                // the right column of the third row, with its label at top 326 and its box at top
                // 322.
                Controls.Add(new Label { Text = strLabels[i], Left = 4 + (i % 2) * 148, Top = 274 + (i / 2) * 26, Width = 44 });
                pBoxes[i].SetBounds(48 + (i % 2) * 148, 270 + (i / 2) * 26, 96, 21);
                pBoxes[i].Name = "Txt" + i;
                Controls.Add(pBoxes[i]);
            }

            // Modify and insert send the typed XYZ point together with the typed index.
            AddButton("修改节点", () => OnGeoPropModifyVertxNode?.Invoke(InputPoint(), Num(TxtIndex)));
            AddButton("插入节点", () => OnGeoPropInsertVertexNode?.Invoke(InputPoint(), Num(TxtIndex)));
            // Delete and break send the feature's actual vertex at the typed index, falling back
            // to the typed XYZ when there is none.
            AddButton("删除节点", () => OnGeoPropDeleteVertextNode?.Invoke(VertexPoint(), Num(TxtIndex)));
            AddButton("选择节点", () => OnGeoPropSelectVertexNode?.Invoke(Num(TxtIndex)));
            AddButton("打断线", () => OnGeoPropBreakPolyline?.Invoke(VertexPoint(), Num(TxtIndex)));
            AddButton("XYZ延伸", () => OnExtendXYZFinished?.Invoke(Val(TxtX), Val(TxtY), Val(TxtZ)));
            // Arguments go as length, grade, azimuth here, but as Z, grade, azimuth for the next
            // button, so subscribers must read them by position.
            AddButton("坡度方位长度", () => OnExtendAspectAzimuthLenFinished?.Invoke(Val(TxtLength), Val(TxtGrade), Val(TxtAzimuth)));
            AddButton("方位坡度终点Z", () => OnExtendAzimuthGradeDestZFinished?.Invoke(Val(TxtZ), Val(TxtGrade), Val(TxtAzimuth)));
            AddButton("同坡度方位", () => OnExtendSameGradeAzimuthFinished?.Invoke(Val(TxtLength), Val(TxtAzimuth)));
            AddButton("同方向", () => OnExtendSameAspectFinished?.Invoke(Val(TxtLength)));
            AddButton("同方向坡度", () => OnExtendSameAspectGradeFinished?.Invoke(Val(TxtLength), Val(TxtGrade)));
            AddButton("同坡度偏角", () => OnExtendSameGradeWarpAngleFinished?.Invoke(Val(TxtLength), Val(TxtWarp)));
        }

        private void AddButton(string strText, Action pClick)
        {
            // Buttons fill three columns from y = 380; for example, button 4 sits in column 1 of
            // row 1, at x 102 and y 410.
            int i = m_ButtonCount++;
            Button pButton = new Button { Text = strText, Name = "Btn" + i };
            pButton.SetBounds(4 + (i % 3) * 98, 380 + (i / 3) * 30, 94, 26);
            pButton.Click += (s, e) =>
            {
                pClick();
                // The selection is read after the handler runs but before RefreshVertices clears
                // the items, which drops the selection.
                int iSelected = VertexList.SelectedIndices.Count > 0 ? VertexList.SelectedIndices[0] : -1;
                RefreshVertices();
                // If the old index is gone, for example after deleting the last vertex,
                // SelectVertex ignores it and nothing stays selected.
                SelectVertex(iSelected);
            };
            Controls.Add(pButton);
        }

        private static double Val(TextBox pBox)
        {
            double dValue;
            // Parsing uses the current culture, and empty or invalid text gives 0.
            return double.TryParse(pBox.Text, out dValue) ? dValue : 0;
        }

        private static int Num(TextBox pBox)
        {
            // The cast truncates toward zero: "2.9" gives 2 and "-0.5" gives 0.
            return (int)Val(pBox);
        }

        private IPoint InputPoint()
        {
            IPoint pPoint = new PointClass();
            pPoint.PutCoords(Val(TxtX), Val(TxtY));
            pPoint.Z = Val(TxtZ);
            return pPoint;
        }

        private IPoint VertexPoint()
        {
            // A point feature's shape is not a point collection, so for points this falls back to
            // the typed XYZ. An index outside 0..PointCount-1 does the same.
            IPointCollection pPoints = m_CurFeature == null ? null : m_CurFeature.ShapeCopy as IPointCollection;
            int i = Num(TxtIndex);
            return pPoints != null && i >= 0 && i < pPoints.PointCount ? pPoints.get_Point(i) : InputPoint();
        }

        private void FillInputs()
        {
            if (VertexList.SelectedItems.Count == 0) return;
            ListViewItem pItem = VertexList.SelectedItems[0];
            // The list text is rounded to three decimals, so a selected vertex's coordinates are
            // copied into the boxes at that precision.
            TxtIndex.Text = pItem.SubItems[0].Text;
            TxtX.Text = pItem.SubItems[1].Text;
            TxtY.Text = pItem.SubItems[2].Text;
            TxtZ.Text = pItem.SubItems[3].Text;
        }

        /// <summary>当前图元改变</summary>
        public void ShowFeature(IFeature pFeature)
        {
            m_CurFeature = pFeature;
            // Passing null clears the list, because RefreshVertices then finds no shape.
            RefreshVertices();
        }

        /// <summary>按当前图元的几何刷新节点列表</summary>
        public void RefreshVertices()
        {
            VertexList.Items.Clear();
            IGeometry pShape = m_CurFeature == null ? null : m_CurFeature.Shape;
            IPointCollection pPoints = pShape as IPointCollection;
            // A point collection lists each of its points, a lone point shape counts as one
            // vertex, and anything else lists nothing.
            int iCount = pPoints != null ? pPoints.PointCount : pShape is IPoint ? 1 : 0;
            for (int i = 0; i < iCount; i++)
            {
                IPoint pPoint = pPoints != null ? pPoints.get_Point(i) : (IPoint)pShape;
                // Coordinates show at most three decimals; for example, 12.34567 shows as "12.346"
                // and 5 shows as "5".
                VertexList.Items.Add(new ListViewItem(new[] { i.ToString(), pPoint.X.ToString("0.###"), pPoint.Y.ToString("0.###"), pPoint.Z.ToString("0.###") }));
            }
        }

        /// <summary>选中节点</summary>
        public void SelectVertex(int VertexIndex)
        {
            // Out-of-range values, including -1, are ignored. Selecting a row raises
            // SelectedIndexChanged, so FillInputs overwrites the boxes with that vertex.
            if (VertexIndex >= 0 && VertexIndex < VertexList.Items.Count) VertexList.Items[VertexIndex].Selected = true;
        }
    }
}
