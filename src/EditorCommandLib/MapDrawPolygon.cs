/*
 * Provides a map tool for polygon feature layers that both sketches new polygons and edits the
 * current polygon feature. Mouse-down, mouse-move and double-click (or Enter) drive a new-polygon
 * feedback whose result becomes a stored feature. Once a feature is current, mouse-move hit-tests
 * it and sets the flags m_IsVertexSelect, m_IsCanMove and m_IsInTol; the next left mouse-down uses
 * them to start a vertex-drag or whole-polygon move, and mouse-up stores the result. Right
 * mouse-up shows a context menu to insert or delete a vertex, delete the feature or zoom to it,
 * using the vertex index and point remembered from hovering. Each Store or Delete sits inside a
 * start/stop edit operation on the current workspace edit, followed by a partial refresh of an
 * expanded envelope around the feature.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.SystemUI;

using IXVOTEC.TELVOZO.SubSystemManager;
using IXVOTEC.TELVOZO.EditorFramework;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    public class MapDrawPolygon : EditorCmdToolBase
    {
        /// <summary>
        /// The feature being edited. It is set only when OnDblClick or Enter creates a feature, and
        /// cleared when the feature is deleted or a new sketch begins. Every hover, drag and menu
        /// action depends on it being non-null.
        /// </summary>
        private IFeature m_pFeature;
        /// <summary>
        /// Map point captured on a right mouse-up while the cursor was within tolerance of the
        /// boundary; mnuAddNode_Click splits the polygon at this point.
        /// </summary>
        private IPoint m_pNewPoint;
        /// <summary>
        /// Vertex-drag feedback, non-null only between the left mouse-down that starts a vertex
        /// drag and the mouse-up that stores it; OnMouseMove and OnMouseUp test it to tell a vertex
        /// drag from a whole-feature move.
        /// </summary>
        private IPolygonMovePointFeedback m_pPolygonMovePF;
        /// <summary>
        /// Rubber-band feedback for a new polygon sketch; null means no sketch is in progress, and
        /// the first mouse-down that finds it null starts one.
        /// </summary>
        private INewPolygonFeedback m_pPolygonFB;
        private IScreenDisplay m_pScreenDisplay;
        /// <summary>
        /// Red square marker showing the vertex selected from the property UI. Set to null after
        /// each geometry change so the next selection builds a new element.
        /// </summary>
        private IElement m_SelVertexEle;
        /// <summary>
        /// Shared index with two meanings: while sketching it counts the vertices added (0 for the
        /// first); while editing it holds the point index of the vertex under the cursor, used by
        /// the drag feedback, vertex deletion and events.
        /// </summary>
        private int m_lngSegIndex;
        /// <summary>
        /// True when the cursor is within the hover tolerance of the polygon's boundary line; it
        /// routes mouse-down to sketching and right mouse-up to the insert-vertex menu.
        /// </summary>
        private bool m_IsInTol;
        /// <summary>
        /// True when the cursor is inside the feature or within tolerance of it but not on a
        /// vertex; allows a whole-polygon move.
        /// </summary>
        private bool m_IsCanMove;
        /// <summary>
        /// True when the last hover hit a vertex of the current feature within tolerance; a left
        /// mouse-down then starts a vertex drag.
        /// </summary>
        private bool m_IsVertexSelect;
        /// <summary>
        /// Cursor handle returned by Cursor; hover logic swaps it between the move, all-move and
        /// normal icons.
        /// </summary>
        private int m_MouseCursor;
        /// <summary>
        /// Whole-polygon move feedback, non-null between the mouse-down that starts a move and the
        /// mouse-up that stores it.
        /// </summary>
        private IDisplayFeedback m_pDisplayFeedback;
        /// <summary>
        /// Set when the context menu is shown on a right mouse-up. The next mouse-down then skips
        /// starting a drag or move, and clears it so only one click is absorbed.
        /// </summary>
        private bool m_IsRightButtonDown;
        /// <summary>
        /// Screen position of the last mouse-up, used as the location at which the context menu
        /// pops up.
        /// </summary>
        private System.Drawing.Point m_MDPoint;

        /// <summary>
        /// Notifications to listeners about created, deleted and changed features and vertices;
        /// each is raised only when a handler is attached.
        /// </summary>
        public override event CreateFeatureDele OnFeatureCreated;
        public override event EditedFeatureChangedDele OnEditedFeatureChanged;
        public override event AddVertexNodeDele OnEditEntityAddVertexNode;
        public override event DeleteVertexNodeDele OnEditEntityDeleteVertexNode;
        public override event InsertVertexNodeDele OnEditEntityInsertVertexNode;
        public override event ModifyGeometryDele OnEditEntityModifyGeometry;
        public override event ModifyVertexNodeDele OnEditEntityModifyVertexNode;
        public override event DeleteFeatureDele OnFeatureDeleted;
        public override event SelectVertexNodeDele OnEditEntitySelectVertexNode;

        /// <summary>
        /// Context menu items built in CreateMore; OnMouseUp and DoMore enable or disable them
        /// based on hover state and layer edit type.
        /// </summary>
        private ToolStripItem mnuAddNode = null;
        private ToolStripItem mnuDeleteNode = null;
        private ToolStripItem mnuDeleteFeature = null;
        private ToolStripItem mnuZoomToCurFeature = null;

        public MapDrawPolygon()
        {
            // Limits this tool, through the base class field, to polygon feature layers.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYGON;
        }

        /// <summary>
        /// Sets up the tool: writes an operation hint to every help UI, caches the screen display,
        /// and appends a separator and four items to the inherited right-button menu. Each item's
        /// Click is wired to the handler in this class.
        /// </summary>
        public override void CreateMore()
        {
            foreach (var pEditorHelpUI in CurEditorBus.EditorHelpUIList)
            {
                pEditorHelpUI.OperateResultMsg = "操作提示:在矿图上单击要修改的图元,选中后可对其进行拖拉操作,修改其位置和形状";
            }
            // Cached here because the feedback objects created on mouse-down need a display to
            // draw on.
            m_pScreenDisplay = m_pActiveView.ScreenDisplay;

            System.Windows.Forms.ToolStripItem rightMenu;
            rightMenu = new System.Windows.Forms.ToolStripSeparator();
            m_RightButton.Items.Add(rightMenu);
            mnuAddNode = new System.Windows.Forms.ToolStripButton("插入节点");
            mnuAddNode.Name = "mnuAddNode";
            m_RightButton.Items.Add(mnuAddNode);
            mnuAddNode.Click += new EventHandler(mnuAddNode_Click);
            mnuDeleteNode = new System.Windows.Forms.ToolStripButton("删除节点");
            mnuDeleteNode.Name = "mnuDeleteNode";
            m_RightButton.Items.Add(mnuDeleteNode);
            mnuDeleteNode.Click += new EventHandler(mnuDeleteNode_Click);
            mnuDeleteFeature = new System.Windows.Forms.ToolStripButton("删除图元");
            mnuDeleteFeature.Name = "mnuDeleteFeature";
            m_RightButton.Items.Add(mnuDeleteFeature);
            mnuDeleteFeature.Click += new EventHandler(muDelFeature_Click);
            mnuZoomToCurFeature = new System.Windows.Forms.ToolStripButton("缩放到当前图元");
            mnuZoomToCurFeature.Name = "mnuZoomToCurFeature";
            mnuZoomToCurFeature.Click += mnuZoomToCurFeature_Click;
            m_RightButton.Items.Add(mnuZoomToCurFeature);

            // Default cursor until hovering over a feature replaces it.
            m_MouseCursor = ResIco.newico.Handle.ToInt32();
        }
        public override string Caption
        { get { return "绘制多边形"; } }
        public override string ClassName
        { get { return "MapDrawPolygon"; } }

        public override int CmdIndex
        {
            get { return 12; }
        }
        /// <summary>
        /// Reads m_MouseCursor on each call, so changes made during OnMouseMove take effect without
        /// further calls.
        /// </summary>
        public override int Cursor
        { get { return m_MouseCursor; } }
        public override Bitmap GetBitmap
        { get { return ResToolbarBmp.绘制多边形; } }

        public override bool IsFlowSeparator
        {
            get { return true; }
        }

        /// <summary>
        /// After the base work, disables vertex insert and delete for layers whose edit type is
        /// Normal or LayerNull and leaves feature deletion enabled; other edit types keep the menu
        /// as it was.
        /// </summary>
        protected override void DoMore()
        {
            base.DoMore();
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    mnuAddNode.Enabled = false;
                    mnuDeleteNode.Enabled = false;
                    mnuDeleteFeature.Enabled = true;
                    break;
            }
        }
        /// <summary>
        /// Deletes the current feature from the context menu: works out the area to repaint,
        /// deletes inside an edit operation, resets hover state, clears selection and graphics,
        /// repaints, then raises OnFeatureDeleted.
        /// </summary>
        private void muDelFeature_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_pFeature != null)
                {
                    //设置重绘的范围               
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    // The feature envelope is grown by the larger of the layer's refresh margin
                    // and the map size of a vertex marker, so symbols and vertex markers drawn
                    // past the bare geometry are also repainted. For example, margins of 2 and 5
                    // grow it by 5.
                    double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                    double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                    else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                    // Removes the vertex markers and selected-vertex marker drawn for the deleted
                    // feature.
                    m_pActiveView.GraphicsContainer.DeleteAllElements();
                    //删除要素图元
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Delete();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    m_IsVertexSelect = false;
                    m_IsCanMove = false;
                    m_IsInTol = false;
                    m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                    m_pMap.ClearSelection();

                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                    // Listeners receive the deleted feature object before the field is cleared.
                    if (OnFeatureDeleted != null) OnFeatureDeleted(m_pFeature);

                    m_pFeature = null;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Handles a mouse press in three ways, checked in order: start a vertex drag, start a
        /// whole-polygon move, or add a point to the sketch. The choice comes from the flags set by
        /// the last OnMouseMove.
        /// </summary>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            try
            {
                // In layers whose edit type is Normal or LayerNull the tool shows a warning and
                // does nothing else.
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                            m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";
                        System.Windows.Forms.MessageBox.Show("当前图层不能新建图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                }
                // Converts the screen pixel to map coordinates, then lets the snapping environment
                // replace it with the snapped point when one is found.
                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                GeometrySnapEventArgs pSnapPointEvent = null;
                if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapPointEvent))
                {
                    pPoint = pSnapPointEvent.HitPoint;
                }
                // Feedbacks and Z-aware geometry need a real Z value, so a missing Z becomes 0.
                if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                // A vertex drag needs a hovered vertex, a left click and no context menu having
                // just been shown.
                if (m_pFeature != null && m_IsVertexSelect && (button == 1) && !m_IsRightButtonDown)//单击节点-编辑节点
                {
                    // The drag works on a copy of the shape so the stored feature stays unchanged
                    // until mouse-up.
                    IPolygon pPolygon = (IPolygon)m_pFeature.ShapeCopy;

                    m_pPolygonMovePF = new PolygonMovePointFeedbackClass();
                    m_pPolygonMovePF.Display = m_pScreenDisplay;
                    // Starts dragging the vertex at m_lngSegIndex, the index found by the last
                    // hover hit test.
                    m_pPolygonMovePF.Start(pPolygon, m_lngSegIndex, pPoint);
                }
                else if (m_pFeature != null && m_IsCanMove && !m_IsInTol && (button == 1) && !m_IsRightButtonDown)//单击线或者点-整体移动
                {
                    m_pDisplayFeedback = new MovePolygonFeedbackClass();
                    m_pDisplayFeedback.Display = m_pScreenDisplay;
                    IMovePolygonFeedback pMovePF = (IMovePolygonFeedback)m_pDisplayFeedback;
                    pMovePF.Start((IPolygon)m_pFeature.Shape, pPoint);
                }

                // Evaluated as (neither vertex nor body hovered) OR near boundary. For example,
                // hovering 3 units from an edge with a tolerance of 5 sets both m_IsCanMove and
                // m_IsInTol, so the move branch above is skipped and this branch adds a sketch
                // point.
                if ((!m_IsVertexSelect) && (!m_IsCanMove) || m_IsInTol)
                {
                    if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                    // With no sketch in progress, this press starts a new polygon; otherwise it
                    // appends a vertex to the open sketch.
                    if (m_pPolygonFB == null)
                    {
                        // Beginning a new sketch drops the previously current feature: it is
                        // deselected, its markers are removed and its area is repainted, and the
                        // base's edited feature and shape are cleared.
                        if (m_pFeature != null)//重绘前面编辑的图元
                        {
                            IEnvelope pEnvelope = new EnvelopeClass();
                            IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                            double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                            double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                            pEnvelope.Union(m_pFeature.Shape.Envelope);
                            if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                            else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                            m_pFeature = null;
                            m_CurEditedFeature = null;
                            m_CurEditedShape = null;
                            m_pMap.ClearSelection();
                            m_pActiveView.GraphicsContainer.DeleteAllElements();
                            m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                        }

                        m_pPolygonFB = new NewPolygonFeedbackClass();
                        m_pPolygonFB.Display = m_pActiveView.ScreenDisplay;
                        m_pPolygonFB.Start(pPoint);
                        // The first sketch vertex is index 0, and each later AddPoint increments
                        // it, so listeners receive consecutive indices 0, 1, 2 and so on.
                        m_lngSegIndex = 0;
                        if (OnEditEntityAddVertexNode != null) OnEditEntityAddVertexNode(pPoint, m_lngSegIndex);
                    }
                    else
                    {
                        m_pPolygonFB.AddPoint(pPoint);
                        m_lngSegIndex++;
                        if (OnEditEntityAddVertexNode != null) OnEditEntityAddVertexNode(pPoint, m_lngSegIndex);
                    }
                }
                if (m_IsRightButtonDown)
                {
                    m_IsRightButtonDown = false;
                }
            }
            catch (Exception ex)
            {
                // Cancels any edit operation left open by the failing step before reporting the
                // error.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                System.Windows.Forms.MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }
        /// <summary>
        /// Keeps the sketch rubber band following the cursor, moves an active drag or move
        /// feedback, and otherwise hit-tests the current feature to set the hover flags and cursor
        /// that the next click relies on.
        /// </summary>
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            try
            {
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                            m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前选择的图元不能编辑";
                        return;
                }

                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                GeometrySnapEventArgs pSnapPointEvent = null;
                if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapPointEvent))
                {
                    pPoint = pSnapPointEvent.HitPoint;
                }
                if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;
                // Runs before the editability check below, so a sketch keeps tracking the cursor
                // even when no feature is current.
                if (m_pPolygonFB != null)
                {
                    m_pPolygonFB.MoveTo(pPoint);
                }

                // With no current feature, or one the layer control will not allow to be edited,
                // the hover flags are left as they are and only the hint is updated.
                if (!(m_pFeature != null && m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_pFeature)))
                {
                    if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                        m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前选择的图元不能编辑";
                    return;
                }

                if (m_pPolygonMovePF != null && button == 1)
                {
                    // The dragged point takes the Z of the vertex being moved, so vertex drags do
                    // not change its height.
                    IPointCollection pPointCol = (IPointCollection)m_pFeature.ShapeCopy;
                    pPoint.Z = pPointCol.get_Point(m_lngSegIndex).Z;

                    m_pPolygonMovePF.MoveTo(pPoint);//编辑结点,在该结点处有个虚线圆圈随着鼠标移动而移动
                }
                else if (m_pDisplayFeedback != null && button == 1)
                {
                    m_pDisplayFeedback.MoveTo(pPoint);
                }
                else
                {
                    // Hover test with a tolerance of one two-hundredth of the visible extent
                    // width; for a 1000-unit wide view that is 5 map units.
                    IPolygon pPolygon = (IPolygon)m_pFeature.Shape;
                    IHitTest pHitTest = (IHitTest)pPolygon;
                    IPointCollection pPointCol = (IPointCollection)pPolygon;

                    IPoint pHitPt = new PointClass();
                    double dblHitDist = -1;
                    int intHitPartIdx = -1;
                    int intHitSegIdx = -1;
                    bool bRightSide = false;

                    // Tests vertices only; for a vertex hit the segment index output holds the
                    // point index of the hit vertex, which becomes m_lngSegIndex.
                    bool hitted = pHitTest.HitTest(pPoint, m_pActiveView.Extent.Width / 200,
                                              esriGeometryHitPartType.esriGeometryPartVertex,
                                              pHitPt, ref dblHitDist, ref intHitPartIdx,
                                              ref intHitSegIdx, ref bRightSide);
                    if (hitted)
                    {
                        m_lngSegIndex = intHitSegIdx;
                        // A vertex hit clears the move and boundary flags so the next mouse-down
                        // drags only that vertex.
                        m_IsVertexSelect = true;
                        m_IsCanMove = false;
                        m_IsInTol = false;
                        if (OnEditEntitySelectVertexNode != null) OnEditEntitySelectVertexNode(m_lngSegIndex);
                        m_MouseCursor = ResIco.moveico.Handle.ToInt32();
                    }
                    else if (!hitted)
                    {
                        m_IsVertexSelect = false;
                        // The distance from the polygon is 0 anywhere inside it, so an interior
                        // cursor always counts as over the feature.
                        double dblDist = this.GetDistenceBetweenTwoGeo(m_pFeature.ShapeCopy, pPoint);
                        if (dblDist < m_pActiveView.Extent.Width / 200)//单击线或者点-整体移动
                        {
                            m_MouseCursor = ResIco.cui_allMove.Handle.ToInt32();
                            m_IsCanMove = true;
                            // Within that, a cursor inside the polygon 20 units from every edge
                            // (tolerance 5) gives a whole-feature move, while one 3 units from an
                            // edge sets m_IsInTol.
                            if (GetDistanceToBoundary((IPolygon)m_pFeature.ShapeCopy, pPoint) < m_pActiveView.Extent.Width / 200)
                                m_IsInTol = true;//鼠标到面要素边界线的距离小于当前视图宽度的二百分之一时执行添加节点操作
                            else m_IsInTol = false;
                        }
                        else
                        {
                            m_IsCanMove = false;
                            m_IsInTol = false;
                            m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Completes a left-button drag or move by storing the new shape, repainting and raising
        /// events, or on any other button opens the context menu with items enabled by hover state.
        /// </summary>
        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            try
            {
                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                GeometrySnapEventArgs pSnapPointEvent = null;
                if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapPointEvent))
                {
                    pPoint = pSnapPointEvent.HitPoint;
                }

                // Saved so the context menu appears at the mouse position in control coordinates.
                m_MDPoint = new System.Drawing.Point(x, y);

                if (button == 1)
                {
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                    double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                    if (m_pPolygonMovePF != null)
                    {
                        // The old shape's envelope is taken before the shape is replaced, so the
                        // area the polygon leaves is repainted.
                        pEnvelope = m_pFeature.Shape.Envelope;
                        if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                        else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                        // Stop yields the polygon with the vertex at its new position.
                        IPolygon pNewPolygon = m_pPolygonMovePF.Stop();
                        IZAware pZaware = (IZAware)pNewPolygon;
                        pZaware.ZAware = true;
                        // IsGeometryValid simplifies the polygon in place and sets all its Z
                        // values to 0 before the shape is assigned; when it returns false the drag
                        // is dropped and an exception is thrown to this method's catch.
                        if (!IsGeometryValid((IPolygon4)pNewPolygon))
                        {
                            m_pPolygonMovePF = null;
                            throw new Exception("当前修改的面对象不符合几何规则");
                        }

                        m_pFeature.Shape = pNewPolygon;

                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        m_pFeature.Store();
                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                        m_pPolygonMovePF = null;
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                        // Redraws the vertex markers for the new shape after the old area has been
                        // repainted.
                        CommonUtil.DrawVertex(m_pActiveView, pNewPolygon);
                        m_SelVertexEle = null;

                        // Second refresh around the new shape covers the area the polygon moved
                        // into.
                        pEnvelope = m_pFeature.Shape.Envelope;
                        if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                        else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                        if (OnEditEntityModifyVertexNode != null)
                        {
                            OnEditEntityModifyVertexNode(pPoint, m_lngSegIndex);  //现在返回的点是鼠标当前点
                        }
                        if (OnEditEntityModifyGeometry != null) OnEditEntityModifyGeometry(m_pFeature, pNewPolygon);
                    }
                    else if (m_pDisplayFeedback != null)
                    {
                        IMovePolygonFeedback plfMove = (IMovePolygonFeedback)m_pDisplayFeedback;
                        IPolygon pPolygon = plfMove.Stop();

                        pEnvelope = m_pFeature.Shape.Envelope;
                        if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                        else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                        m_pFeature.Shape = pPolygon;

                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        m_pFeature.Store();
                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                        m_pDisplayFeedback = null;

                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                        CommonUtil.DrawVertex(m_pActiveView, pPolygon);
                        m_SelVertexEle = null;

                        pEnvelope = m_pFeature.Shape.Envelope;
                        if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                        else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                        if (OnEditEntityModifyGeometry != null) OnEditEntityModifyGeometry(m_pFeature, pPolygon);
                    }
                }
                else
                {
                    // Right-button path: every item starts disabled, and vertex or feature items
                    // are re-enabled only for layers whose edit type is neither Normal nor
                    // LayerNull. No menu appears when there is no current feature.
                    if (m_pFeature != null)
                    {
                        mnuAddNode.Enabled = false;
                        mnuDeleteNode.Enabled = false;
                        mnuDeleteFeature.Enabled = false;

                        // Over a vertex the menu offers vertex deletion; near the boundary it
                        // offers vertex insertion at the click point; over the body it offers
                        // feature deletion only.
                        if (m_IsVertexSelect)//需要节点线操作
                        {
                            if (m_LayerCanBeEditedControl.LayerEditTypeValue != LayerEditType.Normal && m_LayerCanBeEditedControl.LayerEditTypeValue != LayerEditType.LayerNull)
                            {
                                mnuDeleteNode.Enabled = true;
                                mnuDeleteFeature.Enabled = true;
                            }
                            // Marks that the menu was shown so the following mouse-down does not
                            // start a drag or move.
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                        else if (m_IsInTol)//对要素添加节点
                        {
                            // Kept for mnuAddNode_Click, which runs later from the menu.
                            m_pNewPoint = pPoint;
                            if (m_LayerCanBeEditedControl.LayerEditTypeValue != LayerEditType.Normal && m_LayerCanBeEditedControl.LayerEditTypeValue != LayerEditType.LayerNull)
                            {
                                mnuAddNode.Enabled = true;
                                mnuDeleteFeature.Enabled = true;
                            }
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                        else if (m_IsCanMove)//移动
                        {
                            if (m_LayerCanBeEditedControl.LayerEditTypeValue != LayerEditType.Normal && m_LayerCanBeEditedControl.LayerEditTypeValue != LayerEditType.LayerNull)
                            {
                                mnuDeleteFeature.Enabled = true;
                            }
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                        else
                        {
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                    }
                }

            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Finishes the sketch: stops the feedback, closes and Z-enables the polygon, creates and
        /// stores a feature with default field values, makes it current and selected, draws its
        /// vertices, raises events and repaints.
        /// </summary>
        public override void OnDblClick()
        {
            try
            {
                if (m_pPolygonFB == null) return;

                IPolygon polygon = m_pPolygonFB.Stop();
                // The sketch is cleared before the empty check, so an empty result simply discards
                // the sketch.
                m_pPolygonFB = null;
                m_lngSegIndex = 0;


                if ((polygon != null) && (!polygon.IsEmpty))
                {
                    m_CurEditedShape = polygon;
                    if (!polygon.IsClosed) polygon.Close();

                    IZAware pAW = (IZAware)polygon;
                    pAW.ZAware = true;

                    IPointCollection4 pPointCol = (IPointCollection4)polygon;
                    // Any vertex without Z is given a Z of 1 and marked Z-aware, so the stored
                    // polygon has a Z for each point.
                    for (int i = 0; i < pPointCol.PointCount; i++)
                    {
                        IPoint pPoint = pPointCol.get_Point(i);
                        if (double.IsNaN(pPoint.Z))
                        {
                            pPoint.Z = 1;
                            pAW = (IZAware)pPoint;
                            pAW.ZAware = true;
                        }
                    }

                    IFeatureLayer inputlayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    //创建一个要素
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    // Creation, default values, shape assignment and Store all happen inside one
                    // edit operation, so an exception leads to the abort in the catch below.
                    IFeature inputFeature = inputlayer.FeatureClass.CreateFeature();
                    //对要素的各字段赋值
                    CommonUtil.SetFeatureDefaultValue(inputFeature);
                    inputFeature.Shape = polygon;

                    m_CurEditedFeature = inputFeature;
                    // The new feature becomes the current one, so the next mouse-move can hit-test
                    // it for editing.
                    m_pFeature = inputFeature;
                    inputFeature.Store();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    if (OnFeatureCreated != null)
                    {
                        OnFeatureCreated(inputFeature);
                    }

                    if (OnEditedFeatureChanged != null) OnEditedFeatureChanged(inputFeature, null);

                    //绘制顶点
                    CommonUtil.DrawVertex(m_pActiveView, polygon);

                    // Selecting the feature in the map shows it as the edited feature; it is
                    // cleared again when a new sketch starts.
                    m_pMap.SelectFeature(inputlayer, inputFeature);

                    //设置重绘的范围
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                    double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                    else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
            }
            catch (Exception ex)
            {
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                System.Windows.Forms.MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Enter finishes the sketch much like a double-click, Escape discards it, and Delete
        /// removes the current feature in the same way as the context menu item.
        /// </summary>
        public override void OnKeyDown(int keyCode, int shift)
        {
            try
            {
                if (keyCode == (int)Keys.Enter)//在绘图过程中，按回车键同双击效果相同
                {
                    if (m_pPolygonFB != null)
                    {
                        // Unlike OnDblClick, this path does not call Close, leaves missing Z
                        // values as they are, does not raise OnEditedFeatureChanged and repaints
                        // without the selection phase.
                        IPolygon polygon = m_pPolygonFB.Stop();
                        m_pPolygonFB = null;
                        m_lngSegIndex = 0;

                        if ((polygon != null) && (!polygon.IsEmpty))
                        {
                            m_CurEditedShape = polygon;
                            IZAware pAW = (IZAware)polygon;
                            pAW.ZAware = true;

                            IPointCollection pPointCol = (IPointCollection)polygon;
                            for (int i = 0; i < pPointCol.PointCount; i++)
                            {
                                IPoint pPoint = pPointCol.get_Point(i);
                                if (double.IsNaN(pPoint.Z))
                                {
                                    pAW = (IZAware)pPoint;
                                    pAW.ZAware = true;
                                }
                            }

                            IFeatureLayer inputlayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                            //创建一个要素
                            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                            IFeature inputFeature = inputlayer.FeatureClass.CreateFeature();
                            inputFeature.Shape = polygon;
                            m_CurEditedFeature = inputFeature;
                            m_pFeature = inputFeature;

                            //对要素的各字段赋值
                            CommonUtil.SetFeatureDefaultValue(inputFeature);

                            inputFeature.Store();
                            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                            CommonUtil.DrawVertex(m_pActiveView, polygon);
                            m_pMap.SelectFeature(inputlayer, inputFeature);

                            //设置重绘的范围
                            IEnvelope pEnvelope = new EnvelopeClass();
                            IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                            double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                            double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                            pEnvelope.Union(inputFeature.Shape.Envelope);
                            if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                            else pEnvelope.Expand(ExpandSize, ExpandSize, false);
                            m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                            if (OnFeatureCreated != null)
                            {
                                OnFeatureCreated(inputFeature);
                            }
                        }
                    }
                }
                else if (keyCode == (int)Keys.Escape)//按ESC键取消操作
                {
                    if (m_pPolygonFB != null)
                    {
                        // Stopping the feedback erases the rubber band; the returned polygon is
                        // discarded, so nothing is stored.
                        m_pPolygonFB.Stop();
                        m_pPolygonFB = null;
                        m_lngSegIndex = 0;
                    }
                }
                else if (keyCode == (int)Keys.Delete)//按DEL键删除当前图元
                {
                    if (m_pFeature != null)
                    {
                        //设置重绘的范围               
                        IEnvelope pEnvelope = new EnvelopeClass();
                        IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                        double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                        double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                        pEnvelope.Union(m_pFeature.Shape.Envelope);
                        if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                        else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                        m_pActiveView.GraphicsContainer.DeleteAllElements();
                        //删除要素图元
                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        m_pFeature.Delete();
                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                        m_IsVertexSelect = false;
                        m_IsCanMove = false;
                        m_IsInTol = false;
                        m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                        m_pMap.ClearSelection();

                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                        if (OnFeatureDeleted != null) OnFeatureDeleted(m_pFeature);

                        m_pFeature = null;
                    }
                }
            }
            catch (Exception ex)
            {
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                System.Windows.Forms.MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Applies a vertex insertion requested from the geometry property UI: inserts the point at
        /// the given index into a copy of the shape, stores it, redraws vertex markers and
        /// repaints. No event is raised back.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropInsertVertexNode(IPoint pNewPoint, int NewVertexIndex)
        {
            try
            {
                if (m_pFeature != null && m_pFeature.ShapeCopy != null)
                {
                    IPointCollection pPointCol = (IPointCollection)m_pFeature.ShapeCopy;

                    // Index 0 puts the new point before the first point of the point collection.
                    pPointCol.InsertPoints(NewVertexIndex, 1, ref pNewPoint);
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Shape = (IGeometry)pPointCol;
                    m_pFeature.Store();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    IPolygon pPolygon = (IPolygon)pPointCol;
                    CommonUtil.DrawVertex(m_pActiveView, pPolygon);
                    m_SelVertexEle = null;

                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;

                    double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                    double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                    else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Applies a vertex deletion from the property UI, refusing when only four points remain. A
        /// closed triangle is stored as four points, with the first repeated at the end, so this
        /// keeps at least three distinct vertices.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropDeleteVertextNode(IPoint pOldPoint, int OldVertexIndex)
        {
            try
            {
                if (m_pFeature != null && m_pFeature.ShapeCopy != null)
                {
                    IPointCollection pPointCol = (IPointCollection)m_pFeature.ShapeCopy;
                    if (pPointCol.PointCount <= 4)
                    {
                        MessageBox.Show("结点少于4个！不能在进行删除！", "系统提示");
                        return;
                    }

                    //设置重绘的范围
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                    double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                    // The envelope is taken before removal so the area of the larger, old shape is
                    // repainted.
                    pEnvelope.Union(m_pFeature.Shape.Envelope);
                    if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                    else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                    pPointCol.RemovePoints(OldVertexIndex, 1);
                    IPolygon pPolygon = (IPolygon)pPointCol;

                    // If removing the point leaves the ring open, Close reconnects it before
                    // storing.
                    if (!pPolygon.IsClosed)
                    {
                        pPolygon.Close();
                        pPointCol = (IPointCollection)pPolygon;
                    }

                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Shape = (IGeometry)pPointCol;
                    m_pFeature.Store();
                    CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    CommonUtil.DrawVertex(m_pActiveView, (IGeometry)pPointCol);
                    m_SelVertexEle = null;
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
            }
            catch (Exception ex)
            {
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                System.Windows.Forms.MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Applies a moved vertex from the property UI: replaces the point at VertexIndex in a
        /// copy, stores it, then repaints both the old and new feature areas around redrawing the
        /// vertex markers.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropModifyVertxNode(IPoint pNewPoint, int VertexIndex)
        {
            try
            {
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                IPointCollection pPointCol = (IPointCollection)m_pFeature.ShapeCopy;

                pPointCol.UpdatePoint(VertexIndex, pNewPoint);
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = (IGeometry)pPointCol;
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                IPolygon pPolygon = (IPolygon)pPointCol;
                CommonUtil.DrawVertex(m_pActiveView, pPolygon);
                m_SelVertexEle = null;

                pEnvelope = m_pFeature.Shape.Envelope;
                if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Highlights the vertex chosen in the property UI with a red square marker. The first call
        /// creates and adds the element; later calls move it, repainting the old spot and then the
        /// new one.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropSelectVertexNode(int SelectVertexIndex)
        {
            try
            {
                IPointCollection pPointCol = (IPointCollection)m_pFeature.ShapeCopy;

                // Indexes outside 0 to PointCount-1 are ignored; for a five-point ring only 0 to 4
                // are accepted.
                if (SelectVertexIndex < 0 || SelectVertexIndex > pPointCol.PointCount - 1) return;

                IPoint pPoint = pPointCol.get_Point(SelectVertexIndex);
                if (pPoint == null || pPoint.IsEmpty) return;
                IEnvelope pEnvelope = new EnvelopeClass();

                if (m_SelVertexEle == null)
                {
                    m_SelVertexEle = new MarkerElementClass();
                    IMarkerElement pSelVerTexElemet = (IMarkerElement)m_SelVertexEle;
                    ISimpleMarkerSymbol pSMSymbol = new SimpleMarkerSymbolClass();
                    pSMSymbol.Style = esriSimpleMarkerStyle.esriSMSSquare;
                    IRgbColor pRGB = new RgbColorClass();
                    pRGB.Red = 255;
                    pSMSymbol.Color = pRGB;
                    pSelVerTexElemet.Symbol = (IMarkerSymbol)pSMSymbol;
                    m_SelVertexEle.Geometry = pPoint;
                    m_pActiveView.GraphicsContainer.AddElement(m_SelVertexEle, 0);

                    pEnvelope.Union(pPoint.Envelope);

                    double dblSize = 0;
                    // Marker size in points becomes map distance: points divided by 72 give
                    // inches, times 25.4 give millimetres, divided by 1000 give metres, and times
                    // the scale give ground size. For size 8 at scale 1000: 8/72*25.4/1000*1000 ≈
                    // 2.82. The reference scale is used when set, otherwise the current map scale.
                    if (m_pMap.ReferenceScale == 0) dblSize = pSMSymbol.Size / 72 * 25.4 / 1000 * m_pMap.MapScale;
                    else dblSize = pSMSymbol.Size / 72 * 25.4 / 1000 * m_pMap.ReferenceScale;

                    pEnvelope.Expand(dblSize, dblSize, false);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
                else
                {
                    IMarkerElement pSelVerTexElemet = (IMarkerElement)m_SelVertexEle;

                    // The old marker position must be repainted before the geometry moves, or a
                    // stale marker would remain on screen.
                    pEnvelope.Union(m_SelVertexEle.Geometry.Envelope);

                    double dblSize = 0;
                    if (m_pMap.ReferenceScale == 0) dblSize = pSelVerTexElemet.Symbol.Size / 72 * 25.4 / 1000 * m_pMap.MapScale;
                    else dblSize = pSelVerTexElemet.Symbol.Size / 72 * 25.4 / 1000 * m_pMap.ReferenceScale;

                    pEnvelope.Expand(dblSize, dblSize, false);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                    m_SelVertexEle.Geometry = pPoint;
                    m_pActiveView.GraphicsContainer.UpdateElement(m_SelVertexEle);

                    pEnvelope = pPoint.Envelope;
                    pEnvelope.Expand(dblSize, dblSize, false);
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the shortest distance between two geometries using the first one's proximity
        /// operator; for a polygon and a point inside it this is 0.
        /// </summary>
        private double GetDistenceBetweenTwoGeo(IGeometry pGeometryOne, IGeometry pGeometryOther)
        {
            IProximityOperator pProxOp = (IProximityOperator)pGeometryOne;
            double dblDistance = pProxOp.ReturnDistance(pGeometryOther);
            return dblDistance;
        }
        /// <summary>
        /// Deletes the vertex at m_lngSegIndex, the one hovered before the right click, refusing
        /// when the ring has four points or fewer, then stores the shape and raises the
        /// delete-vertex event with the removed point.
        /// </summary>
        private void mnuDeleteNode_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_pFeature == null)
                {
                    System.Windows.Forms.MessageBox.Show("当前选中图元为空");
                    return;
                }
                IPointCollection pPointsCol = (IPointCollection)m_pFeature.ShapeCopy;
                if (pPointsCol.PointCount <= 4)
                {
                    System.Windows.Forms.MessageBox.Show("结点过少不能再进行删除!");
                    return;
                }
                //设置重绘的范围
                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                else pEnvelope.Expand(ExpandSize, ExpandSize, false);

                IPoint deleteVertex = pPointsCol.get_Point(m_lngSegIndex);
                pPointsCol.RemovePoints(m_lngSegIndex, 1);
                // Copies the new first point over the last so the ring stays closed. For example,
                // removing index 0 from A,B,C,D,A leaves B,C,D,A, which this turns into B,C,D,B.
                pPointsCol.UpdatePoint(pPointsCol.PointCount - 1, pPointsCol.get_Point(0));
                IPolygon MyPolygon = (IPolygon)pPointsCol;
                m_pFeature.Shape = MyPolygon;
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                CommonUtil.DrawVertex(m_pActiveView, MyPolygon);
                m_SelVertexEle = null;
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);
                if (OnEditEntityDeleteVertexNode != null) OnEditEntityDeleteVertexNode(deleteVertex, m_lngSegIndex);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Inserts a vertex where the boundary was right-clicked: SplitAtPoint projects m_pNewPoint
        /// onto the boundary and adds a vertex there without making a new part. A hit test then
        /// finds that vertex's index for the insert event.
        /// </summary>
        private void mnuAddNode_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_pFeature == null)
                {
                    System.Windows.Forms.MessageBox.Show("当前选中图元为空");
                    return;
                }
                bool bSplitHappened = false;
                int intNewPartIndex;
                int intNewPointIndex;
                bool bRightSide = false;
                double dblHitdist = -1;

                IPolygon pPolygon = (IPolygon)m_pFeature.ShapeCopy;

                pPolygon.SplitAtPoint(m_pNewPoint, true, false, out bSplitHappened, out intNewPartIndex, out intNewPointIndex);

                IPoint pNewPoint = new PointClass();
                IHitTest pHitTest = (IHitTest)pPolygon;
                // Overwrites the split's outputs, so intNewPointIndex ends as the index of the
                // vertex nearest the click, within one two-hundredth of the view width.
                pHitTest.HitTest(m_pNewPoint, m_pActiveView.Extent.Width / 200,
                                 esriGeometryHitPartType.esriGeometryPartVertex,
                                 pNewPoint, ref dblHitdist, ref intNewPartIndex,
                                 ref intNewPointIndex, ref bRightSide);

                m_pFeature.Shape = pPolygon;
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                CommonUtil.DrawVertex(m_pActiveView, pPolygon);
                m_SelVertexEle = null;

                IEnvelope pEnvelope = new EnvelopeClass();
                IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double LayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pLayer, m_pMap);
                double ExpandSize = CommonUtil.GetVertexMapSize(m_pMap);

                pEnvelope.Union(m_pFeature.Shape.Envelope);
                if (LayerRefreshExpandSize > ExpandSize) pEnvelope.Expand(LayerRefreshExpandSize, LayerRefreshExpandSize, false);
                else pEnvelope.Expand(ExpandSize, ExpandSize, false);
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnvelope);

                if (OnEditEntityInsertVertexNode != null)
                {
                    OnEditEntityInsertVertexNode(pNewPoint, intNewPointIndex);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Zooms to the current feature, with its extent enlarged by a fiftieth of the current
        /// view's width and height so the polygon is not drawn against the window edge; for a
        /// 5000-unit wide view that is 100 units.
        /// </summary>
        private void mnuZoomToCurFeature_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_pFeature == null) return;

                double dblExpandX = m_pActiveView.Extent.Width / 50;
                double dblExpandY = m_pActiveView.Extent.Height / 50;

                IEnvelope pEnv = m_pFeature.Extent;
                pEnv.Expand(dblExpandX, dblExpandY, false);

                m_pActiveView.Extent = pEnv;
                m_pActiveView.Refresh();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 计算点到面边界的距离
        /// </summary>
        /// <param name="pPolygon"></param>
        /// <param name="pPoint"></param>
        /// <returns></returns>
        public double GetDistanceToBoundary(IPolygon pPolygon, IPoint pPoint)
        {
            // Distance to the boundary differs from GetDistenceBetweenTwoGeo: a point deep inside
            // the polygon gets its distance to the nearest edge rather than 0.
            ITopologicalOperator pTopo = (ITopologicalOperator)pPolygon; // 面
            IPolyline polyline = (IPolyline)pTopo.Boundary; // 获取面的边界
            ICurve pCurve = polyline as ICurve;
            IPoint pHitPoint = new PointClass();
            double dist = -1; // 得到的距离的值   
            bool bRightSide = false;
            double distanceAlongCurve = -1;

            // No segment extension, and distances are absolute rather than ratios. The dist output
            // receives the perpendicular distance from the boundary curve, which the method
            // returns.
            pCurve.QueryPointAndDistance(esriSegmentExtension.esriNoExtension,
                    pPoint,
                    false,
                    pHitPoint,
                    ref distanceAlongCurve,
                    ref dist,
                    ref bRightSide);
            return dist;
        }

        /// <summary>
        /// 判断多边形是否合法
        /// </summary>
        /// <param name="pGeometry"></param>
        /// <returns></returns>
        private bool IsGeometryValid(IPolygon4 pGeometry)
        {
            // Simplifies the polygon in place and forces every Z to 0, so the caller stores this
            // altered geometry.
            ESRI.ArcGIS.Geometry.ITopologicalOperator3 pTop = pGeometry as ESRI.ArcGIS.Geometry.ITopologicalOperator3;
            pTop.Simplify();
            pGeometry.SimplifyEx(true, true, true);
            IZ pIZ = pGeometry as IZ;
            pIZ.SetConstantZ(0);

            // For a non-null polygon each branch returns true. Multi-ring or non-simple results
            // have their orientation reversed when their area is negative; a single simple ring is
            // returned unchanged.
            if (pGeometry.ExteriorRingCount > 1 || !pTop.IsSimple)
            {
                if (pGeometry != null)
                {
                    IPolygon pPolygon = pGeometry as IPolygon;
                    IArea pArea = pPolygon as IArea;
                    if (pArea.Area < 0) pPolygon.ReverseOrientation();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (pGeometry.ExteriorRingCount == 1 && pTop.IsSimple)
            {
                return true;
            }
            else
            {
                if (pGeometry != null)
                {
                    IPolygon pPolygon = pGeometry as IPolygon;
                    IArea pArea = pPolygon as IArea;
                    if (pArea.Area < 0) pPolygon.ReverseOrientation();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
