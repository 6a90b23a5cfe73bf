/*
 * Lets the user reshape existing polylines on the edited feature layer: click to select a line,
 * drag one vertex or the whole line, or use a right-click menu to insert or delete a vertex, split
 * the line, delete it, zoom to it or preview it. OnMouseMove hit-tests the selected line and
 * records whether the cursor is on a vertex (and which one) or near the line. OnMouseDown then
 * starts the matching drag feedback or selects a feature, and OnMouseUp stops the feedback and
 * stores the result. The CurGeoPropEditUI_ overrides apply the same kinds of edits by vertex
 * index, and the public events report changes to other editing modules.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorFramework;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// 编辑已有线的命令
    /// </summary>
    public class MapEditPolyline : EditorCmdToolBase
    {
        #region Variable
        /// <summary>
        /// Draw phases repainted after a geometry change. Features, selection and graphics (the
        /// vertex markers) are repainted together, so the old shape, the new shape and their
        /// markers all redraw in one PartialRefresh.
        /// </summary>
        private const esriViewDrawPhase RefreshDrawPhase = esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics;
        /// <summary>
        /// True while the cursor is within tolerance of a vertex of the selected line. OnMouseMove
        /// sets and clears it. OnMouseDown reads it to start a vertex drag, and OnMouseUp reads it
        /// to pick which menu items to enable.
        /// </summary>
        private bool m_IsVertexSelect = false;
        /// <summary>
        /// True while the cursor is near the selected line but not on a vertex. OnMouseMove sets it
        /// from a distance test, and OnMouseDown then starts a whole-line move. After each hover
        /// test, at most one of this flag and m_IsVertexSelect is true.
        /// </summary>
        private bool m_IsInTol = false;
        /// <summary>
        /// Vertex index from the last successful vertex hit test, used as an index into the shape's
        /// point collection. The vertex drag, delete-node and break handlers all read it. It keeps
        /// its old value when the cursor leaves a vertex; the menu items that use it are enabled
        /// only while m_IsVertexSelect is true.
        /// </summary>
        private int m_lngSegIndex;
        /// <summary>
        /// Part index from the same vertex hit test that fills m_lngSegIndex.
        /// </summary>
        private int m_PrtIndex;
        /// <summary>
        /// Cursor handle returned by the Cursor property. OnMouseMove swaps it between the normal,
        /// vertex-move and whole-move icons, and the delete handlers reset it to normal.
        /// </summary>
        private int m_MouseCursor;
        /// <summary>
        /// Set when OnMouseUp opens the context menu. While it is true, OnMouseDown starts no drag,
        /// and the flag is cleared at the end of that next OnMouseDown. This stops the click that
        /// dismisses the menu from moving a vertex or the line.
        /// </summary>
        private bool m_IsRightButtonDown = false;
        /// <summary>
        /// The line currently being edited, or null when nothing is selected. It is set by the
        /// selection step in OnMouseDown and cleared by the delete handlers or by a click that hits
        /// no feature.
        /// </summary>
        private IFeature m_pFeature = null;
        /// <summary>
        /// Snapped map point of the right-click that opened the menu near the line (not on a
        /// vertex). mnuAddNode_Click inserts the new vertex at the line position closest to this
        /// point.
        /// </summary>
        private IPoint m_pNewPoint = null;
        /// <summary>
        /// Feedback for dragging a single vertex. It is non-null from a left-button OnMouseDown on
        /// a vertex until OnMouseUp stops it. While it is non-null, OnMouseMove and OnMouseUp take
        /// their vertex-drag branch.
        /// </summary>
        private ILineMovePointFeedback m_pLineMovePF = null;
        /// <summary>
        /// Red square marker for the vertex picked in the property editor.
        /// CurGeoPropEditUI_OnGeoPropSelectVertexNode creates it lazily, and every redraw of the
        /// vertex markers sets it back to null. The next pick then creates a new element instead of
        /// moving the old one.
        /// </summary>
        private IElement m_SelVertexEle = null;
        /// <summary>
        /// Whole-line move feedback, started in OnMouseDown when the cursor is near the line. Like
        /// m_pLineMovePF, its non-null state selects the drag branch in OnMouseMove and OnMouseUp.
        /// </summary>
        private IDisplayFeedback m_pDisplayFeedback = null;
        /// <summary>
        /// Screen position of the last mouse-up on the map control; the context menu is shown
        /// there.
        /// </summary>
        private System.Drawing.Point m_MDPoint;

        #region MapNoteHelper Event 发布供其他编辑模块订阅
        /// <summary>
        /// Events for other editing modules. They report selection changes, vertex select, add,
        /// insert, delete and modify, line breaks, whole-line moves and feature deletes. The
        /// edit-related events are raised after the change has been stored.
        /// </summary>
        public override event EditedFeatureChangedDele OnEditedFeatureChanged;
        public override event DeleteVertexNodeDele OnEditEntityDeleteVertexNode;
        public override event AddVertexNodeDele OnEditEntityAddVertexNode;
        public override event InsertVertexNodeDele OnEditEntityInsertVertexNode;
        public override event BreakPolylineDele OnEditEntityBreakPolyline;
        public override event ModifyGeometryDele OnEditEntityModifyGeometry;
        public override event DeleteFeatureDele OnFeatureDeleted;
        public override event ModifyVertexNodeDele OnEditEntityModifyVertexNode;
        public override event SelectVertexNodeDele OnEditEntitySelectVertexNode;
        #endregion

        /// <summary>
        /// Menu items whose Enabled state is toggled later. DoMore and OnMouseUp switch the first
        /// four fields; the zoom and preview items are never toggled here.
        /// </summary>
        private ToolStripItem mnuAddNode = null;
        private ToolStripItem mnuDeleteNode = null;
        private ToolStripItem mnuBreakFeature = null;
        private ToolStripItem mnuDeleteFeature = null;
        private ToolStripItem mnuZoomToCurFeature = null;

        #endregion


        /// <summary>
        /// Restricts the tool to polyline layers through the base class's supported-layer setting.
        /// </summary>
        public MapEditPolyline()
        {
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }

        /// <summary>
        /// Adds this tool's entries to the shared right-click menu m_RightButton: a separator, then
        /// six items (insert node, delete node, break, delete feature, zoom to feature, print
        /// preview), each wired to its Click handler. It first puts the operation hint on every
        /// help UI of the editor bus. Only the four editing items are kept in fields, because they
        /// are the only ones enabled and disabled per click.
        /// </summary>
        public override void CreateMore()
        {
            foreach (IEditorHelpUI Itm in this.CurEditorBus.EditorHelpUIList)
            {
                Itm.OperateResultMsg = "操作提示:在矿图上单击要修改的图元,选中后可对其进行拖拉操作,修改其位置和形状";
            }

            ToolStripItem itm = new ToolStripSeparator();
            m_RightButton.Items.Add(itm);

            //插入节点
            mnuAddNode = new ToolStripButton("插入节点");
            mnuAddNode.Name = "mnuAddNode";
            mnuAddNode.Click += new EventHandler(mnuAddNode_Click);
            m_RightButton.Items.Add(mnuAddNode);

            //删除节点
            mnuDeleteNode = new ToolStripButton("删除节点");
            mnuDeleteNode.Name = "mnuDeleteNode";
            mnuDeleteNode.Click += new EventHandler(mnuDeleteNode_Click);
            m_RightButton.Items.Add(mnuDeleteNode);

            //在当前位置打断图元
            mnuBreakFeature = new ToolStripButton("打断图元");
            mnuBreakFeature.Name = "mnuBreakFeature";
            mnuBreakFeature.Click += new EventHandler(mnuBreakFeature_Click);
            m_RightButton.Items.Add(mnuBreakFeature);

            //删除当前图元
            mnuDeleteFeature = new ToolStripButton("删除图元");
            mnuDeleteFeature.Name = "mnuDeleteFeature";
            mnuDeleteFeature.Click += new EventHandler(mnuDeleteFeature_Click);
            m_RightButton.Items.Add(mnuDeleteFeature);

            //自动缩放到当前选中地物
            ToolStripItem itmZoomToCurFeature = new ToolStripButton("缩放到当前图元");
            itmZoomToCurFeature.Name = "mnuZoomToCurFeature";
            itmZoomToCurFeature.Click += new EventHandler(mnuZoomToCurFeature_Click);
            m_RightButton.Items.Add(itmZoomToCurFeature);

            ToolStripItem itmPreviewMap = new ToolStripButton("打印预览线图元");
            itmPreviewMap.Name = "mnuPreviewGeometry";
            itmPreviewMap.Click += new EventHandler(mnuPreviewGeometry_Click);
            m_RightButton.Items.Add(itmPreviewMap);

            // The cursor starts as the normal icon; OnMouseMove changes the handle as the pointer
            // crosses vertices and the line.
            m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
        }

        #region ICommand 成员
        /// <summary>
        /// Returns the handle m_MouseCursor holds at that moment, so the shown cursor follows the
        /// hover state set by OnMouseMove.
        /// </summary>
        public override int Cursor
        {
            get
            {
                return m_MouseCursor;
            }
        }

        public override Bitmap GetBitmap
        {
            get
            {
                return ResToolbarBmp.编辑线;
            }
        }

        public override string Caption
        {
            get
            {
                return "编辑线";
            }
        }

        public override string ClassName
        {
            get
            {
                return "MapEditPolyline";
            }
        }

        public override int CmdIndex
        {
            get
            {
                return 11;
            }
        }

        /// <summary>
        /// 执行更新命令作用
        /// </summary>
        protected override void DoMore()
        {
            // After the base update, disables the four editing menu items in two cases: the edited
            // layer is read-only (Normal), or the edit range does not cover it (LayerNull). Other
            // edit types leave the items unchanged here, and OnMouseUp decides which to enable on
            // each right-click.
            base.DoMore();
            if (m_LayerCanBeEditedControl != null)
            {
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        mnuAddNode.Enabled = false;
                        mnuDeleteNode.Enabled = false;
                        mnuBreakFeature.Enabled = false;
                        mnuDeleteFeature.Enabled = false;
                        break;
                }
            }
        }
        private void mnuZoomToCurFeature_Click(object sender, EventArgs e)
        {
            // Zooms to the selected line with a margin of one fiftieth of the current view. Expand
            // with asRatio false adds each amount on both sides. Example: a view 1000 units wide
            // adds 20 left and 20 right, so a feature envelope 300 wide becomes 340 wide.
            if (null == m_pFeature) return;
            double dbWidthEx = m_pActiveView.Extent.Width / 50.0;
            double dbHeightEx = m_pActiveView.Extent.Height / 50.0;

            IEnvelope pEnvelope = m_pFeature.Extent;
            pEnvelope.Expand(dbWidthEx, dbHeightEx, false);
            m_pActiveView.Extent = pEnvelope;
            m_pActiveView.Refresh();
        }


        private void mnuDeleteFeature_Click(object sender, EventArgs e)
        {
            // Deletes the selected line from the menu. The refresh envelope is built from the
            // shape before deletion and grown by the larger of the layer's refresh margin and the
            // on-map vertex marker size. That way both the line's symbol and its vertex markers
            // are painted away.
            if (m_pFeature != null)
            {
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                // Removes every graphic element, which includes the vertex markers drawn for the
                // line being deleted.
                this.m_pActiveView.GraphicsContainer.DeleteAllElements();


                // The delete runs inside one edit operation, so it is a single undoable step of
                // the workspace edit session.
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Delete();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                //将当前编辑的地物被删除了 通知其他编辑的窗口
                if (this.OnFeatureDeleted != null)
                    this.OnFeatureDeleted(m_pFeature);
                // Subscribers receive the deleted feature object before the reference is dropped.
                // The hover flags and cursor are then reset, so the next press performs a fresh
                // selection instead of a drag on a feature that no longer exists.
                m_IsVertexSelect = false;
                m_IsInTol = false;
                m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                m_pFeature = null;
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            }
        }

        private void mnuPreviewGeometry_Click(object sender, EventArgs e)
        {
            try
            {
                // Previews a copy of the current shape. Any exception is swallowed, including the
                // one from having no line selected, so the click then does nothing.
                CommonUtil.PrintPreviewGeometry(m_pFeature.ShapeCopy);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 在当前位置打断图元
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuBreakFeature_Click(object sender, System.EventArgs e)
        {
            // Splits the selected line at vertex m_lngSegIndex into two features. The existing
            // feature keeps vertices 0..k, and a new feature gets k..n-1; both share the break
            // vertex. A line of two points has no inner vertex, and a break at either end would
            // leave a one-point piece, so both cases are refused before the confirmation prompt.
            // Example: five vertices broken at k = 2 give 0,1,2 on the original and 2,3,4 on the
            // new feature.
            IPointCollection pPtColl = (IPointCollection)m_pFeature.ShapeCopy;
            if (pPtColl.PointCount <= 2)
            {
                System.Windows.Forms.MessageBox.Show("对不起，节点数已达到最少数不能再打断");
                return;
            }
            if ((m_lngSegIndex == 0) || (m_lngSegIndex == (pPtColl.PointCount - 1)))
            {
                MessageBox.Show("此处不能打断，操作失败");
                return;
            }
            if (System.Windows.Forms.DialogResult.Yes != MessageBox.Show("你确信要在该节点处打断吗？", "系统提示！", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                return;

            // The envelope is taken from the whole original line before it is shortened, so both
            // resulting pieces lie inside the repainted area.
            IEnvelope pRefreshEnv = new EnvelopeClass();
            IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
            double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
            pRefreshEnv.Union(m_pFeature.Shape.Envelope);
            if (lRefreshRefOffset > lMapVertextSize)
                pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
            else
                pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

            // Both halves are built Z-aware so the copied vertices keep their elevations.
            IPointCollection pPtColl1 = new PolylineClass();
            IZAware pZaware1 = (IZAware)pPtColl1;
            pZaware1.ZAware = true;
            // The break vertex is read before the rewrite so the event can report where the split
            // happened.
            IPoint pPoint = pPtColl.get_Point(m_lngSegIndex);
            for (int i = 0; i <= m_lngSegIndex; i++)
            {
                // Points are added in ascending index order, so each piece runs in the same
                // direction as the original line.
                object missObj1 = pPtColl1.PointCount - 1;
                object missObj2 = System.Reflection.Missing.Value;
                pPtColl1.AddPoint(pPtColl.get_Point(i), ref missObj2, ref missObj1);
            }
            // The edit operation opens before the first Store and closes only after the new
            // feature is stored. The shortened original and the new piece therefore form one
            // undoable step.
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Shape = (IGeometry)pPtColl1;
            m_pFeature.Store();


            IPointCollection pPtColl2 = new PolylineClass();
            IZAware pZaware2 = (IZAware)pPtColl2;
            pZaware2.ZAware = true;
            for (int i = m_lngSegIndex; i <= (pPtColl.PointCount - 1); i++)
            {
                object missObj1 = pPtColl2.PointCount - 1;
                object missObj2 = System.Reflection.Missing.Value;
                pPtColl2.AddPoint(pPtColl.get_Point(i), ref missObj2, ref missObj1);
            }

            // The second piece becomes a new feature in the same feature class. Only its shape is
            // set here; its other fields keep whatever CreateFeature gives them.
            IFeatureLayer pCurFeatLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            IFeature pNewFeature = pCurFeatLayer.FeatureClass.CreateFeature();
            pNewFeature.Shape = (IGeometry)pPtColl2;
            pNewFeature.Store();
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

            try
            {
                // Listeners receive the break point and its index. The selection and all graphics
                // are then cleared, since the markers drawn for the whole line no longer match
                // either piece. Failures in this part are only logged, because both geometries are
                // already stored.
                if (this.OnEditEntityBreakPolyline != null)
                    this.OnEditEntityBreakPolyline(pPoint, m_lngSegIndex);

                m_pMap.ClearSelection();
                m_pActiveView.GraphicsContainer.DeleteAllElements();
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            }
            catch (Exception pEx)
            {
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(pEx);
            }
        }


        /// <summary>
        /// 删除节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuDeleteNode_Click(object sender, System.EventArgs e)
        {
            // Removes vertex m_lngSegIndex from the selected line. A line with two or fewer points
            // is refused, because a polyline needs at least two vertices.
            if (m_pFeature == null)
            {
                System.Windows.Forms.MessageBox.Show("当前选中图元为空");
                return;
            }

            IPointCollection pPtColl = (IPointCollection)m_pFeature.ShapeCopy;
            if (pPtColl.PointCount <= 2)
            {
                System.Windows.Forms.MessageBox.Show("结点过少不能再进行删除!");
                return;
            }

            IEnvelope pRefreshEnv = new EnvelopeClass();
            IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
            double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
            pRefreshEnv.Union(m_pFeature.Shape.Envelope);
            if (lRefreshRefOffset > lMapVertextSize)
                pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
            else
                pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

            // The removed point is kept so the event can report it. The removal works on
            // ShapeCopy, so the feature itself is unchanged until Shape is reassigned.
            IPoint pOldPoint = pPtColl.get_Point(m_lngSegIndex);
            pPtColl.RemovePoints(m_lngSegIndex, 1);
            pPtColl.UpdatePoint(0, pPtColl.get_Point(0));
            IPolyline pChangePolyline = (IPolyline)pPtColl;
            // Only the Store call sits inside the edit operation; it persists the shape assigned
            // just before it.
            m_pFeature.Shape = pChangePolyline;
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Store();
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

            // Markers are redrawn for the new shape and the picked-vertex marker reference is
            // dropped. Then the old shape's area is repainted. The old envelope is enough: the
            // remaining vertices are a subset of the old ones, so the new line cannot reach
            // outside the old bounds.
            CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
            m_SelVertexEle = null;
            m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            if (this.OnEditEntityDeleteVertexNode != null)
                this.OnEditEntityDeleteVertexNode(pOldPoint, m_lngSegIndex);
        }

        /// <summary>
        /// 插入结点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuAddNode_Click(object sender, System.EventArgs e)
        {
            // Inserts a vertex where the user right-clicked near the line (m_pNewPoint, set in
            // OnMouseUp). SplitAtPoint with projectOnto true adds a vertex at the closest spot on
            // the line without creating a new part. The vertex hit test that follows finds that
            // vertex's position and index, which are reported in the event.
            if (m_pFeature == null)
            {
                System.Windows.Forms.MessageBox.Show("当前选中图元为空");
                return;
            }
            IEnvelope pRefreshEnv = new EnvelopeClass();
            IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
            double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
            pRefreshEnv.Union(m_pFeature.Shape.Envelope);
            if (lRefreshRefOffset > lMapVertextSize)
                pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
            else
                pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

            // Output slots for SplitAtPoint. The HitTest below overwrites the path and vertex
            // indices with those of the inserted vertex.
            bool bSplitHappened = false;
            int lAtPathIndex = -1;
            int lAtVertexIndex = -1;
            double dblHitDist = -1;
            bool bRightSide = false;
            IPolyline pTempTrackPolyLine = (IPolyline)m_pFeature.ShapeCopy;
            pTempTrackPolyLine.SplitAtPoint(m_pNewPoint, true, false, out bSplitHappened, out lAtPathIndex, out lAtVertexIndex);
            IPoint pOldInsertPt = new ESRI.ArcGIS.Geometry.PointClass();
            IHitTest pHitTest = (IHitTest)pTempTrackPolyLine;
            // Tolerance is the view width over 200; a view 2000 units wide gives 10 units. The
            // inserted vertex is the projection of a click that was already within this distance
            // of the line, so it falls inside the tolerance while the view is unchanged.
            pHitTest.HitTest(m_pNewPoint, (m_pActiveView.Extent.Width / 200), esriGeometryHitPartType.esriGeometryPartVertex,
                            pOldInsertPt, ref dblHitDist, ref lAtPathIndex, ref lAtVertexIndex, ref bRightSide);

            // Stored as one edit operation, then the markers are redrawn. The refresh uses the old
            // envelope, because a vertex placed on the line does not change the line's extent.
            m_pFeature.Shape = pTempTrackPolyLine;

            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Store();
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

            CommonUtil.DrawVertex(this.m_pActiveView, pTempTrackPolyLine);
            m_SelVertexEle = null;
            m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            if (this.OnEditEntityInsertVertexNode != null)
                this.OnEditEntityInsertVertexNode(pOldInsertPt, lAtVertexIndex);
        }

        /// <summary>
        /// Handles a press on the map. On a read-only or out-of-range layer it only warns.
        /// Otherwise it converts the screen point to map coordinates and snaps it. With the left
        /// button it starts a vertex drag or a whole-line move when OnMouseMove last flagged the
        /// cursor over a vertex or the line. When neither flag is set, the press selects the
        /// feature under the cursor, or clears the selection if none is hit.
        /// </summary>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            IPolyline pLine = null;

            //是否可以编辑的
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal://只读的
                case LayerEditType.LayerNull://超出了编辑范围
                    if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                        m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能修改图元";
                    System.Windows.Forms.MessageBox.Show("当前图层不能修改图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                default:
                    // The map point is snapped first when the snap environment finds a target. A
                    // missing Z is set to 0 and the point is made Z-aware, so it can be used with
                    // the Z-aware line geometries.
                    IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                    GeometrySnapEventArgs pGeoSnap = null;
                    if (this.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pGeoSnap))
                    {
                        pPoint = pGeoSnap.HitPoint;
                    }
                    if (double.IsNaN(pPoint.Z))
                        pPoint.Z = 0;

                    IZAware pZaware = (IZAware)pPoint;
                    pZaware.ZAware = true;

                    //拖动
                    if (m_pFeature != null && m_IsVertexSelect && button == 1 && (!m_IsRightButtonDown))
                    {
                        // Vertex drag starts from the stored shape at vertex m_lngSegIndex with
                        // the press point as the start location.
                        pLine = (IPolyline)m_pFeature.Shape;
                        m_pLineMovePF = new LineMovePointFeedbackClass();
                        m_pLineMovePF.Display = m_pActiveView.ScreenDisplay;
                        m_pLineMovePF.Start(pLine, m_lngSegIndex, pPoint);
                    }
                    //拖动
                    else if (m_pFeature != null && m_IsInTol && button == 1 && (!m_IsRightButtonDown))
                    {
                        // Whole-line move starts at the press point, so the line is shifted by the
                        // drag offset.
                        m_pDisplayFeedback = new ESRI.ArcGIS.Display.MoveLineFeedbackClass();
                        m_pDisplayFeedback.Display = m_pActiveView.ScreenDisplay;
                        IMoveLineFeedback pMoveLineFeedback = (IMoveLineFeedback)m_pDisplayFeedback;
                        pMoveLineFeedback.Start((ESRI.ArcGIS.Geometry.IPolyline)m_pFeature.Shape, pPoint);
                    }
                    // Selection runs only when the cursor was neither on a vertex nor near the
                    // current line, so a press on the selected line drags it instead of
                    // reselecting. The pick radius is the view width over 200, the same tolerance
                    // OnMouseMove uses.
                    if (!m_IsVertexSelect && !m_IsInTol)
                    {
                        double dbSelRound = m_pActiveView.Extent.Width / 200;
                        IFeatureLayer pFeatureLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                        IFeature pFeature = frmFeatureSelection.SelectFeature(pFeatureLayer, pPoint, dbSelRound, m_pActiveView);
                        IEnvelope pRefreshEnv = new EnvelopeClass();
                        double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                        double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);

                        if (pFeature != null)
                        {
                            //将上一单元清空
                            if (m_pFeature != null)
                            {
                                // The previously selected line's area is repainted with the
                                // selection cleared before the new feature is selected, so the old
                                // highlight disappears.
                                pRefreshEnv = m_pFeature.Shape.Envelope;
                                if (lRefreshRefOffset > lMapVertextSize)
                                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                                else
                                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                                this.m_pMap.ClearSelection();
                                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pRefreshEnv);
                            }
                            //将当前单元加入
                            m_pMap.SelectFeature(pFeatureLayer, pFeature);
                            // Markers are drawn for a copy of the new line's shape. Only the
                            // selection and graphics phases are refreshed, because the feature
                            // itself has not changed.
                            CommonUtil.DrawVertex(this.m_pActiveView, pFeature.ShapeCopy);

                            pRefreshEnv = pFeature.Shape.Envelope;
                            if (lRefreshRefOffset > lMapVertextSize)
                                pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                            else
                                pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                            m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pRefreshEnv);
                            // Both arguments of the change event are the new feature here; in the
                            // no-hit branch both are null. OnMouseMove then runs at the same
                            // position so the hover flags and cursor reflect the new line at once.
                            // A press on one of its vertices can then start a drag without moving
                            // the mouse first.
                            m_pFeature = pFeature;
                            OnEditedFeatureChanged(pFeature, m_pFeature);
                            m_SelVertexEle = null;
                            this.OnMouseMove(button, shift, x, y);
                        }
                        else
                        {
                            // Clicking where no feature is found drops the current selection, its
                            // highlight and its markers.
                            if (m_pFeature != null)
                            {
                                pRefreshEnv = m_pFeature.Shape.Envelope;
                                if (lRefreshRefOffset > lMapVertextSize)
                                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                                else
                                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                                m_pFeature = null;
                                m_pMap.ClearSelection();
                                m_pActiveView.GraphicsContainer.DeleteAllElements();
                                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pRefreshEnv);
                            }
                            OnEditedFeatureChanged(pFeature, m_pFeature);
                        }
                    }
                    // Clears the guard set when the context menu opened. This happens after the
                    // drag checks above have already skipped this press.
                    if (m_IsRightButtonDown)
                    {
                        m_IsRightButtonDown = false;
                    }
                    break;
            }
        }
        /// <summary>
        /// Tracks the cursor. During a drag it moves the active feedback. Otherwise it hit-tests
        /// the selected line's vertices within 1/200 of the view width: a hit records the vertex
        /// index, raises the vertex-selected event and shows the move cursor. On a miss, a distance
        /// check against the whole line sets m_IsInTol. Read-only layers and an unselected or
        /// non-editable feature end the call early, and any exception is swallowed so tracking
        /// never stops.
        /// </summary>
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            try
            {
                double lDist = 0.0;
                int lPartIndex = 0;
                int lSegmentIndex = 0;
                bool IsRHSide = false;

                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                GeometrySnapEventArgs pGeoSnap = null;
                if (this.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pGeoSnap))
                {
                    pPoint = pGeoSnap.HitPoint;
                }
                if (double.IsNaN(pPoint.Z))
                    pPoint.Z = 0;
                IZAware pZaware = (IZAware)pPoint;
                pZaware.ZAware = true;
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        return;
                    default:
                        // Nothing is tracked unless a feature is selected and the edit control
                        // accepts it; in that case the hover flags keep their last values.
                        if (m_pFeature == null || !m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_pFeature))
                        {
                            return;
                        }

                        //拖动
                        if (m_pLineMovePF != null && button == 1)
                        {
                            // The dragged vertex keeps the Z of the original vertex, so a drag
                            // changes only X and Y. Example: vertex 3 with Z 120 stays at Z 120
                            // wherever it is dragged.
                            IPointCollection pPtColl = (IPointCollection)m_pFeature.ShapeCopy;
                            pPoint.Z = pPtColl.get_Point(m_lngSegIndex).Z;
                            m_pLineMovePF.MoveTo(pPoint);
                        }
                        //拖动
                        else if (m_pDisplayFeedback != null && button == 1)
                        {
                            m_pDisplayFeedback.MoveTo(pPoint);
                        }
                        else
                        {
                            IPolyline pLine = (IPolyline)m_pFeature.Shape;
                            IHitTest pHitTest = (IHitTest)pLine;
                            IPointCollection pPtColl = (IPointCollection)pLine;
                            ESRI.ArcGIS.Geometry.IPoint pHitPoint = new PointClass();
                            // With part type Vertex, only vertices match. The returned segment
                            // index is then the vertex index that is stored in m_lngSegIndex.
                            bool HasHitTest = pHitTest.HitTest(pPoint, (m_pActiveView.Extent.Width / 200), esriGeometryHitPartType.esriGeometryPartVertex, pHitPoint,
                                ref lDist, ref lPartIndex, ref lSegmentIndex, ref IsRHSide);
                            if (HasHitTest)
                            {
                                m_lngSegIndex = lSegmentIndex;
                                m_PrtIndex = lPartIndex;
                                m_IsVertexSelect = true;
                                m_IsInTol = false;
                                // Raised on every mouse move that lands on a vertex, not only when
                                // the vertex changes.
                                if (OnEditEntitySelectVertexNode != null)
                                    OnEditEntitySelectVertexNode(m_lngSegIndex);
                                m_MouseCursor = ResIco.moveico.Handle.ToInt32();
                            }
                            else
                            {
                                m_IsVertexSelect = false;
                                // Off a vertex, the shortest distance to the whole line decides
                                // whether a whole-line move is offered. Example: a view 1000 wide
                                // gives a tolerance of 5, so a point 3 units from the line sets
                                // m_IsInTol and a point 7 units away restores the normal cursor.
                                if (GetDistenceBetweenTwoGeo(m_pFeature.ShapeCopy, pPoint) < (m_pActiveView.Extent.Width / 200))
                                {
                                    m_MouseCursor = ResIco.cui_allMove.Handle.ToInt32();
                                    m_IsInTol = true;
                                }
                                else
                                {
                                    m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                                    m_IsInTol = false;
                                }
                            }

                        }
                        break;
                }


            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Ends a left-button drag: it stops the feedback, stores the returned line, redraws
        /// markers, refreshes the old and new extents and raises the matching event. A right-button
        /// release with a line selected opens the context menu instead. On any exception both
        /// feedbacks are cleared and the error is logged. This keeps a stale feedback from sending
        /// later mouse events into the drag branches.
        /// </summary>
        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            try
            {
                m_MDPoint = new System.Drawing.Point(x, y);
                IPolyline pNewPolyline;
                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                GeometrySnapEventArgs pGeoSnap = null;
                if (this.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pGeoSnap))
                {
                    pPoint = pGeoSnap.HitPoint;
                }
                if (double.IsNaN(pPoint.Z))
                    pPoint.Z = 0;
                IZAware pZaware1 = (IZAware)pPoint;
                pZaware1.ZAware = true;
                //拖动
                if (m_pLineMovePF != null && button == 1)
                {
                    // Stop returns the reshaped line. The refresh envelope comes from the shape
                    // still stored, before the new one is assigned, so the old position gets
                    // repainted.
                    pNewPolyline = m_pLineMovePF.Stop();
                    IEnvelope pRefreshEnv = new EnvelopeClass();
                    IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                    double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                    if (lRefreshRefOffset > lMapVertextSize)
                        pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                    else
                        pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

                    IPointCollection pNewPoints = (IPointCollection)pNewPolyline;
                    // Any vertex with a missing Z gets 0 and the line is made Z-aware before
                    // storing, matching how the pointer input is prepared.
                    for (int i = 0; i < pNewPoints.PointCount; i++)
                    {
                        IPoint pEvePoint = pNewPoints.get_Point(i);
                        if (double.IsNaN(pEvePoint.Z))
                        {
                            pEvePoint.Z = 0;
                            pNewPoints.UpdatePoint(i, pEvePoint);
                        }
                    }
                    IZAware pZaware = (IZAware)pNewPolyline;
                    pZaware.ZAware = true;
                    // The point sent with the event is read at m_lngSegIndex from the new line, so
                    // it is the dragged vertex's new position.
                    IPoint pOldPoint = pNewPoints.get_Point(m_lngSegIndex);
                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Shape = pNewPolyline;
                    m_pFeature.Store();
                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    // Clearing the feedback ends the drag; later moves go back to hover testing.
                    m_pLineMovePF = null;

                    // Refreshed twice, first over the old extent and then over the new shape's
                    // extent, because a drag can move the line beyond its old envelope. Example:
                    // dragging an end vertex 50 units right widens the envelope by 50, which the
                    // first refresh alone would miss.
                    m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                    CommonUtil.DrawVertex(this.m_pActiveView, pNewPolyline);
                    m_SelVertexEle = null;

                    pRefreshEnv = m_pFeature.Shape.Envelope;
                    if (lRefreshRefOffset > lMapVertextSize)
                        pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                    else
                        pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

                    m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                    if (this.OnEditEntityModifyVertexNode != null)
                        this.OnEditEntityModifyVertexNode(pOldPoint, m_lngSegIndex);

                }
                //拖动
                else if (m_pDisplayFeedback != null && button == 1)
                {
                    // Whole-line move follows the same store-and-refresh sequence as the vertex
                    // drag. The event carries the feature and the new line instead of a vertex.
                    IMoveLineFeedback pMoveFeedback = (IMoveLineFeedback)m_pDisplayFeedback;
                    pNewPolyline = pMoveFeedback.Stop();
                    IEnvelope pRefreshEnv = new EnvelopeClass();
                    IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                    double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                    if (lRefreshRefOffset > lMapVertextSize)
                        pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                    else
                        pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Shape = pNewPolyline;
                    m_pFeature.Store();
                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    m_pDisplayFeedback = null;
                    m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                    CommonUtil.DrawVertex(this.m_pActiveView, pNewPolyline);
                    m_SelVertexEle = null;

                    pRefreshEnv = m_pFeature.Shape.Envelope;
                    if (lRefreshRefOffset > lMapVertextSize)
                        pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                    else
                        pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

                    m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                    if (this.OnEditEntityModifyGeometry != null)
                        this.OnEditEntityModifyGeometry(m_pFeature, pNewPolyline);
                }

                // All four editing items are disabled first; then only the ones that fit the hover
                // state are enabled, and only when the layer is neither read-only nor out of
                // range. On a vertex: break and delete node. Near the line: insert node (at this
                // click) and delete feature. Elsewhere: delete feature only. The menu opens at the
                // release position in every case.
                if (button == 2 && m_pFeature != null)
                {
                    mnuAddNode.Enabled = false;
                    mnuDeleteNode.Enabled = false;
                    mnuBreakFeature.Enabled = false;
                    mnuDeleteFeature.Enabled = false;
                    if (m_IsVertexSelect)
                    {
                        //编辑图层不可见或者不可编辑时,则不能添加按钮选项
                        if (!(m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal ||
                        m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull))
                        {
                            mnuBreakFeature.Enabled = true;
                            mnuDeleteNode.Enabled = true;
                        }
                        // Marks the menu as open so the click that closes it starts no drag in
                        // OnMouseDown.
                        m_IsRightButtonDown = true;
                        m_RightButton.Show(m_pMapControl, m_MDPoint);
                    }
                    else if (m_IsInTol)
                    {
                        // The snapped click point is kept for mnuAddNode_Click.
                        m_pNewPoint = pPoint;
                        //编辑图层不可见或者不可编辑时,则不能添加按钮选项
                        if (!(m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal ||
                        m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull))
                        {
                            mnuAddNode.Enabled = true;
                            mnuDeleteFeature.Enabled = true;
                        }
                        m_IsRightButtonDown = true;
                        m_RightButton.Show(m_pMapControl, m_MDPoint);
                    }
                    else
                    {
                        //编辑图层不可见或者不可编辑时,则不能添加按钮选项
                        if (!(m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal ||
                        m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull))
                        {
                            mnuDeleteFeature.Enabled = true;
                        }
                        m_IsRightButtonDown = true;
                        m_RightButton.Show(m_pMapControl, m_MDPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                m_pDisplayFeedback = null;
                m_pLineMovePF = null;
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        /// <summary>
        /// The Delete key removes the selected line like the delete-feature menu item. It also
        /// clears the map selection before deleting, and it uses the same refresh and state reset.
        /// </summary>
        public override void OnKeyDown(int keyCode, int shift)
        {
            if (keyCode == (int)Keys.Delete)
            {
                if (m_pFeature != null)
                {
                    IEnvelope pRefreshEnv = new EnvelopeClass();
                    IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                    double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                    if (lRefreshRefOffset > lMapVertextSize)
                        pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                    else
                        pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

                    this.m_pActiveView.GraphicsContainer.DeleteAllElements();
                    this.m_pMap.ClearSelection();
                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Delete();
                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                    if (this.OnFeatureDeleted != null)
                        this.OnFeatureDeleted(m_pFeature);
                    m_IsVertexSelect = false;
                    m_IsInTol = false;
                    m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                    m_pFeature = null;
                    m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);

                }
            }
        }
        /// <summary>
        /// Inserts pNewPoint before index NewVertexIndex in a copy of the shape, as the property
        /// editor requests, stores it as one edit operation and redraws the markers. The refresh
        /// envelope is taken after storing, so it covers the new shape. Example: inserting at index
        /// 2 into a line of four points makes the new point the third of five.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropInsertVertexNode(IPoint pNewPoint, int NewVertexIndex)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPolyLinePtClt = (IPointCollection)m_pFeature.ShapeCopy;
                //插入一个节点
                pPolyLinePtClt.InsertPoints(NewVertexIndex, 1, ref pNewPoint);

                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPolyLinePtClt;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pNewPolyLine = (IPolyline)pPolyLinePtClt;

                CommonUtil.DrawVertex(this.m_pActiveView, pNewPolyLine);
                m_SelVertexEle = null;

                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            }
        }

        /// <summary>
        /// Deletes vertex OldVertexIndex at the property editor's request, refusing when only two
        /// or fewer points remain. The envelope is taken before the removal and covers the shorter
        /// result. No event is raised here.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropDeleteVertextNode(IPoint pOldPoint, int OldVertexIndex)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPolyLinePtClt = (IPointCollection)m_pFeature.ShapeCopy;
                if (pPolyLinePtClt.PointCount <= 2)
                {
                    System.Windows.Forms.MessageBox.Show("结点少于3个,不能再删除结点", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

                pPolyLinePtClt.RemovePoints(OldVertexIndex, 1);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPolyLinePtClt;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                IPolyline pNewPolyLine = (IPolyline)pPolyLinePtClt;
                CommonUtil.DrawVertex(this.m_pActiveView, pNewPolyLine);
                m_SelVertexEle = null;

                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            }
        }

        /// <summary>
        /// Moves vertex VertexIndex to pNewPoint at the property editor's request. Like the drag
        /// path, it refreshes the old extent before and the new extent after, because the moved
        /// vertex can leave the old envelope.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropModifyVertxNode(IPoint pNewPoint, int VertexIndex)
        {
            //init variable
            IEnvelope pRefreshEnv = new EnvelopeClass();
            IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
            double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
            pRefreshEnv.Union(m_pFeature.Shape.Envelope);

            if (lRefreshRefOffset > lMapVertextSize)
                pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
            else
                pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

            IPointCollection pPolyLinePtClt = (IPointCollection)m_pFeature.ShapeCopy;
            pPolyLinePtClt.UpdatePoint(VertexIndex, pNewPoint);
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Shape = (IGeometry)pPolyLinePtClt;
            m_pFeature.Store();
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

            m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            IPolyline pNewPolyLine = (IPolyline)pPolyLinePtClt;
            CommonUtil.DrawVertex(m_pActiveView, pNewPolyLine);
            m_SelVertexEle = null;
            pRefreshEnv = m_pFeature.Shape.Envelope;
            if (lRefreshRefOffset > lMapVertextSize)
                pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
            else
                pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
            m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
        }
        /// <summary>
        /// Highlights the vertex picked in the property editor with a red square marker; indices
        /// out of range and empty points are ignored. The first pick adds the element and refreshes
        /// around the point. Later picks refresh around the old position and the new one after
        /// moving the element, so the old square is erased. Each refresh area is grown by the
        /// on-map vertex size so the whole marker repaints.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropSelectVertexNode(int SelectVertexIndex)
        {
            try
            {
                IPointCollection pPointCln = (IPointCollection)m_pFeature.ShapeCopy;
                if (SelectVertexIndex < 0 || SelectVertexIndex > pPointCln.PointCount - 1)
                    return;
                IPoint pPoint = pPointCln.get_Point(SelectVertexIndex);
                if (pPoint == null || pPoint.IsEmpty)
                    return;
                if (m_SelVertexEle == null)
                {
                    m_SelVertexEle = new MarkerElementClass();
                    IMarkerElement pMarkerEle = (IMarkerElement)m_SelVertexEle;
                    ISimpleMarkerSymbol pSimpleMarSym = new SimpleMarkerSymbolClass();
                    pSimpleMarSym.Style = esriSimpleMarkerStyle.esriSMSSquare;
                    IRgbColor pRGB = new RgbColorClass();
                    pRGB.Red = 255;
                    pSimpleMarSym.Color = pRGB;
                    pMarkerEle.Symbol = pSimpleMarSym;

                    m_SelVertexEle.Geometry = pPoint;
                    m_pActiveView.GraphicsContainer.AddElement(m_SelVertexEle, 0);
                    IEnvelope pEnvp = new EnvelopeClass();
                    pEnvp.Union(pPoint.Envelope);
                    double vertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pEnvp.Expand(vertexMapSize, vertexMapSize, false);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvp);

                }
                else
                {
                    IEnvelope pEnvp = new EnvelopeClass();
                    pEnvp.Union(m_SelVertexEle.Geometry.Envelope);
                    double vertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pEnvp.Expand(vertexMapSize, vertexMapSize, false);

                    m_SelVertexEle.Geometry = pPoint;
                    m_pActiveView.GraphicsContainer.UpdateElement(m_SelVertexEle);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvp);

                    pEnvp = pPoint.Envelope;
                    pEnvp.Expand(vertexMapSize, vertexMapSize, false);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvp);

                }

            }
            catch (Exception ex)
            {
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }
        /// <summary>
        /// Breaks the line at BreakVertexIndex at the property editor's request, using the same
        /// checks, confirmation and two-feature split as the break menu item. It raises no break
        /// event; afterwards it clears the selection and all graphics.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropBreakPolyline(IPoint pBreakPoint, int BreakVertexIndex)
        {
            IPointCollection pPtColl = (IPointCollection)m_pFeature.ShapeCopy;
            if (pPtColl.PointCount <= 2)
            {
                System.Windows.Forms.MessageBox.Show("对不起，节点数已达到最少数不能再打断");
                return;
            }
            if ((BreakVertexIndex == 0) || (BreakVertexIndex == (pPtColl.PointCount - 1)))
            {
                MessageBox.Show("此处不能打断，操作失败");
                return;
            }
            if (System.Windows.Forms.DialogResult.Yes != MessageBox.Show("你确信要在该节点处打断吗？", "系统提示！", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                return;

            IEnvelope pRefreshEnv = new EnvelopeClass();
            IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
            double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
            pRefreshEnv.Union(m_pFeature.Shape.Envelope);
            if (lRefreshRefOffset > lMapVertextSize)
                pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
            else
                pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);

            IPointCollection pPtColl1 = new PolylineClass();
            IZAware pZaware1 = (IZAware)pPtColl1;
            pZaware1.ZAware = true;
            for (int i = 0; i <= BreakVertexIndex; i++)
            {
                object missObj1 = pPtColl1.PointCount - 1;
                object missObj2 = System.Reflection.Missing.Value;
                pPtColl1.AddPoint(pPtColl.get_Point(i), ref missObj2, ref missObj1);
            }
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Shape = (IGeometry)pPtColl1;
            m_pFeature.Store();


            IPointCollection pPtColl2 = new PolylineClass();
            IZAware pZaware2 = (IZAware)pPtColl2;
            pZaware2.ZAware = true;
            for (int i = BreakVertexIndex; i <= (pPtColl.PointCount - 1); i++)
            {
                object missObj1 = pPtColl2.PointCount - 1;
                object missObj2 = System.Reflection.Missing.Value;
                pPtColl2.AddPoint(pPtColl.get_Point(i), ref missObj2, ref missObj1);
            }

            IFeatureLayer pCurFeatLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            IFeature pNewFeature = pCurFeatLayer.FeatureClass.CreateFeature();
            pNewFeature.Shape = (IGeometry)pPtColl2;
            pNewFeature.Store();
            this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

            m_pMap.ClearSelection();
            m_pActiveView.GraphicsContainer.DeleteAllElements();
            m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
        }

        /// <summary>
        /// Appends a vertex at the given X, Y and Z to the end of the selected line, stores it as
        /// one edit operation, redraws the markers and refreshes the new extent. No add-node event
        /// is raised here.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendXYZFinished(double XPos, double YPos, double ZPos)
        {
            if (m_pFeature != null && null != m_pFeature.ShapeCopy)
            {
                IPointCollection pPts = (IPointCollection)m_pFeature.ShapeCopy;
                IPoint pPoint = new PointClass();
                pPoint.X = XPos;
                pPoint.Y = YPos;
                pPoint.Z = ZPos;

                // Missing for both the before and after arguments appends the point at the end of
                // the line.
                object missObj = System.Reflection.Missing.Value;
                pPts.AddPoint(pPoint, ref missObj, ref missObj);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPts;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pChangePolyline = (IPolyline)pPts;
                CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
                m_SelVertexEle = null;
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
            }
        }

        /// <summary>
        /// Extends the line from its last vertex with a new point that SpatialGeoOpUtil.GetPoint
        /// derives from the grade, azimuth and length. The point is stored, and the add-node event
        /// carries the new vertex's index, PointCount - 1 after the append. Example: a four-point
        /// line gains index 4.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendAspectAzimuthLenFinished(double ExtendLength, double GradeValue, double AzimuthValue)
        {
            if (m_pFeature != null && null != m_pFeature.ShapeCopy)
            {
                IPointCollection pPts = (IPointCollection)m_pFeature.ShapeCopy;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPts.get_Point(pPts.PointCount - 1), GradeValue, AzimuthValue, ExtendLength);

                object missObj = System.Reflection.Missing.Value;
                pPts.AddPoint(pPoint, ref missObj, ref missObj);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPts;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pChangePolyline = (IPolyline)pPts;
                CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
                m_SelVertexEle = null;
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                //引发添加新节点的消息
                if (this.OnEditEntityAddVertexNode != null)
                    this.OnEditEntityAddVertexNode(pPoint, pPts.PointCount - 1);
            }
        }

        /// <summary>
        /// Same append, store and announce sequence as the length-based extension. The new point
        /// comes from the last vertex with grade, azimuth and a target Z (DestZ) instead of a
        /// length.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendAzimuthGradeDestZFinished(double DestZ, double GradeValue, double AzimuthValue)
        {
            if (m_pFeature != null && null != m_pFeature.ShapeCopy)
            {
                IPointCollection pPts = (IPointCollection)m_pFeature.ShapeCopy;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPts.get_Point(pPts.PointCount - 1),
                    GradeValue, AzimuthValue, DestZ, true);

                object missObj = System.Reflection.Missing.Value;
                pPts.AddPoint(pPoint, ref missObj, ref missObj);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPts;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pChangePolyline = (IPolyline)pPts;
                CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
                m_SelVertexEle = null;
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                //引发添加新节点的消息
                if (this.OnEditEntityAddVertexNode != null)
                    this.OnEditEntityAddVertexNode(pPoint, pPts.PointCount - 1);
            }
        }

        /// <summary>
        /// The new point is built from the last two vertices plus azimuth and length, so the line
        /// needs at least two vertices. The rest matches the other extension handlers.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameGradeAzimuthFinished(double ExtendLength, double AzimuthValue)
        {
            if (m_pFeature != null && null != m_pFeature.ShapeCopy)
            {
                IPointCollection pPts = (IPointCollection)m_pFeature.ShapeCopy;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPts.get_Point(pPts.PointCount - 2),
                    pPts.get_Point(pPts.PointCount - 1), AzimuthValue, ExtendLength, true);

                object missObj = System.Reflection.Missing.Value;
                pPts.AddPoint(pPoint, ref missObj, ref missObj);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPts;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pChangePolyline = (IPolyline)pPts;
                CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
                m_SelVertexEle = null;
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                //引发添加新节点的消息
                if (this.OnEditEntityAddVertexNode != null)
                    this.OnEditEntityAddVertexNode(pPoint, pPts.PointCount - 1);
            }
        }

        /// <summary>
        /// Passes the last two vertices and ExtendLength to SpatialGeoOpUtil.GetPoint. The new
        /// point is then appended, stored, drawn and announced like the other extensions.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameAspectFinished(double ExtendLength)
        {
            if (m_pFeature != null && null != m_pFeature.ShapeCopy)
            {
                IPointCollection pPts = (IPointCollection)m_pFeature.ShapeCopy;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPts.get_Point(pPts.PointCount - 2),
                    pPts.get_Point(pPts.PointCount - 1), ExtendLength);

                object missObj = System.Reflection.Missing.Value;
                pPts.AddPoint(pPoint, ref missObj, ref missObj);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPts;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pChangePolyline = (IPolyline)pPts;
                CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
                m_SelVertexEle = null;
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                //引发添加新节点的消息
                if (this.OnEditEntityAddVertexNode != null)
                    this.OnEditEntityAddVertexNode(pPoint, pPts.PointCount - 1);
            }
        }

        /// <summary>
        /// Passes the last two vertices with a grade and a length; the result is appended, stored
        /// and announced like the other extensions.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameAspectGradeFinished(double ExtendLength, double GradeValue)
        {
            if (m_pFeature != null && null != m_pFeature.ShapeCopy)
            {
                IPointCollection pPts = (IPointCollection)m_pFeature.ShapeCopy;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPts.get_Point(pPts.PointCount - 2),
                    pPts.get_Point(pPts.PointCount - 1), GradeValue, ExtendLength);

                object missObj = System.Reflection.Missing.Value;
                pPts.AddPoint(pPoint, ref missObj, ref missObj);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPts;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pChangePolyline = (IPolyline)pPts;
                CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
                m_SelVertexEle = null;
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                //引发添加新节点的消息
                if (this.OnEditEntityAddVertexNode != null)
                    this.OnEditEntityAddVertexNode(pPoint, pPts.PointCount - 1);
            }
        }

        /// <summary>
        /// Same GetPoint call shape as the same-grade azimuth handler. It passes the warp angle and
        /// false as the last argument, where that handler passes the azimuth and true.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameGradeWarpAngleFinished(double ExtendLength, double WarpValue)
        {
            if (m_pFeature != null && null != m_pFeature.ShapeCopy)
            {
                IPointCollection pPts = (IPointCollection)m_pFeature.ShapeCopy;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPts.get_Point(pPts.PointCount - 2),
                    pPts.get_Point(pPts.PointCount - 1), WarpValue, ExtendLength, false);

                object missObj = System.Reflection.Missing.Value;
                pPts.AddPoint(pPoint, ref missObj, ref missObj);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPts;
                m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolyline pChangePolyline = (IPolyline)pPts;
                CommonUtil.DrawVertex(this.m_pActiveView, pChangePolyline);
                m_SelVertexEle = null;
                IEnvelope pRefreshEnv = new EnvelopeClass();
                IFeatureLayer pFeatureLayer = this.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double lRefreshRefOffset = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                double lMapVertextSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnv.Union(m_pFeature.Shape.Envelope);
                if (lRefreshRefOffset > lMapVertextSize)
                    pRefreshEnv.Expand(lRefreshRefOffset, lRefreshRefOffset, false);
                else
                    pRefreshEnv.Expand(lMapVertextSize, lMapVertextSize, false);
                m_pActiveView.PartialRefresh(RefreshDrawPhase, null, pRefreshEnv);
                //引发添加新节点的消息
                if (this.OnEditEntityAddVertexNode != null)
                    this.OnEditEntityAddVertexNode(pPoint, pPts.PointCount - 1);
            }
        }

        /// <summary>
        /// Dynamic point input is handled entirely by the base class.
        /// </summary>
        public override void CurEditorControllerUI_OnDYNPointInputed(object sender, IPoint pNewPoint)
        {
            base.CurEditorControllerUI_OnDYNPointInputed(sender, pNewPoint);
        }

        #endregion

        #region Method
        /// <summary>
        /// 求两空间对象间的距离
        /// </summary>
        /// <param name="pGeometryOne"></param>
        /// <param name="pGeometryOther"></param>
        /// <returns></returns>
        private double GetDistenceBetweenTwoGeo(IGeometry pGeometryOne, IGeometry pGeometryOther)
        {
            // Shortest distance between the two geometries, using the first geometry's proximity
            // operator; it is 0 when they touch. OnMouseMove passes a copy of the line and the
            // cursor point.
            IProximityOperator pProximity = (IProximityOperator)pGeometryOne;
            return pProximity.ReturnDistance(pGeometryOther);
        }

        #endregion
    }

}
