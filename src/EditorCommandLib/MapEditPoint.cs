/*
 * Lets the user pick a point feature in the layer being edited, drag it to a new snapped location,
 * delete it or zoom to it. OnMouseMove checks whether the pointer is close to the selected feature
 * and sets the drag flag and the cursor. OnMouseDown then either starts a move-point feedback,
 * when that flag is set, or selects whatever feature lies under the click. OnMouseUp stops the
 * feedback, writes the new shape inside an edit operation and raises the geometry-changed event.
 * The selected feature, the drag flag and the feedback object are shared across all handlers, and
 * edits are refused while the layer's edit type is Normal or LayerNull.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using System.Reflection;
using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.SubSystemManager;
using Point = System.Drawing.Point;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// Map tool for moving point features, built on the editor tool base, whose menu, map, view and
    /// editor bus fields it uses throughout.
    /// </summary>
    public class MapEditPoint :EditorCmdToolBase
    {
        /// <summary>
        /// Set in CreateMore and handed to each new feedback in OnMouseDown, so CreateMore must run
        /// before any drag starts.
        /// </summary>
        private IScreenDisplay m_pScrD = null;
        /// <summary>
        /// Non-null only from the start of a drag until the mouse-up that stores it, or until a
        /// property-panel edit clears it. OnMouseMove treats a non-null value with the left button
        /// down as a drag in progress.
        /// </summary>
        private IDisplayFeedback m_pDispFeed = null;
        /// <summary>
        /// The feature currently selected for editing, or null when nothing is selected. The
        /// delete, zoom, drag and property-edit paths all read it.
        /// </summary>
        private IFeature m_pFeature = null;
        /// <summary>
        /// Set by OnMouseMove when the pointer is within tolerance of the selected feature.
        /// OnMouseDown uses it to choose between dragging and selecting, and the right-click menu
        /// only opens while it is true.
        /// </summary>
        private Boolean m_IsCanMove = false;
        /// <summary>
        /// Cursor handle stored as an int and returned by Cursor. It switches between the normal
        /// icon and the move icon.
        /// </summary>
        private int m_MouseCursor;
        /// <summary>
        /// Screen position of the last mouse-up, used as the anchor for the context menu.
        /// </summary>
        private Point m_MDPoint;
        private ToolStripItem mnuDeleteFeature = null;//删除当前选择图元   
        private ToolStripItem mnuZoomToCurFeature = null;//缩放到当前图元
        public MapEditPoint()
        {
            // Limits this tool to point feature layers.
            this.m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POINT;
        }
        /// <summary>
        /// Each call appends a separator and two items to the shared right-button menu and sets the
        /// help text on every registered help panel.
        /// </summary>
        public override void CreateMore()
        {
            // 初始化显示设备接口
            this.m_pScrD = this.m_pActiveView.ScreenDisplay;
            //设置提示文本可见
            foreach (IEditorHelpUI ieditorUI in this.CurEditorBus.EditorHelpUIList)
            {
                // 设置编辑窗口操作提示
                ieditorUI.OperateResultMsg = "操作提示:在矿图上单击要修改的图元,选中后可对其进行拖拉操作,修改其位置";
            }
            //添加右键菜单
            ToolStripItem tsep = new ToolStripSeparator();
            this.m_RightButton.Items.Add(tsep);
            mnuDeleteFeature = new ToolStripButton("删除图元");
            mnuDeleteFeature.Name = "mnuDeleteFeature";
            mnuDeleteFeature.Click += new EventHandler(muDelFeature_Click);
            this.m_RightButton.Items.Add(mnuDeleteFeature);
            mnuZoomToCurFeature = new ToolStripButton("缩放到当前图元");
            mnuZoomToCurFeature.Name = "mnuZoomToCurFeature";
            mnuZoomToCurFeature.Click += new EventHandler(mnuZoomToCurFeature_Click);
            this.m_RightButton.Items.Add(mnuZoomToCurFeature);
            // Starts with the normal cursor until the pointer comes near a selected feature.
            this.m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();//用类的方法，资源的字段是静态变量。
        }
        public override int Cursor
        {
            get { return this.m_MouseCursor; }
        }
        public override System.Drawing.Bitmap GetBitmap
        {
            get { return IXVOTEC.TELVOZO.EditorCommandLib.ResToolbarBmp.编辑点; }
        }
        public override int CmdIndex
        {
            get { return 2; }
        }
        public override string Caption
        {
            get { return "编辑点"; }
        }
        public override string ClassName
        {
            get { return "MapEditPoint"; }
        }
        public override bool IsFlowSeparator
        {
            get
            {
                return true;
            }
        }

        protected override void DoMore()
        {
            base.DoMore();
            // Normal and LayerNull turn the delete item off. Any other value leaves its Enabled
            // state unchanged here; OnMouseUp sets it again before the menu is shown.
            switch (this.m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    this.mnuDeleteFeature.Enabled = false;
                    break;
            }

        }


        #region 事件
        public override event EditedFeatureChangedDele OnEditedFeatureChanged;
        public override event DeleteFeatureDele OnFeatureDeleted;

        public override event ModifyGeometryDele OnEditEntityModifyGeometry;

        #endregion

        #region 菜单响应

        /// <summary>
        /// Deletes the selected feature inside an edit operation, then resets selection, drag state
        /// and cursor.
        /// </summary>
        void muDelFeature_Click(object sender, EventArgs e)
        {
            if (this.m_pFeature != null)
            {
                // The envelope is taken before the delete so the refresh still covers the spot
                // where the point was drawn.
                IEnvelope pEnv = this.m_pFeature.Shape.Envelope;
                IFeatureLayer pFeatureLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatureLayer as IGeoFeatureLayer, this.m_pMap);
                // With asRatio false the growth is additive on each side, so half the size per
                // side adds the full expand size in total. For example, a point's empty envelope
                // with a size of 10 becomes a 10 by 10 box centred on the point.
                pEnv.Expand(dExpandSize / 2, dExpandSize / 2, false);
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                this.m_pFeature.Delete();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                // Handlers receive the deleted feature object before the field is cleared.
                if (this.OnFeatureDeleted != null) this.OnFeatureDeleted(this.m_pFeature);
                this.m_IsCanMove = false;
                this.m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                this.m_pFeature = null;
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnv);
            }
        }

        void mnuZoomToCurFeature_Click(object sender, EventArgs e)
        {
            if (this.m_pFeature == null) return;
            // Adds a tenth of the current view size on each side. For example, with a view 1000
            // units wide and a point of zero width, the new extent is 200 units wide around the
            // point, which zooms in five times.
            double widthExpand = this.m_pActiveView.Extent.Width / 10;
            double heightExpand = this.m_pActiveView.Extent.Height / 10;
            IEnvelope pEnvelope = m_pFeature.Extent;
            pEnvelope.Expand(widthExpand, heightExpand, false);
            m_pActiveView.Extent = pEnvelope;
            m_pActiveView.Refresh();
        }
        #endregion

        #region 地图操作
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            try
            {
                // Right clicks do nothing on press; the context menu is handled in OnMouseUp.
                if (button == 2)//右键
                {
                    return;
                }
                // Editing is refused on Normal or LayerNull layers, with a message on the first
                // help panel and a message box.
                switch (this.m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    //如果图层编辑状态为仅修改坐标或者不允许编辑则不允许编辑该图层
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (this.m_CurEditorBus.EditorHelpUIList.Count > 0) this.m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能修改图元";
                        MessageBox.Show("当前图层不能修改图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);//产品名称没有的时候重写函数.
                        return;
                    default:
                        break;
                }

                //如果拖拉状态为真并且存在已选图元则获取要拖拉的图元
                if (m_IsCanMove && this.m_pFeature != null)
                {
                    // The snapped click location becomes the anchor for the move feedback.
                    IPoint pPoint = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                    GeometrySnapEventArgs snapResult = null;
                    if (this.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out snapResult))
                    {
                        pPoint = snapResult.HitPoint;
                    }
                    // ShapeCopy gives the feedback its own geometry, so the stored feature keeps
                    // its shape until OnMouseUp writes the result.
                    IPoint pDispPoint = (IPoint)(this.m_pFeature.ShapeCopy);
                    this.m_pDispFeed = new MovePointFeedback();
                    this.m_pDispFeed.Display = this.m_pScrD;
                    IMovePointFeedback pPointFeedback = (IMovePointFeedback)this.m_pDispFeed;
                    // From here OnMouseMove moves the rubber-band point while the left button is
                    // held.
                    pPointFeedback.Start(pDispPoint, pPoint);
                }
                else
                {
                    // Selection branch: runs when no drag was armed.
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IPoint pMapPoint = null;
                    IFeatureLayer pFeatureLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double dExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatureLayer as IGeoFeatureLayer, this.m_pMap);
                    pMapPoint = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                    // Pick tolerance is 1/200 of the view width. For example, a view 1000 map
                    // units wide gives a tolerance of 5 units.
                    double dSearchTollerance = this.m_pActiveView.Extent.Width / 200;
                    // A null result means nothing was picked near the click.
                    IFeature pFeature = frmFeatureSelection.SelectFeature(pFeatureLayer, pMapPoint, dSearchTollerance, this.m_pActiveView);
                    if (pFeature != null)
                    {
                        // The old selection is cleared and redrawn first so its highlight is
                        // erased before the new one is drawn.
                        if (this.m_pFeature != null)//若已选择有图元则清空,重新绘制刷新视图
                        {
                            pEnvelope = this.m_pFeature.Shape.Envelope;
                            pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                            this.m_pMap.ClearSelection();
                            this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                        }
                        this.m_pMap.ClearSelection();
                        this.m_pMap.SelectFeature(pFeatureLayer, pFeature);
                        pEnvelope = pFeature.Shape.Envelope;
                        pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                        this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                        // Fired before the field is updated, so handlers get the new feature and
                        // the previous one (possibly null).
                        if (this.OnEditedFeatureChanged != null) this.OnEditedFeatureChanged(pFeature, this.m_pFeature);
                        this.m_pFeature = pFeature;
                        //修改鼠标样式
                        OnMouseMove(button, shift, x, y);
                        return;
                    }
                    else if (this.m_pFeature != null)
                    {
                        // Clicking empty space while something is selected drops the selection and
                        // clears its highlight.
                        pEnvelope = this.m_pFeature.Shape.Envelope;
                        pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                        this.m_pFeature = null;
                        this.m_pMap.ClearSelection();
                        this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the tool stays active.
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            // Snapping is applied on every move, so both the feedback position and the nearness
            // test use the snapped point.
            IPoint pPoint = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
            GeometrySnapEventArgs snapResult = null;
            if (this.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out snapResult))
            {
                pPoint = snapResult.HitPoint;
            }
            //判断
            switch (this.m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                //如果拖动状态不等于可拖动或者不允许编辑则不允许编辑该图层
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    if (this.m_CurEditorBus.EditorHelpUIList.Count > 0) this.m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前编辑图层不允许修改图元";
                    break;
                default:
                    // With nothing selected, or a feature the edit control rejects, the cursor and
                    // drag flag are left as they are.
                    if (this.m_pFeature == null || !this.m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(this.m_pFeature))
                    {
                        return;
                    }
                    // Only a held left button (button 1) moves the feedback; otherwise the pointer
                    // is only tested for nearness.
                    if (this.m_pDispFeed != null && (button == 1))
                    {
                        this.m_pDispFeed.MoveTo(pPoint);
                    }
                    //如果鼠标附近存在图元则将拖拉控制状态设置为真,修改鼠标状态
                    else if (this.IsNearToFeature(pPoint, this.m_pFeature, this.m_pActiveView))
                    {
                        // Near the feature: shows the move cursor and arms a drag for the next
                        // press.
                        this.m_MouseCursor = ResIco.cui_allMove.Handle.ToInt32();
                        this.m_IsCanMove = true;
                    }
                    else
                    {
                        this.m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                        this.m_IsCanMove = false;
                    }
                    break;
            }
        }

        public override void OnMouseUp (int button, int shift, int x, int y)
        {
            try
            {
                // This is null when no drag was started, so the store block below is skipped. The
                // position is recorded on every release.
                IMovePointFeedback pPointFeed = (IMovePointFeedback)this.m_pDispFeed;
                this.m_MDPoint = new Point(x, y);
                //画点
                if (pPointFeed != null && (button == 1))
                {
                    // Stop ends the rubber band and returns the final point.
                    IPoint pPoint = pPointFeed.Stop();
                    if (pPoint != null)
                    {
                        IEnvelope pEnvelope = new EnvelopeClass();
                        IFeatureLayer pFeatureLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                        double dExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatureLayer as IGeoFeatureLayer, this.m_pMap);
                        // The old location is refreshed before the shape changes, so the old
                        // drawing is erased; the new location is refreshed further down.
                        pEnvelope = this.m_pFeature.Shape.Envelope;
                        pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                        this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                        // The new shape is assigned first, and only the Store call sits inside the
                        // edit operation.
                        this.m_pFeature.Shape = pPoint;
                        this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        this.m_pFeature.Store();
                        this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                        pPointFeed = null;
                        // Clearing the feedback stops OnMouseMove from treating later moves as a
                        // drag.
                        this.m_pDispFeed = null;

                        //刷新视图
                        this.m_pMap.ClearSelection();
                        // Reselects the moved feature so its highlight follows it to the new
                        // place.
                        this.m_pMap.SelectFeature(pFeatureLayer, this.m_pFeature);
                        pEnvelope = this.m_pFeature.Shape.Envelope;
                        pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                        this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                        // Handlers receive the feature and the dropped point.
                        if (this.OnEditEntityModifyGeometry != null) this.OnEditEntityModifyGeometry(this.m_pFeature, pPoint);
                    }
                }
                //如果拖拉状态为真则弹出菜单框
                if (button == 2)
                {
                    // The menu only opens when the right button is released near the selected
                    // feature; elsewhere a right click does nothing.
                    if (this.m_IsCanMove)
                    {
                        this.m_IsCanMove = false;
                        this.m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                        // Delete is offered only for edit types other than Normal and LayerNull.
                        if (this.m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal
                            || this.m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull)
                            this.mnuDeleteFeature.Enabled = false;
                        else this.mnuDeleteFeature.Enabled = true;
                        this.m_RightButton.Show(this.m_pMapControl, m_MDPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        public override void OnKeyDown(int keyCode, int shift)
        {
            // The Delete key follows the same delete path as the menu item, including the event
            // and the refresh.
            if (keyCode == (int)Keys.Delete)
            {
                if (this.m_pFeature != null)
                {
                    IEnvelope pEnvelope = new EnvelopeClass();
                    IFeatureLayer pFeatureLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double dExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatureLayer as IGeoFeatureLayer, this.m_pMap);
                    pEnvelope = this.m_pFeature.Shape.Envelope;
                    pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                    this.m_pFeature.Delete();
                    this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                    if (this.OnFeatureDeleted != null) this.OnFeatureDeleted(this.m_pFeature);
                    this.m_IsCanMove = false;
                    this.m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                    this.m_pFeature = null;
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                }
            }
        }

        /// <summary>
        /// 判断点是否靠近图元
        /// </summary>
        /// <returns></returns>
        private bool IsNearToFeature(IPoint pPoint, IFeature pFeature, IActiveView pActiveView)
        {
            // Casting the shape to IPoint assumes a point feature. The tolerance, 1/200 of the
            // view width, is the same one used for picking.
            IPoint pJudgePoint = (IPoint)pFeature.ShapeCopy;
            //如果距离小于视图宽度的1/200
            if (TwoPointDistance(pPoint, pJudgePoint) < pActiveView.Extent.Width / 200)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns 0 for null or empty points and for identical coordinates, so IsNearToFeature
        /// counts those cases as near.
        /// </summary>
        private double TwoPointDistance(IPoint InPoint1, IPoint InPoint2)
        {
            if ((InPoint1 == null))
            {
                return 0;
            }
            if ((InPoint2 == null))
            {
                return 0;
            }
            if ((InPoint1.IsEmpty))
            {
                return 0;
            }
            if ((InPoint2.IsEmpty))
            {
                return 0;
            }
            if (InPoint1.X == InPoint2.X && InPoint1.Y == InPoint2.Y)
            {
                return 0;
            }
            // The distance is the length of a two-vertex polyline. For example, points (0,0) and
            // (3,4) give a length of 5.
            IPointCollection pPointCollection;
            pPointCollection = new PolylineClass();
            object missing = Missing.Value;
            pPointCollection.AddPoint(InPoint1, ref missing, ref missing);
            pPointCollection.AddPoint(InPoint2, ref missing, ref missing);
            IPolyline polyline = pPointCollection as IPolyline;
            return polyline.Length;
}


        #endregion

        #region IGeoPropEditUIControl

        /// <summary>
        /// Writes a point typed into the property editor straight to the selected feature.
        /// m_pFeature must be non-null here, because its envelope is read without a check.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropModifyVertxNode(IPoint pNewPoint, int VertexIndex)
        {
            if (pNewPoint != null)
            {
                IFeatureClass pFeatureClass = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer.FeatureClass;
                IEnvelope pEnvelope = this.m_pFeature.Shape.Envelope;                
    
                IFeatureLayer pFeatureLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double dExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatureLayer as IGeoFeatureLayer, this.m_pMap);
                pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);//偏移

                // Looks up the geometry definition of the shape field. For a Z-enabled class the
                // new point is marked Z-aware before it is assigned.
                IField pGeoField = pFeatureClass.Fields.get_Field(pFeatureClass.Fields.FindField(pFeatureClass.ShapeFieldName));
                IGeometryDef pGeometryDef = pGeoField.GeometryDef;
                if (pGeometryDef.HasZ)
                {
                    IZAware pZCoord = pNewPoint as IZAware;
                    pZCoord.ZAware = true;
                }
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                this.m_pFeature.Shape = pNewPoint;//坐标变换
                this.m_pFeature.Store();
                this.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                // Clears any feedback so a drag left over from the mouse does not keep drawing
                // after this edit.
                this.m_pDispFeed = null;//拖拉结束不绘制

                // Refreshes around the new position so the selection highlight is drawn where the
                // point now is.
                pEnvelope = pNewPoint.Envelope;
                pEnvelope.Expand(dExpandSize / 2, dExpandSize / 2, false);
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);//偏移
            }
        }
        #endregion
    }
}
