/*
 * Lets the user sketch a Bezier curve on the map with mouse clicks and saves it as a new feature
 * in the polyline layer being edited. CreateMore caches the screen display and posts a usage hint,
 * and it must run before any mouse event because OnMouseDown and OnDblClick read that cached
 * display. Each click is snapped and added to a rubber-band feedback object, and mouse moves drag
 * its trailing point. A double click or Enter stops the feedback, flattens the curve to Z = 0,
 * stores it inside one edit operation, refreshes the area around it and raises OnFeatureCreated.
 * Escape discards the sketch.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// 绘制贝塞尔曲线
    /// </summary>
    public class MapDrawBezierCurve : EditorCmdToolBase
    {
        /// <summary>
        /// Cached in CreateMore. OnMouseDown converts click positions with it, and it is handed to
        /// the feedback so the sketch draws on the same display.
        /// </summary>
        private IScreenDisplay m_pScrD               = null;
        /// <summary>
        /// Null means no sketch is in progress. It is created on the first click and reset to null
        /// after finishing, cancelling or any failure, so the next click starts a fresh curve.
        /// </summary>
        private INewBezierCurveFeedback m_pNewBzCurveFeedback = null;


        /// <summary>
        /// Raised with the newly stored feature only after it has been saved and the map area
        /// redrawn.
        /// </summary>
        public override event CreateFeatureDele OnFeatureCreated;


        public MapDrawBezierCurve()
            : base()
        {
            // Limits the tool to polyline layers, which matches the polyline that the feedback's
            // Stop returns.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }

        public override void CreateMore()
        {
            m_pScrD = m_pActiveView.ScreenDisplay;

            foreach (IEditorHelpUI helpUI in CurEditorBus.EditorHelpUIList)
            {
                // The same hint goes to every registered help UI, not only the first.
                helpUI.OperateResultMsg = "操作提示:在矿图上单击鼠标绘制草图,最后双击鼠标左键确认并保存";
            }
        }

        public override int Cursor
        {
            get 
            {
                return ResIco.newico.Handle.ToInt32();
            }
        }

        public override Bitmap GetBitmap
        {
            get { return ResToolbarBmp.绘制贝塞尔曲线; }
        }

        public override string Caption
        {
            get { return "绘制贝塞尔曲线"; }
        }

        public override string ClassName
        {
            get { return "MapDrawBezierCurve"; }
        }

        public override int CmdIndex
        {
            get { return 4; }
        }

        public override bool IsFlowSeparator
        {
            get { return true; }
        }

        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            // The Normal and LayerNull edit types both refuse the click. Any other edit type falls
            // through and the point is used.
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    {
                        // Checked so that an empty help UI list does not throw before the warning
                        // box is shown.
                        if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                            m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";
                        MessageBox.Show("当前图层不能新建图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
            }

            IPoint pPoint = m_pScrD.DisplayTransformation.ToMapPoint(x, y);

            GeometrySnapEventArgs e = null;
            // On a snap hit the raw map point is replaced by the snapped hit point. Otherwise the
            // unsnapped point is kept.
            if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out e))
            {
                pPoint = e.HitPoint;
            }

            // A missing Z is set to 0 so that every vertex has a defined Z, matching the constant
            // Z the finished curve is given.
            if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

            // The first click creates the feedback and starts the curve at that point. Later
            // clicks add vertices to the same sketch.
            if (m_pNewBzCurveFeedback == null)
            {
                m_pNewBzCurveFeedback = new NewBezierCurveFeedback();
                m_pNewBzCurveFeedback.Display = m_pScrD;
                m_pNewBzCurveFeedback.Start(pPoint);
            }
            else
            {
                m_pNewBzCurveFeedback.AddPoint(pPoint);
            }
        }
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            // Moves before the first click do nothing, because there is no sketch to stretch yet.
            if (m_pNewBzCurveFeedback != null)
            {
                IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                GeometrySnapEventArgs e = null;
                // Uses the same snapping and NaN-Z handling as OnMouseDown, so the rubber band
                // shows where the next click would land.
                if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out e))
                {
                    pPoint = e.HitPoint;
                }

                if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                m_pNewBzCurveFeedback.MoveTo(pPoint);
            }
        }

        //双击结束贝塞尔曲线绘制
        public override void OnDblClick()
        {
            try
            {
                if (m_pNewBzCurveFeedback != null)
                {
                    // Stop ends the rubber band and returns the curve. A null or empty result
                    // stores nothing, but the feedback is still cleared further down.
                    IPolyline pPolyline = m_pNewBzCurveFeedback.Stop();
                    if (pPolyline != null && (!pPolyline.IsEmpty))
                    {
                        m_CurEditedShape = pPolyline;
                        IZAware pZAware = pPolyline as IZAware;
                        // The shape is made Z-aware and every vertex gets Z = 0 before storing,
                        // whatever the snapped Z values were.
                        pZAware.ZAware = true;
                        IZ pZ = pPolyline as IZ;
                        pZ.SetConstantZ(0);

                        //要素处理
                        IFeatureLayer pFtLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                        // Creating the feature, setting its defaults and calling Store are wrapped
                        // in one edit operation, so they form a single undoable step. The catch
                        // block aborts that operation if any of it throws.
                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                        IFeature pFt = pFtLayer.FeatureClass.CreateFeature();
                        pFt.Shape = pPolyline;
                        m_CurEditedFeature = pFt;
                        // Default attribute values are filled in before Store, so they are saved
                        // together with the shape.
                        CommonUtil.SetFeatureDefaultValue(pFt);
                        pFt.Store();
                        CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                        //刷新区
                        IEnvelope pRefreshEnv = new EnvelopeClass();
                        // The refresh box is the feature envelope grown by the larger of the
                        // layer's refresh margin and the vertex size. For example, a 0..10
                        // envelope with margins 2.5 and 1.0 is grown additively on each side to
                        // -2.5..12.5.
                        double refreshExpandSz = CommonUtil.GetLayerRefreshExpandSize(pFtLayer as IGeoFeatureLayer, m_pMap);
                        double vertexSz = CommonUtil.GetVertexMapSize(m_pMap);
                        pRefreshEnv.Union(pFt.Shape.Envelope);
                        if (refreshExpandSz > vertexSz)
                            pRefreshEnv.Expand(refreshExpandSz, refreshExpandSz, false);
                        else
                            pRefreshEnv.Expand(vertexSz, vertexSz, false);
                        // Only the geography phase inside that box is redrawn, rather than the
                        // whole view.
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pRefreshEnv);

                        if (OnFeatureCreated != null)
                        {
                            OnFeatureCreated(pFt);
                        }
                    }
                    this.m_pNewBzCurveFeedback = null;
                }
            }
            catch (Exception ex)
            {
                // Rolls back the pending edit operation, drops the sketch so the next click starts
                // over, and logs the error instead of rethrowing it.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                this.m_pNewBzCurveFeedback = null;
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        public override void OnKeyDown(int keyCode, int shift)
        {
            try
            {
                // Enter finishes the curve exactly as a double click does, through the same store,
                // refresh and event steps.
                if (keyCode == (int)Keys.Enter)
                {
                    if (m_pNewBzCurveFeedback != null)
                    {
                        IPolyline pPolyline = m_pNewBzCurveFeedback.Stop();
                        if (pPolyline != null && (!pPolyline.IsEmpty))
                        {
                            m_CurEditedShape = pPolyline;
                            IZAware pZAware = pPolyline as IZAware;
                            pZAware.ZAware = true;
                            IZ pZ = pPolyline as IZ;
                            pZ.SetConstantZ(0);

                            //要素处理
                            IFeatureLayer pFtLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                            IFeature pFt = pFtLayer.FeatureClass.CreateFeature();
                            pFt.Shape = pPolyline;
                            m_CurEditedFeature = pFt;
                            CommonUtil.SetFeatureDefaultValue(pFt);
                            pFt.Store();
                            CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                            //刷新区
                            IEnvelope pRefreshEnv = new EnvelopeClass();
                            double refreshExpandSz = CommonUtil.GetLayerRefreshExpandSize(pFtLayer as IGeoFeatureLayer, m_pMap);
                            double vertexSz = CommonUtil.GetVertexMapSize(m_pMap);
                            pRefreshEnv.Union(pFt.Shape.Envelope);
                            if (refreshExpandSz > vertexSz)
                                pRefreshEnv.Expand(refreshExpandSz, refreshExpandSz, false);
                            else
                                pRefreshEnv.Expand(vertexSz, vertexSz, false);
                            m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pRefreshEnv);

                            if (OnFeatureCreated != null)
                            {
                                OnFeatureCreated(pFt);
                            }
                        }
                        this.m_pNewBzCurveFeedback = null;
                    }
                }
                else if (keyCode == (int)Keys.Escape)
                {
                    if (m_pNewBzCurveFeedback != null)
                    {
                        // Escape ends the feedback and ignores the returned curve, so no feature
                        // is created.
                        m_pNewBzCurveFeedback.Stop();
                        this.m_pNewBzCurveFeedback = null;
                    }
                }
            }
            catch (Exception ex)
            {
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                this.m_pNewBzCurveFeedback = null;
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
                return;
            }
        }
    }
}
