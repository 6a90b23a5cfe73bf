/*
 * A map tool for point layers. A left click either creates a new point feature at the snapped
 * click location or, when the cursor is resting near the current feature, starts dragging that
 * feature. OnMouseMove makes that choice ahead of time by setting m_IsCanMove from the distance
 * between the cursor and m_pFeature. OnMouseDown then starts a MovePointFeedback drag or creates
 * and selects a feature, and OnMouseUp ends the drag, stores the moved shape and repaints the old
 * and new areas. The right-click menu, the Delete key and the geometry-property callback also act
 * on m_pFeature, and each wraps its store or delete in one workspace edit operation.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;


using IXVOTEC.TELVOZO.SubSystemManager;
using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.EditorCommandLib;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    public class MapDrawPoint : EditorCmdToolBase
    {
        /// <summary>
        /// Screen display cached by CreateMore. Each new MovePointFeedback draws on it, so
        /// CreateMore must have run before a drag can start.
        /// </summary>
        IScreenDisplay m_pScrD;
        /// <summary>
        /// Non-null only from a drag start in OnMouseDown until OnMouseUp or the property callback
        /// clears it. While it exists, OnMouseMove passes left-button moves to it.
        /// </summary>
        IDisplayFeedback m_pDispFeed;
        /// <summary>
        /// Set by OnMouseMove while the cursor is within the hover threshold of m_pFeature. It
        /// turns the next left click into a drag instead of a creation, and it also decides whether
        /// right-click shows the menu.
        /// </summary>
        bool m_IsCanMove;
        /// <summary>
        /// Win32 cursor handle returned by Cursor. It switches between the draw, move and normal
        /// icons as the hover state changes.
        /// </summary>
        int m_MouseCursor;
        /// <summary>
        /// Feature this tool acts on: the point it last created, or null after a delete.
        /// </summary>
        IFeature m_pFeature;
        /// <summary>
        /// Screen position of the last mouse-up, used as the anchor point for the right-click menu.
        /// </summary>
        System.Drawing.Point m_MDPoint;

        /// <summary>
        /// Limits the tool to point feature layers through the base class's supported-layer
        /// setting.
        /// </summary>
        public MapDrawPoint()
            : base()
        {
            //支持编辑的图层类型
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POINT;
        }

        #region event

        /// <summary>
        /// Raised after a new feature is created and stored, with the feature and null.
        /// </summary>
        public override event EditedFeatureChangedDele OnEditedFeatureChanged;

        /// <summary>
        /// Raised by both the menu delete and the Delete key, after the delete operation has been
        /// closed.
        /// </summary>
        public override event DeleteFeatureDele OnFeatureDeleted;

        /// <summary>
        /// Raised only when a drag finishes and is stored, with the feature and its new point. The
        /// property-editor callback does not raise it.
        /// </summary>
        public override event ModifyGeometryDele OnEditEntityModifyGeometry;

        public override event CreateFeatureDele OnFeatureCreated;

        #endregion

        /// <summary>
        /// Both menu items stay null until CreateMore builds them, so DoMore and OnMouseUp depend
        /// on CreateMore having run first.
        /// </summary>
        ToolStripItem mnuDeleteFeature = null;
        ToolStripItem mnuZoomToCurFeature = null;

        /// <summary>
        /// 初试化菜单
        /// </summary>
        public override void CreateMore()
        {
            //初试化右键菜单
            m_pScrD = m_pActiveView.ScreenDisplay;
            //准备操作分析结果信息栏
            foreach (IEditorHelpUI pEditorHelpUI in this.CurEditorBus.EditorHelpUIList)
            {
                // The same hint text is set on every registered help panel.
                pEditorHelpUI.OperateResultMsg = "操作提示:在矿图上单击要修改的图元,选中后可对其进行拖拉操作,修改其位置";
            }
            // The separator divides this tool's two items from the items the menu already holds.
            ToolStripItem mnuSeparator = new ToolStripSeparator();
            m_RightButton.Items.Add(mnuSeparator);
            mnuDeleteFeature = new ToolStripButton("删除图元");
            mnuDeleteFeature.Name = "mnuDeleteFeature";
            mnuDeleteFeature.Click += new EventHandler(muDelFeature_Click);
            m_RightButton.Items.Add(mnuDeleteFeature);
            mnuZoomToCurFeature = new ToolStripButton("缩放到当前图元");
            mnuZoomToCurFeature.Name = "mnuZoomToCurFeature";
            mnuZoomToCurFeature.Click += new EventHandler(mnuZoomToCurFeature_Click);
            m_RightButton.Items.Add(mnuZoomToCurFeature);
            // Starts with the draw cursor, because no feature has been picked yet.
            m_MouseCursor = ResIco.newico.Handle.ToInt32();
        }

        public override int Cursor
        {
            get { return m_MouseCursor; }
        }

        /// <summary>
        ///工具条控件上要显示的 Bitmap
        /// </summary>
        public override System.Drawing.Bitmap GetBitmap
        {
            get { return ResToolbarBmp.绘制点; }
        }

        /// <summary>
        /// 命令在弹出菜单或工具条中的序号
        /// </summary>
        public override int CmdIndex
        {
            get { return 1; }
        }
        /// <summary>
        /// 工具提示文本
        /// </summary>
        public override string Caption
        {
            get { return "绘制点"; }
        }

        public override string ClassName
        {
            get { return "MapDrawPoint"; }
        }

        public override bool IsFlowSeparator
        {
            get { return true; }
        }

        /// <summary>
        /// When the layer cannot be edited, the delete item is disabled. Editable layers leave it
        /// unchanged here, and OnMouseUp enables it just before the menu opens.
        /// </summary>
        protected override void DoMore()
        {
            base.DoMore();
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    mnuDeleteFeature.Enabled = false;
                    break;
            }

        }
        /// <summary>
        /// Deletes m_pFeature inside one edit operation. It captures the envelope first so the
        /// repaint covers the spot the point occupied. For example, with ExpandSize 4 the zero-size
        /// point envelope grows by 2 on each side, giving a 4 by 4 area.
        /// </summary>
        private void muDelFeature_Click(object sender, EventArgs e)
        {
            if (m_pFeature != null)
            {
                IEnvelope pEnvelope = m_pFeature.Shape.Envelope;
                IFeatureLayer pFeatLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double ExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);

                //开始编辑编辑状态
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                #region 删除要素
                m_pFeature.Delete();
                #endregion
                //停止编辑状态
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                //激发事件
                if (OnFeatureDeleted != null) OnFeatureDeleted(m_pFeature);

                //恢复初始化状态
                m_IsCanMove = false;
                // Returns to the normal cursor and clears the drag flag, so a click does not try
                // to drag a feature that no longer exists.
                m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                m_pFeature = null;
                // Clearing the selection stops the deleted point from being drawn as selected
                // during the partial refresh.
                m_pMap.ClearSelection();
                //显示任一选择集
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
            }
        }
        /// <summary>
        /// Centres the view on the current point with a margin taken from the current view size.
        /// Nothing happens if no feature is held.
        /// </summary>
        private void mnuZoomToCurFeature_Click(object sender, EventArgs e)
        {
            if (m_pFeature == null)
                return;
            //扩大20%
            double ExpandWidth = m_pActiveView.Extent.Width / 10;
            // Example: a view 1000 units wide gives 100 units, added on each side. A point's empty
            // envelope becomes 200 wide, which zooms in fivefold.
            double ExpandHeight = m_pActiveView.Extent.Height / 10;
            IEnvelope pEnvelope = m_pFeature.Extent;
            pEnvelope.Expand(ExpandWidth, ExpandHeight, false);
            // Assigning the extent moves the view, and Refresh then redraws the whole view instead
            // of a partial area.
            m_pActiveView.Extent = pEnvelope;
            m_pActiveView.Refresh();
        }

        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            try
            {
                // Right-button presses do nothing here; the context menu is handled on mouse-up.
                if (button == 2) return;//鼠标右键

                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                //捕捉
                GeometrySnapEventArgs pSnap = null;
                // When a snap agent hits, the snapped location replaces the raw click point.
                if (this.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnap))
                    pPoint = pSnap.HitPoint;

                // A point whose Z is undefined gets 0, so later code always sees a number.
                if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (this.m_CurEditorBus.EditorHelpUIList.Count > 0)
                            this.m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";
                        // Warns the user and leaves without creating anything, because the current
                        // layer cannot take new features.
                        MessageBox.Show("当前图层不能新建图元!", Application.ProductName,
                         MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;

                    case LayerEditType.LayerEditable:
                    default:
                        // Drag path, reached only after OnMouseMove has found the cursor near the
                        // current feature.
                        if (m_IsCanMove && m_pFeature != null)//原有图元的编辑操作
                        {
                            // ShapeCopy lets the feedback work on a copy. The stored shape stays
                            // unchanged until OnMouseUp assigns the final point.
                            IPoint pPrePoint = (IPoint)m_pFeature.ShapeCopy;
                            m_pDispFeed = new MovePointFeedback();
                            m_pDispFeed.Display = m_pScrD;
                            IMovePointFeedback pVtxFeed = (IMovePointFeedback)m_pDispFeed;
                            // Begins the rubber-band drag from the feature's point, anchored at
                            // the clicked location.
                            pVtxFeed.Start(pPrePoint, pPoint);
                        }
                        else //增加图形操作
                        {

                            // Creation path: builds, fills and stores a new feature inside one
                            // edit operation.
                            this.m_CurEditedShape = pPoint;
                            //创建图元
                            IFeatureLayer pFeatLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;//取得当前编辑层
                            //开启编辑事件
                            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();

                            IFeature pFeature = pFeatLayer.FeatureClass.CreateFeature();
                            // Default attribute values are set before the shape is assigned and
                            // before Store.
                            CommonUtil.SetFeatureDefaultValue(pFeature);
                            IZAware pZAware = pPoint as IZAware;
                            pZAware.ZAware = true;
                            // Z is set to 0 on every new point, including a snapped point that had
                            // a Z value.
                            pPoint.Z = 0;
                            pFeature.Shape = pPoint;
                            #region 保存图元
                            m_CurEditedFeature = pFeature;
                            pFeature.Store();
                            #endregion
                            //刷新选择集
                            IEnvelope pEnvelope = new EnvelopeClass();
                            double ExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                            // If an earlier point is still selected, its selection is cleared and
                            // its area repainted before the new feature is selected.
                            if (m_pFeature != null)
                            {
                                pEnvelope.Union(m_pFeature.Shape.Envelope);
                                m_pMap.ClearSelection();
                                pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);
                                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                            }
                            // The new feature becomes the target of later drags, deletes and menu
                            // actions.
                            m_pFeature = pFeature;
                            m_pMap.SelectFeature(pFeatLayer, pFeature);
                            //停止编辑事件
                            base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                            if (OnFeatureCreated != null)
                            {
                                OnFeatureCreated(pFeature);
                            }
                            // The second argument is null on creation.
                            if (OnEditedFeatureChanged != null) OnEditedFeatureChanged(pFeature, null);
                            //刷新

                            pEnvelope = new EnvelopeClass();
                            // A fresh envelope is used here so the final repaint covers only the
                            // new point, not the earlier feature's area.
                            pEnvelope.Union(pFeature.Shape.Envelope);
                            pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);
                            //显示任一选择集
                            m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);

                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown.
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        /// <summary>
        /// Switches between the drag-forwarding state and the hover state. It only acts when a
        /// feature is held and the edit control accepts that feature.
        /// </summary>
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
            //捕捉
            GeometrySnapEventArgs pSnap = null;
            if (this.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnap))
                pPoint = pSnap.HitPoint;

            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    break;
                case LayerEditType.LayerEditable:
                default:
                    // With no held feature, or one the edit control rejects, the cursor and
                    // m_IsCanMove keep their current values.
                    if (m_pFeature == null || !m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_pFeature))
                    { break; }

                    // Button 1 is the left button. A drag is under way only while the feedback
                    // exists.
                    if (m_pDispFeed != null && button == 1)//左键
                    {
                        // The drag follows the raw, unsnapped mouse position, while the hover test
                        // below uses the snapped point.
                        IPoint pNewPoint = m_pScrD.DisplayTransformation.ToMapPoint(x, y);
                        m_pDispFeed.MoveTo(pNewPoint);
                    }
                    else if (IsNearToFeature(pPoint, m_pFeature, m_pActiveView))
                    {
                        // The move cursor together with the flag tells OnMouseDown to drag instead
                        // of create.
                        m_MouseCursor = ResIco.cui_allMove.Handle.ToInt32();
                        m_IsCanMove = true;
                    }
                    else
                    {
                        m_MouseCursor = ResIco.newico.Handle.ToInt32();
                        m_IsCanMove = false;
                    }
                    break;
            }

        }

        /// <summary>
        /// On a left release it finishes a drag. On a right release it opens the context menu only
        /// when the cursor is near the feature.
        /// </summary>
        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            try
            {
                // With no drag in progress this cast yields null, so the move branch is skipped.
                IMovePointFeedback pFeedBack = (IMovePointFeedback)m_pDispFeed;
                m_MDPoint = new System.Drawing.Point(x, y);
                //图形移动操作
                if (pFeedBack != null && button == 1)
                {
                    // Stop ends the rubber band and returns the final point, or null if there is
                    // none.
                    IPoint pNewPoint = pFeedBack.Stop();
                    if (pNewPoint != null)
                    {
                        //清空任一选择集
                        IEnvelope pEnvelope = new EnvelopeClass();
                        IFeatureLayer pFeatLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                        double ExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                        // The old position's selection is cleared and repainted before the shape
                        // changes, so no stale highlight remains.
                        if (m_pFeature != null)
                        {
                            pEnvelope.Union(m_pFeature.Shape.Envelope);
                            pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);
                            m_pMap.ClearSelection();

                            m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                        }
                        //刷新
                        m_pFeature.Shape = pNewPoint;
                        //开启编辑状态
                        base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        //保存修改
                        m_pFeature.Store();
                        //停止编辑状态
                        base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                        pFeedBack = null;
                        // Clearing the feedback ends the drag, so later mouse moves go back to
                        // hover testing.
                        m_pDispFeed = null;
                        //重新选择图元
                        m_pMap.SelectFeature(pFeatLayer, m_pFeature);
                        //最后刷新
                        pEnvelope = m_pFeature.Shape.Envelope;
                        pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);
                        //显示任一选择集
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                        // Raised after the new shape has been stored and repainted.
                        if (OnEditEntityModifyGeometry != null) OnEditEntityModifyGeometry(m_pFeature, pNewPoint);
                    }
                }
                //右键菜单操作
                if (button == 2)
                {
                    // The menu appears only while the cursor is near the feature. The flag and
                    // cursor are reset so the first click after the menu does not start a drag
                    // before a mouse move sets them again.
                    if (m_IsCanMove)
                    {
                        m_IsCanMove = false;
                        m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                        if (m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.Normal
                            || m_LayerCanBeEditedControl.LayerEditTypeValue == LayerEditType.LayerNull)
                            this.mnuDeleteFeature.Enabled = false;
                        else
                            this.mnuDeleteFeature.Enabled = true;
                        // Shown at the screen point saved at the top of this method.
                        m_RightButton.Show(m_pMapControl, m_MDPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        /// <summary>
        /// The Delete key repeats the menu delete. It also removes every element in the view's
        /// graphics container before deleting.
        /// </summary>
        public override void OnKeyDown(int keyCode, int shift)
        {
            if (keyCode == (int)System.Windows.Forms.Keys.Delete)//删除图形
            {
                if (m_pFeature != null)
                {
                    IEnvelope pEnvelope = m_pFeature.Shape.Envelope;
                    IFeatureLayer pFeatLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                    double ExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                    pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);
                    m_pActiveView.GraphicsContainer.DeleteAllElements();

                    //开始编辑编辑状态
                    base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();

                    //删除图元
                    m_pFeature.Delete();

                    //停止编辑状态
                    base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                    //激发事件
                    if (OnFeatureDeleted != null) OnFeatureDeleted(m_pFeature);

                    //恢复初始化状态
                    m_IsCanMove = false;
                    m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
                    m_pFeature = null;
                    m_pMap.ClearSelection();
                    //显示任一选择集
                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection, null, pEnvelope);
                }
            }
        }
        /// <summary>
        /// Example: with a view 1000 units wide the threshold is 5 map units. Because the
        /// measurement is in map units, the threshold stays a constant share of the screen at any
        /// zoom.
        /// </summary>
        private bool IsNearToFeature(IPoint pPoint, IFeature pFeature, IActiveView pActiveView)
        {
            IPoint pJudgePoint = (IPoint)pFeature.ShapeCopy;
            if (TwoPointDistance(pPoint, pJudgePoint) < pActiveView.Extent.Width / 200)
                return true;
            return false;

        }
        /// <summary>
        /// Returns 0 for a null point, an empty point or identical coordinates, and IsNearToFeature
        /// treats 0 as near. Otherwise it returns the length of a two-vertex polyline, which is the
        /// straight-line distance in map units.
        /// </summary>
        private double TwoPointDistance(IPoint InPoint1, IPoint InPoint2)
        {
            if (InPoint1 == null)
            {
                return 0;
            }
            if (InPoint2 == null)
            {
                return 0;
            }
            if (InPoint1.IsEmpty)
            {
                return 0;
            }
            if (InPoint2.IsEmpty)
            {
                return 0;
            }
            if (InPoint1.X == InPoint2.X && InPoint1.Y == InPoint2.Y)
            {
                return 0;
            }
            else
            {
                IPointCollection pPointCollection = new PolylineClass();
                // Missing.Value fills the optional before/after arguments, so each point is
                // appended at the end.
                object Missing = System.Reflection.Missing.Value;

                pPointCollection.AddPoint(InPoint1, ref Missing, ref Missing);
                pPointCollection.AddPoint(InPoint2, ref Missing, ref Missing);

                IPolyline pLine = pPointCollection as IPolyline;

                return pLine.Length;
            }
        }
        /// <summary>
        /// Handles a coordinate typed into the geometry-property editor. It repaints the old area,
        /// stores the point as the feature's shape, then repaints the new area.
        /// </summary>
        public override void CurGeoPropEditUI_OnGeoPropModifyVertxNode(IPoint pNewPoint, int VertexIndex)
        {
            if (pNewPoint != null)
            {
                IFeatureClass pFeatCls = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer.FeatureClass;
                // The shape field's geometry definition shows whether the feature class stores Z
                // values.
                IField pField = pFeatCls.Fields.get_Field(pFeatCls.Fields.FindField(pFeatCls.ShapeFieldName));
                IGeometryDef pGeometryDef = pField.GeometryDef;

                // The incoming point is made Z-aware only when the class has Z. Z-less classes
                // keep the point as it arrives.
                if (pGeometryDef.HasZ)
                {
                    IZAware pZAware = pNewPoint as IZAware;
                    pZAware.ZAware = true;
                }

                //刷新选择集
                IEnvelope pEnvelope = m_pFeature.Shape.Envelope;
                IFeatureLayer pFeatLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double ExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                // The old position is repainted before the shape changes, using every draw phase,
                // so both the point symbol and its selection disappear.
                pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);

                //显示任一选择集
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewAll, null, pEnvelope);

                //刷新
                m_pFeature.Shape = pNewPoint;
                //开启编辑状态
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                //保存修改
                m_pFeature.Store();
                //停止编辑状态
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                // Any drag left pending is dropped, so a later mouse-up does not apply stale
                // feedback.
                m_pDispFeed = null;

                //最后刷新
                pEnvelope = pNewPoint.Envelope;
                // The new area is expanded by the same layer-based margin as the old one, half of
                // ExpandSize on each side.
                pEnvelope.Expand(ExpandSize / 2, ExpandSize / 2, false);
                //显示任一选择集
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewAll, null, pEnvelope);
            }
        }
    }
}
