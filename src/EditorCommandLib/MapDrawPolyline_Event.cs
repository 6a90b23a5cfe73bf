/*
 * Draws new polylines on the map and edits the current polyline feature through mouse, keyboard,
 * context-menu and property-panel input. With no vertex or line under the cursor, clicks feed a
 * rubber-band sketch (m_pPolylineFB), and a double-click or Enter turns it into a new feature in
 * the edited layer, which then becomes m_pFeature. Mouse moves hit-test m_pFeature and set
 * m_IsVertexSelect, m_IsInTol, m_lngSegIndex and the cursor. The next left press reads those flags
 * to start a vertex drag or a whole-line drag, and mouse up stores the result. Right-click opens
 * the menu built in the Init file, whose handlers and the property-panel callbacks change
 * m_pFeature by vertex index. Each write sits between StartEditOperation and StopEditOperation and
 * is followed by a partial refresh and, in most paths, an editor event.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.esriSystem;
using System.Drawing;
using IXVOTEC.TELVOZO.EditorFramework;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    public partial class MapDrawPolyline : EditorCmdToolBase
    {
        /// <summary>
        /// 顶点选择标志位
        /// </summary>
        private bool m_IsVertexSelect = false;
        /// <summary>
        /// 顶点选择容差标志位
        /// </summary>
        private bool m_IsInTol = false;
        /// <summary>
        /// Vertex index found by the last successful hover hit test in OnMouseMove. The vertex
        /// drag, the break and the delete-node paths all act on this index, so it must describe
        /// m_pFeature's current shape when they run.
        /// </summary>
        private int m_lngSegIndex = 0;
        /// <summary>
        /// Part index recorded together with m_lngSegIndex when the hover hit test lands on a
        /// vertex.
        /// </summary>
        private int m_PrtIndex = 0;
        /// <summary>
        /// Cursor handle stored as an int and returned by the Cursor property. Hover results switch
        /// it between the move, all-move and normal icons, and deleting the feature resets it to
        /// normal.
        /// </summary>
        private int m_MouseCursor;
        /// <summary>
        /// 记录右键是否按下,用于控制右键菜单的显示
        /// </summary>
        private bool m_IsRightButtonDown = false;
        /// <summary>
        /// 当前编辑的图元
        /// </summary>
        private IFeature m_pFeature = null;
        //绘制图元
        private IPoint m_pNewPoint = null;
        /// <summary>
        /// 线节点移动反馈对象
        /// </summary>
        private ILineMovePointFeedback m_pLineMovePF = null;
        /// <summary>
        /// Red X marker placed by the property panel's vertex selection. Every geometry change sets
        /// it to null, so the next selection creates a fresh marker instead of moving a stale one.
        /// </summary>
        private IElement m_SelVertexEle = null;
        /// <summary>
        /// Whole-line move feedback. It is non-null only between a left press near the line and the
        /// matching mouse up, and OnMouseMove and OnMouseUp use that to tell a line drag from plain
        /// hovering.
        /// </summary>
        private IDisplayFeedback m_pDisplayFeedback = null;
        //鼠标位置
        private System.Drawing.Point m_MDPoint;
        #region MapDrawPolyline_Event Member
        /// <summary>
        /// These overrides of the base tool's events are raised after each committed edit or
        /// selection change, so that other editor panels can follow the current feature. Each raise
        /// is guarded against having no subscribers.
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
        public override event CreateFeatureDele OnFeatureCreated;
        #endregion

        #region MapDrawPolyline_Event function
        /// <summary>
        /// 缩放到当前图元
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuZoomToCurFeature_Click(object sender, EventArgs e)
        {
            // With no current feature there is nothing to zoom to.
            if (m_pFeature == null)
                return;
            // The margin is 1/50 of the current view size. Expand with asRatio false adds it on
            // every side: a view 1000 units wide gives dWidth 20, so a feature 200 wide is shown
            // in an extent 240 wide.
            double dWidth = m_pActiveView.Extent.Width / 50.0;
            double dHeight = m_pActiveView.Extent.Height / 50.0;
            IEnvelope pEnvelope = m_pFeature.Extent;
            pEnvelope.Expand(dWidth, dHeight, false);
            m_pActiveView.Extent = pEnvelope;
            m_pActiveView.Refresh();
        }
        /// <summary>
        /// 删除当前图元
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuDeleteFeature_Click(object sender, EventArgs e)
        {
            if (m_pFeature != null)
            {
                // Removes the vertex markers and other graphics that belong to the feature about
                // to be deleted.
                m_pActiveView.GraphicsContainer.DeleteAllElements();
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                // The refresh envelope is taken from the shape before the delete, so the area the
                // feature covered can be redrawn afterwards.
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                // The envelope grows by the larger of the layer's symbol margin and the vertex
                // marker size, so that wide line symbols or markers at the feature's edge are
                // redrawn too. The same pattern recurs after every edit in this file.
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                // The delete runs inside its own edit operation, which makes it one undoable step
                // in the workspace edit session.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Delete();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                // Subscribers receive the feature object after it has been deleted, so they should
                // read only what survives a delete.
                if (OnFeatureDeleted != null)
                    OnFeatureDeleted(m_pFeature);
                // Clears the hover state and current feature so that later mouse moves and menu
                // clicks do not act on the deleted row.
                m_IsVertexSelect = false;
                m_IsInTol = false;
                m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                m_pFeature = null;
                // Redraws geography, selection and graphics inside the envelope, which clears both
                // the line and its selection highlight.
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
            }
        }

        /// <summary>
        /// Shows a print preview of a copy of the current shape. Any exception is swallowed,
        /// including the one thrown when there is no current feature, so the command then does
        /// nothing.
        /// </summary>
        private void mnuPreviewGeometry_Click(object sender, EventArgs e)
        {
            try
            {
                CommonUtil.PrintPreviewGeometry(m_pFeature.ShapeCopy);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 选中的地图图元断开图形后折分
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuBreakFeature_Click(object sender, EventArgs e)
        {
            IPointCollection pPointCollection;
            IPointCollection pNewPolylinePC;
            IZAware pZAware;
            IFeatureLayer pFeatureLayer;
            IFeature pNewFeature;

            // ShapeCopy is used so the split reads the original vertices while the feature's shape
            // is being replaced.
            pPointCollection = (IPointCollection)m_pFeature.ShapeCopy;
            // A line of two points has no interior vertex to break at.
            if (pPointCollection.PointCount <= 2)
            {
                MessageBox.Show("对不起，节点数已达到最少数不能再打断");
                return;
            }

            // The break vertex must be interior. Splitting at an end would leave one piece with
            // only one point.
            if (m_lngSegIndex == 0 || m_lngSegIndex == pPointCollection.PointCount - 1)
            {
                MessageBox.Show("此处不能打断，操作失败");
                return;
            }

            // Nothing changes unless the user confirms.
            if (DialogResult.Yes == MessageBox.Show("你确信要在该节点处打断吗？", "系统提示！", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);

                #region 实际分离节点

                // Pieces are built Z-aware so that vertex Z values carried over from the source
                // survive being added.
                pNewPolylinePC = new PolylineClass();
                pZAware = pNewPolylinePC as IZAware;
                pZAware.ZAware = true;

                // The break point is kept for the event before the original feature's shape is
                // replaced.
                IPoint pBreakPoint = pPointCollection.get_Point(m_lngSegIndex);

                // The first piece keeps vertices 0 through the break index. For 5 points broken at
                // index 2, the original feature becomes points 0,1,2 and the new feature gets
                // points 2,3,4, so both pieces share vertex 2.
                for (int i = 0; i <= m_lngSegIndex; i++)
                {
                    object missing = System.Type.Missing;
                    pNewPolylinePC.AddPoint(pPointCollection.get_Point(i), ref missing, ref missing);
                }
                // Storing the shortened original and creating the second feature share one edit
                // operation, so a single undo reverses the whole break.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pNewPolylinePC as IGeometry;
                m_pFeature.Store();
                pNewPolylinePC = new PolylineClass();
                pZAware = pNewPolylinePC as IZAware;
                pZAware.ZAware = true;
                for (int i = m_lngSegIndex; i <= pPointCollection.PointCount - 1; i++)
                {
                    object missing = System.Type.Missing;
                    pNewPolylinePC.AddPoint(pPointCollection.get_Point(i), ref missing, ref missing);
                }
                pFeatureLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                // The second piece becomes a new row in the edited layer. Only its Shape is set
                // here before Store.
                pNewFeature = pFeatureLayer.FeatureClass.CreateFeature();
                pNewFeature.Shape = pNewPolylinePC as IGeometry;
                pNewFeature.Store();

                #endregion

                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                // The edits are already committed by this point, so a failure in the event
                // handlers or the refresh is only logged.
                try
                {
                    if (OnEditEntityBreakPolyline != null)
                        OnEditEntityBreakPolyline(pBreakPoint, m_lngSegIndex);
                    // Clearing the selection and graphics removes highlights and markers drawn for
                    // the pre-break geometry.
                    m_pMap.ClearSelection();
                    m_pActiveView.GraphicsContainer.DeleteAllElements();
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                }
                catch (Exception ex)
                {
                    IXVOTEC.TELVOZO.SubSystemManager.EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
                }
            }
        }
        /// <summary>
        /// 删除所选中的图元的顶点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuDeleteNode_Click(object sender, EventArgs e)
        {
            //删除当前节点
            if (m_pFeature == null)
            {
                // Deleting a vertex needs a current feature.
                MessageBox.Show("当前选中图元为空");
            }
            else if (((IPointCollection)m_pFeature.ShapeCopy).PointCount <= 2)
            {
                // At least two points must remain after the removal, so lines with two or fewer
                // points are refused.
                MessageBox.Show("结点过少不能再进行删除!");
            }
            else
            {
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                #endregion

                // The removal works on a copy, and the feature changes only when the copy is
                // assigned as its Shape.
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                // The removed point is captured before RemovePoints so the event can report its
                // location.
                IPoint pDeletedPoint = pPointCollection.get_Point(m_lngSegIndex);
                // Removes the vertex chosen by the last hover hit. With 4 points and m_lngSegIndex
                // 1, points 0, 2 and 3 remain, renumbered 0, 1 and 2.
                pPointCollection.RemovePoints(m_lngSegIndex, 1);
                pPointCollection.UpdatePoint(0, pPointCollection.get_Point(0));
                IPolyline pPolyline = pPointCollection as IPolyline;
                // The shape is assigned before the edit operation starts, and only Store runs
                // inside it.
                m_pFeature.Shape = pPolyline as IGeometry;

                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion

                // Redraws the vertex markers so they match the reduced line.
                CommonUtil.DrawVertex(m_pActiveView, pPolyline);

                // The old selection marker no longer matches the geometry, so the next panel
                // selection creates a new one.
                m_SelVertexEle = null;
                if (OnEditEntityDeleteVertexNode != null)
                    OnEditEntityDeleteVertexNode(pDeletedPoint, m_lngSegIndex);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
            }
        }
        /// <summary>
        /// 添加所选中图元的顶点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuAddNode_Click(object sender, EventArgs e)
        {
            // Adding a vertex needs a current feature.
            if (m_pFeature == null)
            {
                MessageBox.Show("当前选中图元为空");
                return;
            }
            //存储当前分割点在分割成的两个折线中的哪个子折线.
            bool blnOnBoundary = false;
            //插入点索引
            int lngNewVertexIndex = -1;
            int lngPartIndex = -1;
            double dTestDist = -1.0;
            bool blnRightSide = false;

            IPolyline pFeaturePolyline = m_pFeature.ShapeCopy as IPolyline;

            #region 为选中的图元添加结点
            // m_pNewPoint was saved by the right-click in OnMouseUp. With projectOnto true the
            // point is first snapped onto the line. With createPart false the line gains a vertex
            // there but stays a single part.
            pFeaturePolyline.SplitAtPoint(m_pNewPoint, true, false, out blnOnBoundary, out lngNewVertexIndex, out lngPartIndex);

            IPoint pHitPoint = new PointClass();
            IHitTest pHitTest = pFeaturePolyline as IHitTest;
            // Finds the vertex just inserted within a radius of 1/200 of the view width (5 map
            // units for a view 1000 wide). HitTest writes the part index into its sixth argument
            // and the segment index into its seventh, so lngNewVertexIndex receives the part and
            // lngPartIndex receives the vertex index.
            pHitTest.HitTest(m_pNewPoint, m_pActiveView.Extent.Width / 200.0, esriGeometryHitPartType.esriGeometryPartVertex, pHitPoint, ref dTestDist, ref lngNewVertexIndex, ref lngPartIndex, ref blnRightSide);
            // Assigned after the hit test, so the hit test reads the split geometry and not the
            // stored one.
            m_pFeature.Shape = pFeaturePolyline as IGeometry;
            #endregion

            #region 更新编辑图元
            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Store();
            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
            #endregion
            // Redraws the vertex markers so the new vertex shows.
            CommonUtil.DrawVertex(m_pActiveView, pFeaturePolyline);
            m_SelVertexEle = null;
            #region 刷新图元区域
            IEnvelope pEnvelope = new EnvelopeClass();
            IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
            double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
            pEnvelope.Union(m_pFeature.Shape.Envelope);
            if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
            else
                pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
            // The refresh covers the updated shape, so the new vertex and its marker both appear.
            this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

            #endregion
            // pHitPoint carries the location HitTest found for the new vertex.
            if (OnEditEntityInsertVertexNode != null)
                OnEditEntityInsertVertexNode(pHitPoint, lngPartIndex);
        }

        #region OnMouseDown
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            // Normal and LayerNull layers refuse new lines with a warning. LayerEditable and any
            // other value go on to edit or draw.
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.Normal:
                case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerNull:
                    // The help panel shows the message only if one is registered.
                    if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                        m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";

                    System.Windows.Forms.MessageBox.Show("当前图层不能新建图元!", System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    break;
                case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerEditable:
                default:
                    #region 获取当前点
                    //记住这个点  
                    IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                    GeometrySnapEventArgs pGeometrySnapEventArgs = null;

                    // A successful snap replaces the raw click with the snap agent's hit point.
                    if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pGeometrySnapEventArgs))
                    {
                        pPoint = pGeometrySnapEventArgs.HitPoint;
                    }

                    //钳制高程点,防止为Double.NaN
                    if (Double.IsNaN(pPoint.Z)) pPoint.Z = 0.0;
                    
                    // The point is made Z-aware so its Z, clamped to 0 when it was NaN, is kept
                    // when the point enters a Z-aware line.
                    IZAware pZAware = pPoint as IZAware;
                    pZAware.ZAware = true;
                    # endregion
                    #region 顶点选中情况下鼠标点击事件
                    // A vertex under the cursor takes priority over a line hit. Only the left
                    // button (1) starts a drag, and no drag starts while the right-click menu flag
                    // is set.
                    if (m_pFeature != null && m_IsVertexSelect && button == 1 && !m_IsRightButtonDown)
                    {
                        //创建若干个反馈元素和DisplayFeedback对象，用来显示线要素点的当前位置和线移动的反馈过程
                        IPolyline pEditPolyline = m_pFeature.Shape as IPolyline;
                        m_pLineMovePF = new LineMovePointFeedbackClass();
                        m_pLineMovePF.Display = m_pActiveView.ScreenDisplay;
                        // Starts a drag of the vertex at m_lngSegIndex on the current shape.
                        // OnMouseMove moves it and OnMouseUp stops it and stores the result.
                        m_pLineMovePF.Start(pEditPolyline, m_lngSegIndex, pPoint);
                    }
                    #endregion
                    #region 鼠标点击线上
                    else if (m_pFeature != null && m_IsInTol && button == 1 && !m_IsRightButtonDown)
                    {
                        //创建若干个反馈元素和DisplayFeedback对象，用来显示线要素点的当前位置和线移动的反馈过程
                        m_pDisplayFeedback = new MoveLineFeedbackClass();
                        m_pDisplayFeedback.Display = m_pActiveView.ScreenDisplay;
                        IMoveLineFeedback pMoveLineFeedback = m_pDisplayFeedback as IMoveLineFeedback;
                        // The feedback starts from the press point, so the line moves by the
                        // offset between this point and later mouse positions.
                        pMoveLineFeedback.Start(m_pFeature.Shape as IPolyline, pPoint);

                    }
                    #endregion
                    // Away from the current feature the press goes to sketching. This branch does
                    // not look at the button, so any button press adds a sketch point.
                    if (!m_IsVertexSelect && !m_IsInTol)
                    {
                        if (Double.IsNaN(pPoint.Z))
                        {
                            //钳制高程点,防止为Double.NaN
                            pPoint.Z = 0.0;

                            pZAware = pPoint as IZAware;
                            pZAware.ZAware = true;
                        }
                        //没有测中节点或者图元
                        if (m_pPolylineFB == null)
                        {
                            //擦除上一个编辑的图元
                            IEnvelope pEnvelope = new EnvelopeClass();

                            // The refresh margins are computed first and are used only when a
                            // previous feature exists.
                            IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                            double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                            double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                            // Without a previous feature the envelope stays empty.
                            if (m_pFeature != null)
                            {
                                pEnvelope = m_pFeature.Shape.Envelope;
                                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                                else
                                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                            }
                            // A new sketch drops the current feature, the base's edited feature
                            // and shape, the selection and all graphics, so hover editing stops
                            // until the new line is finished.
                            m_pFeature = null;
                            m_CurEditedFeature = null;
                            m_CurEditedShape = null;
                            m_pMap.ClearSelection();
                            m_pActiveView.GraphicsContainer.DeleteAllElements();
                            m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                            //创建若干个反馈元素和DisplayFeedback对象，
                            //用来显示新建的线要素的当前位置和线创建过程中的反馈过程
                            m_pPolylineFB = new NewLineFeedbackClass();
                            // The sketch draws on the screen display and starts at the first
                            // clicked point.
                            m_pPolylineFB.Display = m_pActiveView.ScreenDisplay;
                            m_pPolylineFB.Start(pPoint);

                            // Reports the first vertex with m_PointIdx, which is 0 because
                            // finishing or cancelling the previous sketch reset it.
                            if (OnEditEntityAddVertexNode != null)
                                OnEditEntityAddVertexNode(pPoint, m_PointIdx);

                        }
                        else
                        {
                            if (m_pPolylineFB != null)
                            {
                                // Later clicks append to the sketch. m_PointIdx counts from 0, so
                                // the third click reports index 2.
                                m_pPolylineFB.AddPoint(pPoint);
                                m_PointIdx += 1;
                                if (OnEditEntityAddVertexNode != null)
                                    OnEditEntityAddVertexNode(pPoint, m_PointIdx);
                            }

                        }
                    }

                    // The press that follows a right-click menu only clears the flag, so closing
                    // the menu does not also start a drag.
                    if (m_IsRightButtonDown)
                    {
                        m_IsRightButtonDown = false;
                    }
                    break;
            }
        }
        #endregion

        #region 鼠标移动事件
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            // Snapping the hover point keeps the hover position consistent with where a click
            // would land.
            IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
            GeometrySnapEventArgs pGeometrySnapEventArgs = null;
            if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pGeometrySnapEventArgs))
            {
                pPoint = pGeometrySnapEventArgs.HitPoint;
            }

            #region 是绘制模式下鼠标移动
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.Normal:
                case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerNull:
                    // Non-editable layer types get no rubber band and no hover hit testing.
                    return;
                case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerEditable:
                default:
                    // Moves the rubber band's free end to follow the mouse while sketching.
                    if (m_pPolylineFB != null)
                    {
                        m_pPolylineFB.MoveTo(pPoint);
                    }
                    // Hit testing needs a current feature that the layer control allows to be
                    // edited. Otherwise the flags from the last hover stay as they were.
                    if (m_pFeature == null || !m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_pFeature))
                    {
                        return;
                    }
                    #endregion
                    #region 是选择结点模式下的鼠标左键按下事件
                    // While a vertex drag is active, left-button moves update the drag feedback
                    // instead of hit testing.
                    if (m_pLineMovePF != null && button == 1)
                    {
                        //移动图形
                        IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                        //设置当前点的Z值为当前数据的Z值
                        pPoint.Z = pPointCollection.get_Point(m_lngSegIndex).Z;
                        m_pLineMovePF.MoveTo(pPoint);
                    }
                    #endregion
                    #region 是线的模式下的鼠标左键按下事件
                    else if (m_pDisplayFeedback != null && button == 1)
                    {
                        // Moves the whole-line drag feedback during a left-button drag.
                        m_pDisplayFeedback.MoveTo(pPoint);
                    }
                    #endregion
                    else
                    {
                        // Otherwise this is plain hovering. The shape is hit-tested for a vertex
                        // within 1/200 of the view width, for example 5 map units when the view is
                        // 1000 wide.
                        IPolyline pEditPolyline = m_pFeature.Shape as IPolyline;
                        IHitTest pHitTest = pEditPolyline as IHitTest;
                        IPointCollection pPointCollection = pEditPolyline as IPointCollection;
                        IPoint pHitPoint = new PointClass();
                        //测试是否已经到了可以选择的测试半径范围之内
                        double dDistance = 0;
                        int lngPartIndex = 0;
                        int lngNewVertexIndex = 0;
                        bool blnRightSide = false;

                        bool bTestResult = pHitTest.HitTest(pPoint, m_pActiveView.Extent.Width / 200.0, esriGeometryHitPartType.esriGeometryPartVertex, pHitPoint,
                                            ref dDistance, ref lngPartIndex, ref lngNewVertexIndex, ref blnRightSide);
                        if (bTestResult)
                        {
                            // A vertex hit records its index for the vertex drag, break and
                            // delete-node paths, tells listeners which vertex is selected and
                            // switches to the move cursor.
                            m_lngSegIndex = lngNewVertexIndex;
                            m_PrtIndex = lngPartIndex;
                            m_IsVertexSelect = true;
                            m_IsInTol = false;
                            if (OnEditEntitySelectVertexNode != null)
                                OnEditEntitySelectVertexNode(m_lngSegIndex);
                            //更改鼠标形状
                            m_MouseCursor = ResIco.moveico.Handle.ToInt32();
                        }
                        else
                        {
                            m_IsVertexSelect = false;
                            // With no vertex hit, the same tolerance decides whether the cursor is
                            // on the line itself. Inside it, the all-move cursor and m_IsInTol
                            // make the next left press drag the whole line.
                            if (GetDistenceBetweenTwoGeo(m_pFeature.ShapeCopy, pPoint) < m_pActiveView.Extent.Width / 200.0)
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
        #endregion

        #region 鼠标释放事件
        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            try
            {
                // Kept in screen coordinates so the context menu opens where the mouse was
                // released.
                m_MDPoint = new System.Drawing.Point(x, y);
                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                GeometrySnapEventArgs pGeometrySnapEventArgs = null;
                if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pGeometrySnapEventArgs))
                {
                    pPoint = pGeometrySnapEventArgs.HitPoint;
                }

                if (m_pLineMovePF != null && button == 1)
                {
                    // Stop ends the vertex drag and returns the line with the moved vertex.
                    IPolyline pOUTLine = m_pLineMovePF.Stop();

                    #region 设定节点的z值
                    IPointCollection pPointCollection = pOUTLine as IPointCollection;
                    IPoint pPointTemp;
                    // Any NaN Z left by the drag is set to 0 before the line is stored.
                    for (int i = 0; i < pPointCollection.PointCount; i++)
                    {
                        pPointTemp = pPointCollection.get_Point(i);
                        if (Double.IsNaN(pPointTemp.Z))
                        {
                            //钳制高程点,防止为Double.NaN
                            pPointTemp.Z = 0.0;
                            pPointCollection.UpdatePoint(i, pPointTemp);
                        }
                    }
                    IZAware ipZAware = pOUTLine as IZAware;
                    ipZAware.ZAware = true;

                    #endregion

                    // The event reports the moved vertex as it now lies in the returned line.
                    pPoint = pPointCollection.get_Point(m_lngSegIndex);
                    #region 更新编辑图元
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                    double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    // The envelope is taken from the old shape before the new one is assigned, so
                    // the line's previous position is redrawn.
                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                        pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                    else
                        pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Shape = pOUTLine as IGeometry;
                    m_pFeature.Store();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                    #endregion
                    // Clearing the feedback returns mouse moves to hover mode.
                    m_pLineMovePF = null;

                    CommonUtil.DrawVertex(m_pActiveView, pOUTLine);
                    m_SelVertexEle = null;

                    #region 定点刷新编辑图元区域
                    // Two refreshes cover both positions: first the old area, then the area around
                    // the new shape.
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                    #region 刷新刚编辑好的图元

                    pEnvelope = m_pFeature.Shape.Envelope;
                    if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                        pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                    else
                        pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    #endregion
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                    #endregion

                    if (OnEditEntityModifyVertexNode != null)
                        OnEditEntityModifyVertexNode(pPoint, m_lngSegIndex);
                }
                else if (m_pDisplayFeedback != null && button == 1)
                {
                    IMoveLineFeedback pMoveLineFeedback = m_pDisplayFeedback as IMoveLineFeedback;
                    // Stop returns the line at its dropped position, which then replaces the
                    // feature's shape.
                    IPolyline pPolyline = pMoveLineFeedback.Stop();

                    #region 更新编辑图元
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                    double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                        pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                    else
                        pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Shape = pPolyline as IGeometry;
                    m_pFeature.Store();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                    #endregion
                    // Clearing the feedback ends the line drag, so later moves hit-test again.
                    m_pDisplayFeedback = null;

                    CommonUtil.DrawVertex(m_pActiveView, pPolyline);
                    m_SelVertexEle = null;

                    #region 定点刷新编辑图元区域
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                    #region 刷新刚编辑好的图元

                    pEnvelope = m_pFeature.Shape.Envelope;
                    if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                        pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                    else
                        pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    #endregion
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                    #endregion

                    // Subscribers receive both the feature and the new geometry.
                    if (OnEditEntityModifyGeometry != null)
                        OnEditEntityModifyGeometry(m_pFeature, pPolyline as IGeometry);
                }

                // The right-click menu opens only when there is a current feature. The four edit
                // items start disabled and are enabled from the hover state, and then only on
                // editable layer types.
                if (button == 2 && m_pFeature != null)
                {
                    mnuAddNode.Enabled = false;
                    mnuDeleteNode.Enabled = false;
                    mnuBreakFeature.Enabled = false;
                    mnuDeleteFeature.Enabled = false;
                    if (m_IsVertexSelect)
                    {
                        if (m_LayerCanBeEditedControl.LayerEditTypeValue != IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.Normal
                            && m_LayerCanBeEditedControl.LayerEditTypeValue != IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerNull)
                        {
                            // On a vertex, breaking the line and deleting that vertex are offered.
                            mnuBreakFeature.Enabled = true;
                            mnuDeleteNode.Enabled = true;
                        }
                        // Tells the next OnMouseDown to ignore the press that closes this menu.
                        m_IsRightButtonDown = true;
                        m_RightButton.Show(m_pMapControl, m_MDPoint);
                    }
                    else if (m_IsInTol)
                    {
                        // On the line, the release point is kept as the location for "insert
                        // node".
                        m_pNewPoint = pPoint;
                        if (m_LayerCanBeEditedControl.LayerEditTypeValue != IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.Normal
                            && m_LayerCanBeEditedControl.LayerEditTypeValue != IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerNull)
                        {
                            mnuAddNode.Enabled = true;
                            mnuDeleteFeature.Enabled = true;
                        }
                        m_IsRightButtonDown = true;
                        m_RightButton.Show(m_pMapControl, m_MDPoint);

                    }
                    else
                    {
                        if (m_LayerCanBeEditedControl.LayerEditTypeValue != IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.Normal
                            && m_LayerCanBeEditedControl.LayerEditTypeValue != IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerNull)
                        {
                            // Away from the line only deleting the whole feature is offered. Zoom
                            // and print preview are never disabled here.
                            mnuDeleteFeature.Enabled = true;
                        }
                        m_IsRightButtonDown = true;
                        m_RightButton.Show(m_pMapControl, m_MDPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure both drag feedbacks are dropped, so the tool falls back to hover
                // mode instead of keeping a half-finished drag.
                m_pDisplayFeedback = null;
                m_pLineMovePF = null;
                IXVOTEC.TELVOZO.SubSystemManager.EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }
        #endregion

        #region 双击结束绘制事件
        public override void OnDblClick()
        {
            // A double-click finishes the sketch, if there is one.
            if (m_pPolylineFB != null)
            {
                // The sketch fields are reset before the result is checked, so even an empty or
                // null result ends the sketch.
                IPolyline pOutPolyline = m_pPolylineFB.Stop();
                m_pPolylineFB = null;
                m_PointIdx = 0;

                if (pOutPolyline != null)
                {
                    if (!pOutPolyline.IsEmpty)
                    {
                        // The base's edited shape and feature are set as well, so base-class code
                        // sees the new line.
                        m_CurEditedShape = pOutPolyline;
                        IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                        // Creating the row, setting its defaults and storing it all happen inside
                        // one edit operation.
                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        IFeature pNewFeature = pCurEditorLayer.FeatureClass.CreateFeature();

                        //钳制高程点,防止为Double.NaN
                        IZAware pZAware = pOutPolyline as IZAware;
                        // The output line is made Z-aware before it becomes the feature's shape.
                        pZAware.ZAware = true;
                        IPoint pPoint;
                        IPointCollection pPointCollection = pOutPolyline as IPointCollection;
                        for (int i = 0; i < pPointCollection.PointCount; i++)
                        {
                            pPoint = pPointCollection.get_Point(i);
                            if (Double.IsNaN(pPoint.Z))
                            {
                                pZAware = pPoint as IZAware;
                                pZAware.ZAware = true;
                            }

                        }
                        pNewFeature.Shape = pOutPolyline as IGeometry;

                        // The new feature becomes the current one, so hovering can edit it
                        // straight away.
                        m_CurEditedFeature = pNewFeature;
                        m_pFeature = pNewFeature;

                        // Default attribute values are applied before Store writes the row.
                        CommonUtil.SetFeatureDefaultValue(pNewFeature);

                        pNewFeature.Store();

                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                        // Draws vertex markers on the new line.
                        CommonUtil.DrawVertex(m_pActiveView, pOutPolyline);

                        //创建完毕后,默认将新创建的图元选中
                        m_pMap.SelectFeature(pCurEditorLayer as ILayer, pNewFeature);

                        #region 定点刷新编辑图元区域
                        IEnvelope pEnvelope = new EnvelopeClass();
                        double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                        double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                        pEnvelope.Union(m_pFeature.Shape.Envelope);
                        if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                            pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                        else
                            pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                        this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope); 
                        #endregion

                        // Created is raised before changed. The changed event gets null as its
                        // second argument.
                        if (OnFeatureCreated != null)
                        {
                            this.OnFeatureCreated(pNewFeature);
                        }
                        if (OnEditedFeatureChanged != null)
                        {
                            OnEditedFeatureChanged(pNewFeature, null);
                        }
                    }
                }
            }
        }
        #endregion

        #region OnkeyDown
        public override void OnKeyDown(int keyCode, int shift)
        {
            // Enter finishes the sketch in the same way as a double-click, so changes to one path
            // must be repeated in the other.
            if (keyCode == (int)Keys.Enter) //Enter键
            {
                #region 结束线画
                if (m_pPolylineFB != null)
                {
                    IPolyline pOutPolyline = m_pPolylineFB.Stop();
                    m_pPolylineFB = null;
                    m_PointIdx = 0;

                    if (pOutPolyline != null)
                    {
                        if (!pOutPolyline.IsEmpty)
                        {
                            m_CurEditedShape = pOutPolyline;
                            IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                            IFeature pNewFeature = pCurEditorLayer.FeatureClass.CreateFeature();

                            //钳制高程点,防止为Double.NaN
                            IZAware pZAware = pOutPolyline as IZAware;
                            pZAware.ZAware = true;
                            IPoint pPoint;
                            IPointCollection pPointCollection = pOutPolyline as IPointCollection;
                            for (int i = 0; i < pPointCollection.PointCount; i++)
                            {
                                pPoint = pPointCollection.get_Point(i);
                                if (Double.IsNaN(pPoint.Z))
                                {
                                    pZAware = pPoint as IZAware;
                                    pZAware.ZAware = true;
                                }

                            }
                            pNewFeature.Shape = pOutPolyline as IGeometry;

                            m_CurEditedFeature = pNewFeature;
                            m_pFeature = pNewFeature;

                            CommonUtil.SetFeatureDefaultValue(pNewFeature);

                            pNewFeature.Store();

                            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                            CommonUtil.DrawVertex(m_pActiveView, pOutPolyline);
                            m_pMap.SelectFeature(pCurEditorLayer as ILayer, pNewFeature);

                            #region 定点刷新编辑图元区域
                            IEnvelope pEnvelope = new EnvelopeClass();
                            double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                            double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                            // This envelope comes from pNewFeature. It is the same row as
                            // m_pFeature at this point.
                            pEnvelope.Union(pNewFeature.Shape.Envelope);
                            if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                                pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                            else
                                pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                            this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope); 
                            #endregion

                            if (OnFeatureCreated != null) this.OnFeatureCreated(pNewFeature);
                            if (OnEditedFeatureChanged != null) OnEditedFeatureChanged(pNewFeature, null);
                        }
                    }
                }
                #endregion
            }
            else if (keyCode == (int)Keys.Escape)//Esc键
            {
                #region 终止线画
                // Esc discards the sketch without creating a feature.
                if (m_pPolylineFB != null)
                {
                    m_pPolylineFB.Stop();
                    m_pPolylineFB = null;
                    m_PointIdx = 0;
                }
                #endregion
            }
            else if (keyCode == (int)Keys.Delete)//Delete键
            {
                #region 删除编辑图元
                // Delete removes the current feature in the same way as the context-menu item.
                if (m_pFeature != null)
                {
                    m_pActiveView.GraphicsContainer.DeleteAllElements();

                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                    double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                        pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                    else
                        pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);

                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Delete();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    if (OnFeatureDeleted != null)
                        OnFeatureDeleted(m_pFeature);

                    m_IsVertexSelect = false;
                    m_IsInTol = false;
                    m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                    m_pFeature = null;

                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);

                }
                #endregion
            }
        }
        #endregion

        #region 控制属性导入坐标
        /// <summary>
        /// 新增指定坐标点事件
        /// </summary>
        /// <param name="pNewPoint">指定坐标点</param>
        /// <param name="NewVertexIndex">插入位置</param>
        public override void CurGeoPropEditUI_OnGeoPropInsertVertexNode(IPoint pNewPoint, int NewVertexIndex)
        {
            // Inserts the panel's point at NewVertexIndex. In a 4-point line, index 2 places the
            // new point at 2 and shifts the old points 2 and 3 to 3 and 4.
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;

                object missing = System.Reflection.Missing.Value;

                #region 为选中的图元添加结点
                pPointCollection.InsertPoints(NewVertexIndex, 1, ref pNewPoint);
                #endregion
                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                // The whole modified copy replaces the shape inside one edit operation.
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion
                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                // The next panel selection then builds a new marker for the changed geometry.
                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                // Geography, selection and graphics are all redrawn, so the highlight and markers
                // match the new vertex.
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                #endregion
            }

        }

        /// <summary>
        /// 删除指定坐标点事件
        /// </summary>
        /// <param name="pOldPoint">指定坐标点</param>
        /// <param name="OldVertexIndex">删除位置</param>
        public override void CurGeoPropEditUI_OnGeoPropDeleteVertextNode(IPoint pOldPoint, int OldVertexIndex)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;

                // Lines with two or fewer points are refused, so at least two remain after a
                // removal.
                if (pPointCollection.PointCount <= 2)
                {
                    MessageBox.Show("结点少于3个,不能再删除结点", System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                else
                {
                    #region 刷新图元区域
                    // The envelope is taken before the removal, so it still covers the vertex
                    // being deleted.
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                    double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                        pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                    else
                        pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    #endregion

                    object missing = System.Reflection.Missing.Value;

                    // Removes the point at the panel's index. Later points shift down by one.
                    pPointCollection.RemovePoints(OldVertexIndex, 1);
                    #region 更新编辑图元
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Shape = pPointCollection as IGeometry;
                    m_pFeature.Store();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                    #endregion

                    IPolyline pEditedPolyline = pPointCollection as IPolyline;
                    CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                    m_SelVertexEle = null;
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
            }
        }

        /// <summary>
        /// Replaces the vertex at VertexIndex with the panel's point, then refreshes the old area
        /// and the new one. m_pFeature must be set before this is called.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropModifyVertxNode(IPoint pNewPoint, int VertexIndex)
        {
            #region 刷新图元区域
            IEnvelope pEnvelope = new EnvelopeClass();
            IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
            double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
            // Built from the shape before the update, so the vertex's old location is redrawn.
            pEnvelope.Union(m_pFeature.Shape.Envelope);
            if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
            else
                pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
            #endregion

            IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
            object missing = System.Reflection.Missing.Value;
            // UpdatePoint changes only the vertex at VertexIndex. The point count stays the same.
            pPointCollection.UpdatePoint(VertexIndex, pNewPoint);

            #region 更新编辑图元
            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Shape = pPointCollection as IGeometry;
            m_pFeature.Store();
            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
            #endregion

            #region 定点刷新编辑图元区域
            this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
            #region 刷新刚编辑好的图元

            IPolyline pEditedPolyline = pPointCollection as IPolyline;
            CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

            m_SelVertexEle = null;
            pEnvelope = m_pFeature.Shape.Envelope;
            if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
            else
                pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
            #endregion
            // The second refresh covers the shape after the update.
            this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
            #endregion
        }
        /// <summary>
        /// 选择顶点结点编辑完成事件
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropSelectVertexNode(int SelectVertexIndex)
        {
            try
            {
                if (m_pFeature == null)
                    return;

                IPointCollection pFeaturePointCol = m_pFeature.ShapeCopy as IPointCollection;
                // Indexes outside 0 to PointCount-1 are ignored, as are empty points.
                if (SelectVertexIndex < 0 || (SelectVertexIndex > pFeaturePointCol.PointCount - 1))
                    return;

                IPoint pTempPoint = pFeaturePointCol.get_Point(SelectVertexIndex);
                if (pTempPoint == null || pTempPoint.IsEmpty)
                    return;

                // The first selection creates a red X marker and adds it to the graphics
                // container. Later selections move the same element.
                if (m_SelVertexEle == null)
                {
                    m_SelVertexEle = new MarkerElementClass();
                    IMarkerElement pMarkerEle = m_SelVertexEle as IMarkerElement;
                    ISimpleMarkerSymbol ipSymbol = new SimpleMarkerSymbolClass();
                    ipSymbol.Style = esriSimpleMarkerStyle.esriSMSX;
                    IRgbColor pColor = new RgbColorClass();
                    pColor.Red = 255;
                    ipSymbol.Color = pColor;
                    pMarkerEle.Symbol = ipSymbol;
                    m_SelVertexEle.Geometry = pTempPoint as IGeometry;

                    // Only the area around the marker is refreshed, grown by the vertex marker
                    // size.
                    m_pActiveView.GraphicsContainer.AddElement(m_SelVertexEle, 0);
                    IEnvelope pEnvelope = new EnvelopeClass();
                    pEnvelope.Union(pTempPoint.Envelope);
                    double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
                else
                {
                    // When moving the marker, the area of its old position is refreshed first, so
                    // the old X is erased, and then the area at the new vertex.
                    IEnvelope pEnvelope = new EnvelopeClass();
                    pEnvelope.Union(m_SelVertexEle.Geometry.Envelope);
                    double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    m_SelVertexEle.Geometry = pTempPoint as IGeometry;
                    m_pActiveView.GraphicsContainer.UpdateElement(m_SelVertexEle);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                    pEnvelope = pTempPoint.Envelope;
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
            }
            catch (Exception ex)
            {
                IXVOTEC.TELVOZO.SubSystemManager.EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        /// <summary>
        /// Breaks the line at a vertex chosen in the property panel. The steps and checks are the
        /// same as the menu break, but the index comes from the caller, and no break event is
        /// raised.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropBreakPolyline(IPoint pBreakPoint, int BreakVertexIndex)
        {
            IPointCollection pPointCollection;
            IPointCollection pNewPolylinePC;
            IZAware pZAware;
            IFeatureLayer pFeatureLayer;
            IFeature pNewFeature;

            pPointCollection = (IPointCollection)m_pFeature.ShapeCopy;
            if (pPointCollection.PointCount <= 2)
            {
                MessageBox.Show("对不起，节点数已达到最少数不能再打断");
                return;
            }

            // Only interior vertices can be break points. For 5 points that means indices 1 to 3.
            if (BreakVertexIndex == 0 || BreakVertexIndex == pPointCollection.PointCount - 1)
            {
                MessageBox.Show("此处不能打断，操作失败");
                return;
            }

            if (DialogResult.Yes == MessageBox.Show("你确信要在该节点处打断吗？", "系统提示！", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);

                #region 实际分离节点

                pNewPolylinePC = new PolylineClass();
                pZAware = pNewPolylinePC as IZAware;
                pZAware.ZAware = true;

                // For BreakVertexIndex 2 on 5 points, the original keeps points 0,1,2 and the new
                // feature gets points 2,3,4.
                for (int i = 0; i <= BreakVertexIndex; i++)
                {
                    object missing = System.Type.Missing;
                    pNewPolylinePC.AddPoint(pPointCollection.get_Point(i), ref missing, ref missing);
                }
                // Both stores share one edit operation, so one undo reverses the break.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pNewPolylinePC as IGeometry;
                m_pFeature.Store();
                pNewPolylinePC = new PolylineClass();
                pZAware = pNewPolylinePC as IZAware;
                pZAware.ZAware = true;
                for (int i = BreakVertexIndex; i <= pPointCollection.PointCount - 1; i++)
                {
                    object missing = System.Type.Missing;
                    pNewPolylinePC.AddPoint(pPointCollection.get_Point(i), ref missing, ref missing);
                }
                pFeatureLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                pNewFeature = pFeatureLayer.FeatureClass.CreateFeature();
                pNewFeature.Shape = pNewPolylinePC as IGeometry;
                pNewFeature.Store();

                #endregion

                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                try
                {
                    m_pMap.ClearSelection();
                    m_pActiveView.GraphicsContainer.DeleteAllElements();
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                }
                catch (Exception ex)
                {
                    IXVOTEC.TELVOZO.SubSystemManager.EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
                }
            }
        }

        /// <summary>
        /// Appends a vertex given by absolute X, Y and Z to the end of the current line. Unlike the
        /// other extend callbacks, it raises no add-vertex event.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendXYZFinished(double XPos, double YPos, double ZPos)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                IPoint pPoint = new PointClass();
                pPoint.X = XPos;
                pPoint.Y = YPos;
                pPoint.Z = ZPos;
                object missing = System.Reflection.Missing.Value;
                // AddPoint with both positions missing appends after the last point.
                pPointCollection.AddPoint(pPoint, ref missing, ref missing);

                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion
                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                // All three draw phases are refreshed, so the markers drawn by DrawVertex appear.
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                #endregion
            }
        }

        /// <summary>
        /// Appends a vertex that SpatialGeoOpUtil.GetPoint computes from the current last vertex,
        /// the grade, the azimuth and the length.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendAspectAzimuthLenFinished(double ExtendLength, double GradeValue, double AzimuthValue)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                // The last vertex is read before appending, so the new point extends from the
                // current end.
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPointCollection.get_Point(pPointCollection.PointCount - 1), GradeValue, AzimuthValue, ExtendLength);
                object missing = System.Reflection.Missing.Value;
                pPointCollection.AddPoint(pPoint, ref missing, ref missing);

                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion
                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                #endregion
                // After appending, PointCount-1 is the new vertex's index. A 4-point line gains
                // index 4.
                if (OnEditEntityAddVertexNode != null)
                    OnEditEntityAddVertexNode(pPoint, pPointCollection.PointCount - 1);
            }
        }

        /// <summary>
        /// Appends a vertex computed from the last vertex, the grade, the azimuth and a target Z.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendAzimuthGradeDestZFinished(double DestZ, double GradeValue, double AzimuthValue)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPointCollection.get_Point(pPointCollection.PointCount - 1), GradeValue, AzimuthValue, DestZ, true);
                object missing = System.Reflection.Missing.Value;
                pPointCollection.AddPoint(pPoint, ref missing, ref missing);

                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion
                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                #endregion
                if (OnEditEntityAddVertexNode != null)
                    OnEditEntityAddVertexNode(pPoint, pPointCollection.PointCount - 1);

            }
        }

        /// <summary>
        /// Appends a vertex computed from the last two vertices with a given azimuth and length.
        /// The line needs at least two points for PointCount-2 to be valid.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameGradeAzimuthFinished(double ExtendLength, double AzimuthValue)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                //往数据集尾部添加新的点
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPointCollection.get_Point(pPointCollection.PointCount - 2), pPointCollection.get_Point(pPointCollection.PointCount - 1), AzimuthValue, ExtendLength, true);
                object missing = System.Reflection.Missing.Value;
                pPointCollection.AddPoint(pPoint, ref missing, ref missing);

                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion
                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                #endregion
                if (OnEditEntityAddVertexNode != null)
                    OnEditEntityAddVertexNode(pPoint, pPointCollection.PointCount - 1);

            }
        }

        /// <summary>
        /// Appends a vertex computed from the last two vertices and an extension length.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameAspectFinished(double ExtendLength)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPointCollection.get_Point(pPointCollection.PointCount - 2), pPointCollection.get_Point(pPointCollection.PointCount - 1), ExtendLength);
                object missing = System.Reflection.Missing.Value;
                pPointCollection.AddPoint(pPoint, ref missing, ref missing);

                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion
                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                #endregion
                if (OnEditEntityAddVertexNode != null)
                    OnEditEntityAddVertexNode(pPoint, pPointCollection.PointCount - 1);

            }
        }

        /// <summary>
        /// Appends a vertex computed from the last two vertices, a grade and an extension length.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameAspectGradeFinished(double ExtendLength, double GradeValue)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPointCollection.get_Point(pPointCollection.PointCount - 2), pPointCollection.get_Point(pPointCollection.PointCount - 1), GradeValue, ExtendLength);
                object missing = System.Reflection.Missing.Value;
                pPointCollection.AddPoint(pPoint, ref missing, ref missing);

                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion

                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                #endregion
                if (OnEditEntityAddVertexNode != null)
                    OnEditEntityAddVertexNode(pPoint, pPointCollection.PointCount - 1);

            }
        }

        /// <summary>
        /// Appends a vertex computed from the last two vertices, a warp angle and an extension
        /// length.
        /// </summary>
        protected override void CurGeoPropEditUI_OnExtendSameGradeWarpAngleFinished(double ExtendLength, double WarpValue)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointCollection = m_pFeature.ShapeCopy as IPointCollection;
                IPoint pPoint = SpatialGeoOpUtil.GetPoint(pPointCollection.get_Point(pPointCollection.PointCount - 2), pPointCollection.get_Point(pPointCollection.PointCount - 1), WarpValue, ExtendLength, false);
                object missing = System.Reflection.Missing.Value;
                pPointCollection.AddPoint(pPoint, ref missing, ref missing);
                #region 更新编辑图元
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointCollection as IGeometry;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion

                IPolyline pEditedPolyline = pPointCollection as IPolyline;
                CommonUtil.DrawVertex(m_pActiveView, pEditedPolyline);

                m_SelVertexEle = null;
                #region 刷新图元区域
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pCurEditorLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandLayerRefreshArea = CommonUtil.GetLayerRefreshExpandSize(pCurEditorLayer as IGeoFeatureLayer, m_pMap);
                double dExpandVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (dExpandLayerRefreshArea > dExpandVertexMapSize)
                    pEnvelope.Expand(dExpandLayerRefreshArea, dExpandLayerRefreshArea, false);
                else
                    pEnvelope.Expand(dExpandVertexMapSize, dExpandVertexMapSize, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                #endregion
                if (OnEditEntityAddVertexNode != null)
                    OnEditEntityAddVertexNode(pPoint, pPointCollection.PointCount - 1);

            }
        }

        /// <summary>
        /// The dynamically entered point is passed straight to the base tool's handling.
        /// </summary>
        public override void CurEditorControllerUI_OnDYNPointInputed(object sender, IPoint pNewPoint)
        {
            base.CurEditorControllerUI_OnDYNPointInputed(sender, pNewPoint);
        }
        #endregion

        /// <summary>
        /// Returns the shortest distance between the two geometries, which is 0 when they touch.
        /// Hover uses it to decide whether the cursor is near the line.
        /// </summary>
        private double GetDistenceBetweenTwoGeo(ESRI.ArcGIS.Geometry.IGeometry pGeometryOne, ESRI.ArcGIS.Geometry.IGeometry pGeometryOther)
        {
            IProximityOperator pProximityOperatorOne = pGeometryOne as IProximityOperator;
            return pProximityOperatorOne.ReturnDistance(pGeometryOther);
        }
        #endregion
    }
}
