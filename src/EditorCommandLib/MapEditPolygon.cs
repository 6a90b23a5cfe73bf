/*
 * A polygon-editing map tool that works only on the editor's current feature layer. On a click it
 * selects the feature within a tolerance of 1/200 of the view width. Mouse moves then classify the
 * pointer as on a vertex, near the boundary, or over or near the shape, and a left-button drag
 * moves one vertex or the whole polygon; the result is stored in an edit operation on mouse up.
 * OnMouseMove must run before OnMouseDown, because the flags it sets (m_IsVertexSelect,
 * m_IsCanMove, m_IsInTol, m_lngSegIndex) decide which drag starts and which right-click menu items
 * are enabled. Menu handlers, the Delete key and the CurGeoPropEditUI_* overrides insert, delete
 * or move vertices or delete the feature, then redraw the old and new extents and, in several
 * cases, raise the tool's events.
 */
using System;

using System.Windows.Forms;
using System.Drawing;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using IXVOTEC.TELVOZO.EditorFramework;
using ESRI.ArcGIS.esriSystem;
using IXVOTEC.TELVOZO.SubSystemManager;
namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    public class MapEditPolygon : EditorFramework.EditorCmdToolBase
    {
        /// <summary>
        /// Feature being edited; null when nothing is selected. Every edit, refresh and event in
        /// this class reads or writes through it, and it is replaced only by a selection click in
        /// OnMouseDown or cleared by deletion or an empty click.
        /// </summary>
        IFeature m_pFeature;
        /// <summary>
        /// Map point of the last right-click made while the pointer was near the boundary;
        /// mnuAddNode_Click splits the polygon at this point.
        /// </summary>
        IPoint m_pNewPoint;
        /// <summary>
        /// Vertex-drag feedback. It is non-null only between a left mouse down on a vertex and the
        /// following mouse up, and OnMouseMove and OnMouseUp test it first to tell a vertex drag
        /// from a whole-polygon move.
        /// </summary>
        IPolygonMovePointFeedback m_pPolygonMovePF;
        IScreenDisplay m_pScreenDisplay;
        /// <summary>
        /// Red marker for the vertex picked through CurGeoPropEditUI_OnGeoPropSelectVertexNode. It
        /// is set back to null whenever vertices are redrawn, so the next pick adds a fresh element
        /// instead of moving this one.
        /// </summary>
        IElement m_SelVertexEle;
        /// <summary>
        /// Vertex index found by the last hover hit test; it is used as the point index for the
        /// drag, for the Delete-node menu and in the vertex events.
        /// </summary>
        int m_lngSegIndex;
        /// <summary>
        /// True when the pointer is off any vertex but within tolerance of the polygon's boundary;
        /// it enables the insert-node menu item and makes OnMouseDown run selection again.
        /// </summary>
        bool m_IsInTol;
        /// <summary>
        /// True when the pointer is off any vertex but within tolerance of the polygon itself,
        /// which includes its interior; a left mouse down then starts a whole-polygon move.
        /// </summary>
        bool m_IsCanMove;
        bool m_IsVertexSelect;
        /// <summary>
        /// Native icon handle returned by Cursor; OnMouseMove swaps it as the pointer changes
        /// between vertex, shape and empty space.
        /// </summary>
        int m_MouseCursor;
        /// <summary>
        /// Whole-polygon move feedback, non-null from the mouse down that starts the move until the
        /// mouse up that stores it.
        /// </summary>
        IDisplayFeedback m_pDisplayFeedback;
        /// <summary>
        /// Set when the context menu is shown. The next OnMouseDown will not start a drag while it
        /// is set, and it clears the flag at its end, so only that one press is affected.
        /// </summary>
        bool m_IsRightButtonDown;
        /// <summary>
        /// Screen position of the last mouse up, used as the context menu's location.
        /// </summary>
        System.Drawing.Point m_MDPoint;
        #region 事件声明
        /// <summary>
        /// Each event is raised only after a null check, so the tool works with no listeners
        /// attached.
        /// </summary>
        public override event EditedFeatureChangedDele OnEditedFeatureChanged;
        public override event AddVertexNodeDele OnEditEntityAddVertexNode;
        public override event DeleteVertexNodeDele OnEditEntityDeleteVertexNode;
        public override event InsertVertexNodeDele OnEditEntityInsertVertexNode;
        public override event ModifyGeometryDele OnEditEntityModifyGeometry;
        public override event ModifyVertexNodeDele OnEditEntityModifyVertexNode;
        public override event IXVOTEC.TELVOZO.EditorFramework.DeleteFeatureDele OnFeatureDeleted;
        public override event SelectVertexNodeDele OnEditEntitySelectVertexNode;
        #endregion
        /// <summary>
        /// Context menu items created in CreateMore; DoMore and OnMouseUp set their Enabled state
        /// and expect CreateMore to have run first.
        /// </summary>
        ToolStripItem mnuAddNode = null;
        ToolStripItem mnuDeleteNode = null;
        ToolStripItem mnuDeleteFeature = null;
        ToolStripItem mnuZoomToCurFeature = null;
        public MapEditPolygon()
        {
            // Limits this tool to polygon feature layers.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYGON;
        }
        public override void CreateMore()
        {
            // Shows the usage hint on every help panel, caches the screen display, appends a
            // separator and four items to the inherited context menu and sets the default cursor.
            foreach (IEditorHelpUI helpUI in CurEditorBus.EditorHelpUIList)
            {
                helpUI.OperateResultMsg = "操作提示:在矿图上单击要修改的图元,选中后可对其进行拖拉操作,修改其位置和形状";
            }
            // Both drag feedbacks draw on this cached display, so CreateMore has to run before any
            // drag can start.
            m_pScreenDisplay = this.m_pActiveView.ScreenDisplay;

            ToolStripItem mnuSeparator = new ToolStripSeparator();
            m_RightButton.Items.Add(mnuSeparator);

            mnuAddNode = new ToolStripButton("插入节点");
            mnuAddNode.Name = "mnuAddNode";
            m_RightButton.Items.Add(mnuAddNode);
            mnuAddNode.Click += new EventHandler(mnuAddNode_Click);

            mnuDeleteNode = new ToolStripButton("删除节点");
            mnuDeleteNode.Name = "mnuDeleteNode";
            m_RightButton.Items.Add(mnuDeleteNode);
            mnuDeleteNode.Click += new EventHandler(mnuDeleteNode_Click);

            mnuDeleteFeature = new ToolStripButton("删除图元");
            mnuDeleteFeature.Name = "mnuDeleteFeature";
            m_RightButton.Items.Add(mnuDeleteFeature);
            mnuDeleteFeature.Click += new EventHandler(muDelFeature_Click);

            mnuZoomToCurFeature = new ToolStripButton("缩放到当前图元");
            mnuZoomToCurFeature.Name = "mnuZoomToCurFeature";
            mnuZoomToCurFeature.Click += new EventHandler(mnuZoomToCurFeature_Click);
            m_RightButton.Items.Add(mnuZoomToCurFeature);
            m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
        }
        public override string Caption
        {
            get
            {
                return "编辑多边形";
            }
        }
        public override string ClassName
        {
            get
            {
                return "MapEditPolygon";
            }
        }
        public override int CmdIndex
        {
            get
            {
                return 13;
            }
        }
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
                return ResToolbarBmp.编辑多边形;
            }
        }
        public override bool IsFlowSeparator
        {
            get { return true; }
        }
        /// <summary>
        /// For layers whose edit type is Normal or LayerNull, both node items are disabled;
        /// delete-feature stays enabled. Other edit types are left as they are here, because
        /// OnMouseUp sets all three items again on each right-click.
        /// </summary>
        protected override void DoMore()
        {
            base.DoMore();
            if (m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal || m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull)
            {
                mnuAddNode.Enabled = false;
                mnuDeleteNode.Enabled = false;
                mnuDeleteFeature.Enabled = true;
            }
        }


        /// <summary>
        /// 删除图元,并删除右键菜单中与节点相关的菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void muDelFeature_Click(object sender, EventArgs e)
        {

            // Deletes the selected feature. The refresh envelope is taken from its shape before
            // Delete, so the area it covered, plus a margin, can be redrawn afterwards.
            if (this.m_pFeature != null)
            {
                // Envelope.Expand with asRatio false adds the amount to each side; an envelope
                // spanning 0..10 expanded by 2 spans -2..12.
                IEnvelope pExpEnv = new EnvelopeClass();
                IFeatureLayer pFeatLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
                double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
                pExpEnv.Union(this.m_pFeature.Shape.Envelope);
                // The larger of the layer's symbol margin and the vertex-marker size is used, so
                // both the drawn symbol and the vertex squares fall inside the redrawn area.
                if (pFeatureLayerRefreshSize > dblVertexSize)
                    pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                else
                    pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                // Removes every graphic element from the view, including the red vertex marker
                // added by this class.
                this.m_pActiveView.GraphicsContainer.DeleteAllElements();
                // The delete is wrapped in its own edit operation so it forms one undoable step in
                // the workspace edit session.
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Delete();
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                // Hover flags are cleared so the next click goes through selection, not a drag.
                m_IsVertexSelect = false;
                m_IsCanMove = false;
                m_IsInTol = false;
                m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                m_pMap.ClearSelection();
                this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                // Listeners receive the deleted feature object before the tool's reference to it
                // is dropped.
                if (this.OnFeatureDeleted != null)
                    OnFeatureDeleted(this.m_pFeature);
                this.m_pFeature = null;
            }
        }

        /// <summary>
        /// On layers that cannot be edited, a mouse down only shows a message. Otherwise it snaps
        /// the click point, may start a vertex or polygon drag from the hover state, and may run
        /// selection.
        /// </summary>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            try
            {
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                            m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能修改图元";
                        System.Windows.Forms.MessageBox.Show("当前图层不能修改图元!", System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    default:
                        // Converts the pixel position to map coordinates; the snap agent may then
                        // replace it with the snapped location.
                        IPoint pCurMapPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                        GeometrySnapEventArgs snapResult = null;
                        if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pCurMapPoint, out snapResult))
                        {
                            pCurMapPoint = snapResult.HitPoint;
                        }
                        // A NaN Z is replaced with 0, so the point has a defined Z when handed to
                        // the feedback objects.
                        if (double.IsNaN(pCurMapPoint.Z)) pCurMapPoint.Z = 0;
                        // A vertex drag needs the vertex flag from the last hover, the left button
                        // (1), and no pending context-menu press. The feedback works on ShapeCopy,
                        // so the stored feature is unchanged until OnMouseUp writes the result.
                        if (this.m_pFeature != null && this.m_IsVertexSelect && button == 1 && !m_IsRightButtonDown)
                        {
                            IPolygon pPolygon = this.m_pFeature.ShapeCopy as IPolygon;
                            m_pPolygonMovePF = new PolygonMovePointFeedbackClass();
                            m_pPolygonMovePF.Display = this.m_pScreenDisplay;
                            m_pPolygonMovePF.Start(pPolygon, m_lngSegIndex, pCurMapPoint);
                        }
                        else if (this.m_pFeature != null && this.m_IsCanMove && button == 1 && !m_IsRightButtonDown)
                        {

                            // Whole-polygon move: the feedback is started on the current shape and
                            // the click point, and OnMouseMove forwards later positions to it.
                            m_pDisplayFeedback = new MovePolygonFeedbackClass();
                            m_pDisplayFeedback.Display = m_pScreenDisplay;
                            IMovePolygonFeedback polygonFeedback = this.m_pDisplayFeedback as IMovePolygonFeedback;
                            polygonFeedback.Start(this.m_pFeature.Shape as IPolygon, pCurMapPoint);
                        }
                        // && binds tighter than ||, so selection runs when the pointer was neither
                        // on a vertex nor over the shape, or when it was near the boundary. A
                        // press on the boundary therefore both starts a move feedback above and
                        // re-runs selection here.
                        if (!this.m_IsVertexSelect && !m_IsCanMove || m_IsInTol)
                        {
                            // Pick tolerance scales with zoom: a view 1000 map units wide gives 5
                            // units.
                            double dblTolerance = this.m_pActiveView.Extent.Width / 200;
                            IFeatureLayer pFeatureLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                            // The returned feature, or null, decides between switching the
                            // selection and clearing it.
                            IFeature pSelectedFeature = EditorFramework.frmFeatureSelection.SelectFeature(pFeatureLayer, pCurMapPoint, dblTolerance, this.m_pActiveView);
                            if (pSelectedFeature != null)
                            {
                                IEnvelope tmpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
                                double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatureLayer as IGeoFeatureLayer, this.m_pMap);
                                double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
                                // The previously selected feature's area is redrawn to erase its
                                // selection and vertex markers before the new feature is drawn.
                                if (this.m_pFeature != null)
                                {
                                    tmpEnv.Union(this.m_pFeature.Shape.Envelope);
                                    if (pFeatureLayerRefreshSize > dblVertexSize)
                                        tmpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                                    else
                                        tmpEnv.Expand(dblVertexSize, dblVertexSize, false);
                                    this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, tmpEnv);
                                }
                                this.m_pMap.ClearSelection();
                                this.m_pMap.SelectFeature(pFeatureLayer, pSelectedFeature);
                                // Vertex markers are drawn from a copy of the new feature's shape.
                                CommonUtil.DrawVertex(this.m_pActiveView, pSelectedFeature.ShapeCopy);
                                tmpEnv = pSelectedFeature.Shape.Envelope;
                                if (pFeatureLayerRefreshSize > dblVertexSize)
                                    tmpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                                else
                                    tmpEnv.Expand(dblVertexSize, dblVertexSize, false);
                                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, tmpEnv);
                                // Listeners get the new feature first and the previous one second;
                                // the previous one is null on the first selection.
                                if (this.OnEditedFeatureChanged != null)
                                    this.OnEditedFeatureChanged(pSelectedFeature, this.m_pFeature);
                                this.m_pFeature = pSelectedFeature;
                                // The stale marker reference is dropped, and OnMouseMove is called
                                // with the same arguments so the hover flags describe the new
                                // feature at once, without waiting for the pointer to move.
                                this.m_SelVertexEle = null;
                                OnMouseMove(button, shift, x, y);
                            }
                            else
                            {
                                // Clicking empty space deselects: the old feature's area is
                                // redrawn after the selection and all graphics are cleared.
                                IEnvelope tmpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
                                double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatureLayer as IGeoFeatureLayer, this.m_pMap);
                                double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
                                if (this.m_pFeature != null)
                                {
                                    tmpEnv.Union(this.m_pFeature.Shape.Envelope);
                                    if (pFeatureLayerRefreshSize > dblVertexSize)
                                        tmpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                                    else
                                        tmpEnv.Expand(dblVertexSize, dblVertexSize, false);
                                    this.m_pFeature = null;
                                    this.m_pMap.ClearSelection();
                                    this.m_pActiveView.GraphicsContainer.DeleteAllElements();
                                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, tmpEnv);
                                }
                            }
                        }
                        // Clearing the flag here means only the first press after a context menu
                        // skips starting a drag.
                        if (m_IsRightButtonDown)
                        {
                            m_IsRightButtonDown = false;
                        }
                        break;                     
                }


            }
            catch (Exception ex)
            {
                // Any edit operation left open is aborted before the error is shown.
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                System.Windows.Forms.MessageBox.Show("在" + this.Caption + "过程中发生错误:" + ex.Message + ",请重试", System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        /// <summary>
        /// Non-editable layers and a missing or non-editable selection stop here with a hint.
        /// During a drag the snapped point is forwarded to the active feedback; otherwise the
        /// pointer is hit-tested to set the hover flags and cursor.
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
                    default:
                        if (m_pFeature == null || !m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_pFeature))
                        {
                            if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                                m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前选择的图元不能编辑";
                            return;
                        }
                        IPoint pCurMapPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                        GeometrySnapEventArgs snapResult = null;
                        if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pCurMapPoint, out snapResult))
                        {
                            pCurMapPoint = snapResult.HitPoint;
                        }
                        if (double.IsNaN(pCurMapPoint.Z)) pCurMapPoint.Z = 0;
                        // The dragged point takes the Z of the original vertex at m_lngSegIndex,
                        // so a vertex drag keeps that vertex's height.
                        if (this.m_pPolygonMovePF != null && button == 1)
                        {
                            IPointCollection pcoll = this.m_pFeature.ShapeCopy as IPointCollection;
                            pCurMapPoint.Z = pcoll.get_Point(m_lngSegIndex).Z;
                            this.m_pPolygonMovePF.MoveTo(pCurMapPoint);
                        }
                        else if (this.m_pDisplayFeedback != null && button == 1)
                        {
                            this.m_pDisplayFeedback.MoveTo(pCurMapPoint);
                        }
                        else
                        {
                            IPolygon pPolygon = this.m_pFeature.Shape as IPolygon;
                            IHitTest hitTest = pPolygon as IHitTest;
                            IPointCollection pointCol = pPolygon as IPointCollection;
                            IPoint pHitPoint = new PointClass();
                            double dblHitDistance = -1;
                            int lngHitPartIndex = -1;
                            int lngHitSegIndex = -1;
                            bool blHitRightSide = false;
                            // A vertex-only hit test with the same 1/200-of-width tolerance; when
                            // it hits, lngHitSegIndex holds the index of the hit vertex within its
                            // part.
                            bool blHit = hitTest.HitTest(pCurMapPoint, this.m_pActiveView.Extent.Width / 200, esriGeometryHitPartType.esriGeometryPartVertex, pHitPoint
                                , ref dblHitDistance, ref lngHitPartIndex, ref lngHitSegIndex, ref blHitRightSide);
                            if (blHit)
                            {
                                // On a vertex hit the other two flags are cleared, so OnMouseDown
                                // starts a vertex drag and not a move.
                                this.m_lngSegIndex = lngHitSegIndex;
                                this.m_IsVertexSelect = true;
                                this.m_IsCanMove = false;
                                this.m_IsInTol = false;
                                if (OnEditEntitySelectVertexNode != null)
                                    OnEditEntitySelectVertexNode(m_lngSegIndex);
                                m_MouseCursor = ResIco.moveico.Handle.ToInt32();
                            }
                            else
                            {
                                this.m_IsVertexSelect = false;
                                // Proximity distance from the polygon is 0 for a point inside it,
                                // so any interior position counts as over the shape.
                                double distance = GetDistenceBetweenTwoGeo(this.m_pFeature.ShapeCopy, pCurMapPoint);
                                if (distance < this.m_pActiveView.Extent.Width / 200)
                                {
                                    m_MouseCursor = ResIco.cui_allMove.Handle.ToInt32();
                                    m_IsCanMove = true;
                                    // Distance to the boundary line is positive inside the
                                    // polygon, so this test separates pointers near an edge, which
                                    // may insert a node, from pointers only in the interior.
                                    if (GetDistanceToBoundary(m_pFeature.ShapeCopy as IPolygon, pCurMapPoint) < this.m_pActiveView.Extent.Width / 200)
                                        this.m_IsInTol = true;
                                    else this.m_IsInTol = false;
                                }
                                else
                                {
                                    // Beyond tolerance of the whole shape all flags are false, and
                                    // the next click runs selection.
                                    this.m_IsCanMove = false;
                                    this.m_IsInTol = false;
                                    m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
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
        /// A left-button release finishes whichever drag feedback is active, stores the new shape,
        /// redraws the old and new extents and raises events. Any other button shows the context
        /// menu, with items enabled by the hover state, but only when a feature is selected.
        /// </summary>
        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            try
            {


                IPolygon shape;

                IPoint mapPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                GeometrySnapEventArgs snapResult = null;
                if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(mapPoint, out snapResult))
                {
                    mapPoint = snapResult.HitPoint;
                }
                // The screen position is saved for placing the context menu.
                m_MDPoint = new System.Drawing.Point(x, y);
                if (button == 1)
                {

                    IEnvelope pExpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
                    IFeatureLayer pFeatLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
                    double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
                    if (this.m_pPolygonMovePF != null)
                    {
                        // The old extent is captured before the feedback stops, so the area the
                        // polygon left is redrawn too.
                        pExpEnv = m_pFeature.Shape.Envelope;
                        if (pFeatureLayerRefreshSize > dblVertexSize)
                            pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                        else
                            pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                        shape = this.m_pPolygonMovePF.Stop();
                        // The shape is made Z-aware before validation, because IsGeometryValid
                        // sets a constant Z on it.
                        IZAware ZAware = (IZAware)shape;
                        ZAware.ZAware = true;
                        // IsGeometryValid simplifies the shape in place. If the shape fails, the
                        // feedback is cleared and the throw reaches the catch block; the feature's
                        // Shape has not been assigned, so it keeps the stored geometry.
                        if (!IsGeometryValid(shape as IPolygon4))
                        {
                            this.m_pPolygonMovePF = null;
                            throw new Exception("当前修改的面对象不符合几何规则");
                        }
                        // The shape is assigned outside the edit operation; only Store is wrapped.
                        m_pFeature.Shape = shape;
                        base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        m_pFeature.Store();
                        base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                        this.m_pPolygonMovePF = null;
                        // First refresh covers the old extent, then vertices are redrawn and the
                        // new extent is refreshed.
                        this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                        CommonUtil.DrawVertex(this.m_pActiveView, shape);
                        this.m_SelVertexEle = null;
                        pExpEnv = m_pFeature.Shape.Envelope;
                        if (pFeatureLayerRefreshSize > dblVertexSize)
                            pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                        else
                            pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                        this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                        // The vertex event receives the snapped release point, not the vertex from
                        // the simplified shape, together with the hovered vertex index.
                        if (this.OnEditEntityModifyVertexNode != null)
                        {
                            this.OnEditEntityModifyVertexNode(mapPoint, m_lngSegIndex);
                        }
                        if (this.OnEditEntityModifyGeometry != null)
                            this.OnEditEntityModifyGeometry(m_pFeature, shape);

                    }
                    else if (this.m_pDisplayFeedback != null)
                    {

                        // Unlike the vertex branch, this branch stores the moved polygon without
                        // calling IsGeometryValid.
                        pExpEnv = this.m_pFeature.Shape.Envelope;
                        if (pFeatureLayerRefreshSize > dblVertexSize)
                            pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                        else
                            pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                        IMovePolygonFeedback movepolygonFeedback = this.m_pDisplayFeedback as IMovePolygonFeedback;
                        shape = movepolygonFeedback.Stop();
                        m_pFeature.Shape = shape;
                        base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        m_pFeature.Store();
                        base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                        this.m_pDisplayFeedback = null;
                        this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                        CommonUtil.DrawVertex(this.m_pActiveView, shape);
                        this.m_SelVertexEle = null;
                        pExpEnv = m_pFeature.Shape.Envelope;
                        if (pFeatureLayerRefreshSize > dblVertexSize)
                            pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                        else
                            pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                        this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                        if (this.OnEditEntityModifyGeometry != null)
                            this.OnEditEntityModifyGeometry(m_pFeature, shape);
                    }
                }
                else
                {
                    // All three items are disabled first and then enabled per hover state, and
                    // only on layers whose edit type is not Normal or LayerNull. Vertex enables
                    // delete-node; near the boundary enables insert-node; over the shape enables
                    // only delete-feature.
                    if (this.m_pFeature != null)
                    {
                        mnuAddNode.Enabled = false;
                        mnuDeleteNode.Enabled = false;
                        mnuDeleteFeature.Enabled = false;
                        if (this.m_IsVertexSelect)
                        {
                            if (!(m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal || m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull))
                            {
                                mnuDeleteNode.Enabled = true;
                                mnuDeleteFeature.Enabled = true;
                            }
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                        else if (m_IsInTol)
                        {
                            // The release point is kept for mnuAddNode_Click, which inserts the
                            // new vertex there.
                            m_pNewPoint = mapPoint;
                            if (!(m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal || m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull))
                            {
                                mnuAddNode.Enabled = true;
                                mnuDeleteFeature.Enabled = true;
                            }
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                        else if (this.m_IsCanMove)
                        {
                            if (!(m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal || m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull))
                            {
                                mnuDeleteFeature.Enabled = true;
                            }
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                        else
                        {
                            // With no hover state all items stay disabled, but the menu is still
                            // shown.
                            m_IsRightButtonDown = true;
                            m_RightButton.Show(m_pMapControl, m_MDPoint);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                System.Windows.Forms.MessageBox.Show("在" + this.Caption + "过程中发生错误:" + ex.Message + ",请重试", System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                var logger = EventLoggerFactory.GetLoggerFactory().FirstEventLogger;
                logger.LogEvent(ex);
            }
        }
        /// <summary>
        /// The Delete key deletes the selected feature the same way as the delete-feature menu
        /// item, without a try/catch around the edit.
        /// </summary>
        public override void OnKeyDown(int keyCode, int shift)
        {
            if (keyCode == (int)Keys.Delete)
            {
                if (this.m_pFeature != null)
                {
                    IEnvelope pExpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
                    IFeatureLayer pFeatLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
                    double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
                    pExpEnv.Union(this.m_pFeature.Shape.Envelope);
                    if (pFeatureLayerRefreshSize > dblVertexSize)
                        pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                    else
                        pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                    this.m_pActiveView.GraphicsContainer.DeleteAllElements();
                    base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    m_pFeature.Delete();
                    base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                    m_IsVertexSelect = false;
                    m_IsCanMove = false;
                    m_IsInTol = false;
                    m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                    m_pMap.ClearSelection();
                    this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                    if (this.OnFeatureDeleted != null)
                        OnFeatureDeleted(this.m_pFeature);
                    this.m_pFeature = null;
                }
            }
        }

        /// <summary>
        /// Applies a vertex insertion requested by the property panel: the point is inserted at
        /// NewVertexIndex in a copy of the shape, stored in one edit operation, vertices redrawn
        /// and the new extent refreshed. No tool event is raised here.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropInsertVertexNode(IPoint pNewPoint, int NewVertexIndex)
        {
            if (m_pFeature != null && m_pFeature.ShapeCopy != null)
            {
                IPointCollection pPointColl = m_pFeature.ShapeCopy as IPointCollection;
                object before = System.Reflection.Missing.Value;
                pPointColl.InsertPoints(NewVertexIndex, 1, ref pNewPoint);
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pPointColl as IGeometry;
                m_pFeature.Store();
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                IPolygon pPolygon = pPointColl as IPolygon;
                CommonUtil.DrawVertex(m_pActiveView, pPolygon);
                m_SelVertexEle = null;
                IEnvelope pExpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
                IFeatureLayer pFeatLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
                double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
                pExpEnv.Union(this.m_pFeature.Shape.Envelope);
                if (pFeatureLayerRefreshSize > dblVertexSize)
                    pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                else
                    pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                this.m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
            }
        }

        /// <summary>
        /// Applies a vertex deletion requested by the property panel. A polygon ring stores its
        /// closing point, so four points (A,B,C,A) is a triangle, the smallest ring, and deletion
        /// is refused at that size.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropDeleteVertextNode(IPoint pOldPoint, int OldVertexIndex)
        {
            try
            {
                if (this.m_pFeature == null || m_pFeature.ShapeCopy == null) return;
                IPointCollection pointCol = this.m_pFeature.ShapeCopy as IPointCollection;
                if (pointCol.PointCount <= 4)
                {
                    System.Windows.Forms.MessageBox.Show("结点少于4个！不能在进行删除！", "系统提示");
                    return;
                }

                IEnvelope pExpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
                IFeatureLayer pFeatLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
                double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
                pExpEnv.Union(this.m_pFeature.Shape.Envelope);
                if (pFeatureLayerRefreshSize > dblVertexSize)
                    pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
                else
                    pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
                object before = System.Reflection.Missing.Value;
                // Removing the first or last stored point leaves the ring open, so Close adds the
                // closing segment back before the shape is stored.
                pointCol.RemovePoints(OldVertexIndex, 1);
                IPolygon pPolygon = pointCol as IPolygon;
                if (!pPolygon.IsClosed)
                {
                    pPolygon.Close();
                    pointCol = pPolygon as IPointCollection;
                }
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                m_pFeature.Shape = pointCol as IGeometry;
                m_pFeature.Store();
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                CommonUtil.DrawVertex(m_pActiveView, pointCol as IGeometry);
                m_SelVertexEle = null;
                // Only the pre-delete extent is refreshed, which is enough because removing a
                // vertex cannot grow the shape beyond it.
                m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
            }
            catch (Exception ex)
            {
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                System.Windows.Forms.MessageBox.Show("在" + this.Caption + "过程中发生错误:" + ex.Message + ",请重试", System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Applies a vertex move requested by the property panel: it updates the point at
        /// VertexIndex in a copy, stores it, then refreshes the old extent and, after redrawing
        /// vertices, the new one. It expects a selected feature.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropModifyVertxNode(IPoint pNewPoint, int VertexIndex)
        {
            IEnvelope pExpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
            IFeatureLayer pFeatLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
            double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
            pExpEnv.Union(this.m_pFeature.Shape.Envelope);
            if (pFeatureLayerRefreshSize > dblVertexSize)
                pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
            else
                pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
            IPointCollection pPointCol = m_pFeature.ShapeCopy as IPointCollection;
            object before = System.Reflection.Missing.Value;
            pPointCol.UpdatePoint(VertexIndex, pNewPoint);
            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Shape = pPointCol as IGeometry;
            m_pFeature.Store();
            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
            m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
            IPolygon pPolygon = pPointCol as IPolygon;
            CommonUtil.DrawVertex(m_pActiveView, pPolygon);
            m_SelVertexEle = null;
            pExpEnv = m_pFeature.Shape.Envelope;
            if (pFeatureLayerRefreshSize > dblVertexSize)
                pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
            else
                pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
            m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
        }

        /// <summary>
        /// Highlights the vertex picked in the property panel with a red square marker.
        /// Out-of-range indexes and empty points are ignored, and errors are logged, not shown.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropSelectVertexNode(int SelectVertexIndex)
        {
            try
            {
                IPointCollection pPt = (IPointCollection)m_pFeature.ShapeCopy;
                if (SelectVertexIndex < 0 || SelectVertexIndex > pPt.PointCount - 1) return;
                IPoint pPoint = pPt.get_Point(SelectVertexIndex);
                if (pPoint == null || pPoint.IsEmpty) return;

                IEnvelope pExpEnv = new EnvelopeClass();
                if (m_SelVertexEle == null)
                {
                    m_SelVertexEle = new MarkerElementClass();
                    IMarkerElement pMarkerEle = m_SelVertexEle as IMarkerElement;
                    ISimpleMarkerSymbol pMarkerSymbol = new SimpleMarkerSymbolClass();//创建点符号要素
                    pMarkerSymbol.Style = esriSimpleMarkerStyle.esriSMSSquare;//设置样式
                    IRgbColor pRgbColor = new RgbColorClass();//设置符号颜色
                    pRgbColor.Red = 255;
                    pMarkerSymbol.Color = (IColor)pRgbColor;
                    pMarkerEle.Symbol = pMarkerSymbol;
                    m_SelVertexEle.Geometry = pPoint;
                    this.m_pActiveView.GraphicsContainer.AddElement(m_SelVertexEle, 0);
                    pExpEnv.Union(pPoint.Envelope);
                    double expandSize = 0;
                    // Marker size in points is turned into a ground distance: ÷72 gives inches,
                    // ×25.4 gives mm, ÷1000 gives paper metres, then the reference scale (or the
                    // current scale when it is 0) is applied. For example, 8 pt at 1:2000 gives
                    // about 5.64.
                    if (m_pMap.ReferenceScale == 0)
                        expandSize = pMarkerSymbol.Size / 72 * 25.4 / 1000 * m_pMap.MapScale;
                    else
                        expandSize = pMarkerSymbol.Size / 72 * 25.4 / 1000 * m_pMap.ReferenceScale;
                    pExpEnv.Expand(expandSize, expandSize, false);
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                }
                else
                {
                    // The existing marker is reused: its old spot is refreshed, it is moved to the
                    // new vertex and updated, and then the new spot is refreshed with the same
                    // margin.
                    IMarkerElement pMarkerEle = m_SelVertexEle as IMarkerElement;
                    pExpEnv.Union(m_SelVertexEle.Geometry.Envelope);
                    double expandSize = 0;
                    if (m_pMap.ReferenceScale == 0)
                        expandSize = pMarkerEle.Symbol.Size / 72 * 25.4 / 1000 * m_pMap.MapScale;
                    else
                        expandSize = pMarkerEle.Symbol.Size / 72 * 25.4 / 1000 * m_pMap.ReferenceScale;
                    pExpEnv.Expand(expandSize, expandSize, false);
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                    m_SelVertexEle.Geometry = pPoint;
                    this.m_pActiveView.GraphicsContainer.UpdateElement(m_SelVertexEle);
                    pExpEnv = pPoint.Envelope;
                    pExpEnv.Expand(expandSize, expandSize, false);
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
                }


            }
            catch (Exception exp)
            {

                var logger = EventLoggerFactory.GetLoggerFactory().FirstEventLogger;
                logger.LogEvent(exp);
            }
        }

        /// <summary>
        /// 获取两个图形之间的距离
        /// </summary>
        /// <param name="pGeometryOne">图形一</param>
        /// <param name="pGeometryOther">图形二</param>
        /// <returns></returns>
        double GetDistenceBetweenTwoGeo(IGeometry pGeometryOne, IGeometry pGeometryOther)
        {
            // Distance between two geometries from the first one's proximity operator; it is 0
            // when they touch or overlap, for example a point inside a polygon.
            IProximityOperator pProxOpe = pGeometryOne as IProximityOperator;
            double dDistenceResult = pProxOpe.ReturnDistance(pGeometryOther);
            return dDistenceResult;
        }

        /// <summary>
        /// 删除结点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuDeleteNode_Click(object sender, EventArgs e)
        {
            // Deletes the vertex last hovered (m_lngSegIndex). The four-point floor keeps at least
            // a triangle plus its closing point.
            if (this.m_pFeature == null)
            {
                MessageBox.Show("当前选中图元为空");
                return;
            }
            IPointCollection pPointCol = (IPointCollection)m_pFeature.ShapeCopy;
            if (pPointCol.PointCount <= 4)
            {
                MessageBox.Show("结点过少不能再进行删除!");
                return;
            }
            IEnvelope pExpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
            IFeatureLayer pFeatLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double dblLayerSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
            double dblVertexSize = CommonUtil.GetVertexMapSize(m_pMap);
            pExpEnv.Union(this.m_pFeature.Shape.Envelope);
            if (dblLayerSize > dblVertexSize)
                pExpEnv.Expand(dblLayerSize, dblLayerSize, false);
            else
                pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
            IPoint deleteVertex = pPointCol.get_Point(m_lngSegIndex);
            pPointCol.RemovePoints(m_lngSegIndex, 1);
            // Copies point 0 onto the last point so the ring closes again. Deleting index 0 of
            // A,B,C,D,A gives B,C,D,A and then B,C,D,B; deleting index 2 gives A,B,D,A, which this
            // step leaves unchanged.
            pPointCol.UpdatePoint(pPointCol.PointCount - 1, pPointCol.get_Point(0));
            IPolygon pPoly = pPointCol as IPolygon;
            m_pFeature.Shape = pPoly;
            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Store();
            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
            CommonUtil.DrawVertex(m_pActiveView, pPoly);
            m_SelVertexEle = null;
            m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
            // Listeners get the removed point, read before RemovePoints, and the index it had.
            if (this.OnEditEntityDeleteVertexNode != null)
                OnEditEntityDeleteVertexNode(deleteVertex, m_lngSegIndex);
        }

        /// <summary>
        /// 右键菜单中的方法 插入结点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuAddNode_Click(object sender, EventArgs e)
        {
            // Inserts a vertex where the user right-clicked near the boundary.
            if (this.m_pFeature == null)
            {
                System.Windows.Forms.MessageBox.Show("当前选中图元为空");
                return;
            }
            bool blResult = false;
            int lngResultPartIndex = -1;
            int lngResultNewPointIndex = -1;
            bool blHitRightSide = false;
            double dblHitDistance = -1;
            IPolygon polygon = this.m_pFeature.ShapeCopy as IPolygon;
            // SplitAtPoint with projectOnto true puts the new vertex at the nearest boundary
            // position; createPart false keeps the ring in one part.
            polygon.SplitAtPoint(this.m_pNewPoint, true, false, out blResult, out lngResultPartIndex, out lngResultNewPointIndex);
            IPoint OutputPoint = new PointClass();
            IHitTest hittest = polygon as IHitTest;
            // The vertex hit test then overwrites the index from SplitAtPoint and fills
            // OutputPoint with the inserted vertex; both are passed to the insert event.
            hittest.HitTest(m_pNewPoint, this.m_pActiveView.Extent.Width / 200, esriGeometryHitPartType.esriGeometryPartVertex, OutputPoint
                , ref dblHitDistance, ref lngResultPartIndex, ref lngResultNewPointIndex, ref blHitRightSide);

            m_pFeature.Shape = polygon;
            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
            m_pFeature.Store();
            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
            CommonUtil.DrawVertex(m_pActiveView, polygon);
            m_SelVertexEle = null;
            IEnvelope pExpEnv = new ESRI.ArcGIS.Geometry.EnvelopeClass();
            IFeatureLayer pFeatLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            double pFeatureLayerRefreshSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, this.m_pMap);
            double dblVertexSize = CommonUtil.GetVertexMapSize(this.m_pMap);
            pExpEnv.Union(this.m_pFeature.Shape.Envelope);
            if (pFeatureLayerRefreshSize > dblVertexSize)
                pExpEnv.Expand(pFeatureLayerRefreshSize, pFeatureLayerRefreshSize, false);
            else
                pExpEnv.Expand(dblVertexSize, dblVertexSize, false);
            m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeoSelection | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pExpEnv);
            if (this.OnEditEntityInsertVertexNode != null)
                this.OnEditEntityInsertVertexNode(OutputPoint, lngResultNewPointIndex);
        }


        /// <summary>
        /// 缩放到当前图元
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuZoomToCurFeature_Click(object sender, EventArgs e)
        {
            // Zooms to the selected feature with a margin of 1/50 of the current view size on each
            // side; a view 1000 wide adds 20 units left and right. It does a full refresh.
            if (this.m_pFeature == null)
                return;
            double offsetX = this.m_pActiveView.Extent.Width / 50;
            double offsetY = this.m_pActiveView.Extent.Height / 50;
            IEnvelope pEnvelope = this.m_pFeature.Extent;
            pEnvelope.Expand(offsetX, offsetY, false);
            this.m_pActiveView.Extent = pEnvelope;
            this.m_pActiveView.Refresh();
        }
        /// <summary>
        /// Returns the distance from the point to the polygon's boundary line with no segment
        /// extension, so unlike proximity distance it stays positive for points inside the polygon.
        /// </summary>
        public double GetDistanceToBoundary(IPolygon pPolygon, IPoint pPoint)
        {

            ITopologicalOperator pTop = pPolygon as ITopologicalOperator;
            IPolyline pLine = pTop.Boundary as IPolyline;
            ICurve pCurve = pLine as ICurve;
            IPoint pPt = new PointClass();
            double dblDist = -1;
            bool bRightSide = false;
            double dblDistAlongCurve = -1;
            pCurve.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, pPoint, false, pPt, ref dblDistAlongCurve, ref dblDist, ref bRightSide);
            return dblDist;
        }


        /// <summary>
        /// Simplifies the polygon in place and sets every Z to 0, so the caller stores the
        /// simplified, flattened shape. It returns true only when exactly one exterior ring remains
        /// and the topology is simple; multiple rings or an empty result give false.
        /// </summary>
        private bool IsGeometryValid(IPolygon4 pGeometry)
        {
            ITopologicalOperator3 pTopo3 = (ITopologicalOperator3)pGeometry;

            pTopo3.Simplify();
            pGeometry.SimplifyEx(true, true, true);
            IZ geomZ = pGeometry as IZ;
            geomZ.SetConstantZ(0);

            if (pGeometry.ExteriorRingCount > 1 || !pTopo3.IsSimple)
            {

             return false;
            }
            // Reaching this test means at most one exterior ring; zero rings, such as a shape that
            // simplified away, falls through to false.
            if (pGeometry.ExteriorRingCount ==1 && pTopo3.IsSimple )
            {              
                return true;
            }
            return false;
        }
    }
}
