/*
 * Implements an interactive "extend" edit for polylines. The first left click picks a target line
 * from any visible polyline layer, and the second picks a source line in the edited layer. The end
 * of the source nearest the click is projected as a ray to the edge of the layer's spatial
 * reference domain and intersected with the target. The nearest crossing is added to that end,
 * with a Z value read from the target's slope, and stored inside an edit operation. CreateMore
 * must run first, because it fills the domain bounds, the candidate layers and the ray array that
 * OnMouseDown uses. Whether m_TargetPLine is null tells which of the two clicks comes next, and
 * both the second click and Escape reset it.
 */
using System;
using System.Linq;
using IXVOTEC.TELVOZO.EditorFramework;
using System.Drawing;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.SubSystemManager;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using System.Windows.Forms;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    //描述：编辑“延伸”命令

    public class MapExtent : EditorCmdToolBase  //继承编辑命令工具基类
    {
        /// <summary>
        /// Filled from the spatial reference domain in CreateMore; QueryIntersect uses m_XMax or
        /// m_XMin as the x of the ray's far end, so the ray reaches any x the layer can store.
        /// </summary>
        private double m_XMax = -1, m_YMax = -1, m_XMin = -1, m_YMin = -1;    //当前视图范围
        private IFeatureLayer m_Layer;
        private IFeature m_TargetFeature;
        private IFeature m_SourceFeature;
        /// <summary>
        /// Visible polyline layers found in CreateMore; the target may come from any of them, while
        /// the source must come from m_Layer.
        /// </summary>
        private IArray m_pArrayLineLayer;
        /// <summary>
        /// Geometry of the target's highlight element; null means the next left click picks a
        /// target.
        /// </summary>
        private IPolyline m_TargetPLine;
        private IPolyline m_SourcePLine;
        /// <summary>
        /// Holds exactly two points filled by GetRayPnt: index 0 is the inner vertex and index 1 is
        /// the end vertex, so the ray points outward from the line.
        /// </summary>
        private IArray m_RayPointArr;
        /// <summary>
        /// True when the end to extend is the ToPoint; this chooses between appending and
        /// prepending the new vertex.
        /// </summary>
        private bool m_IsToPnt;

        public MapExtent()
        {
            // The tool is limited to layers holding polylines.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }

        public override void CreateMore()
        {
            // The edited layer is captured once here and later serves both for finding the source
            // feature and as the source of the domain bounds.
            m_Layer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            m_RayPointArr = new ESRI.ArcGIS.esriSystem.ArrayClass();
            foreach (IEditorHelpUI tem in m_CurEditorBus.EditorHelpUIList)
            {
                tem.OperateResultMsg = "操作提示:先选择要延伸到某位置的图元,再选择要延伸的图元";
            }

            ISpatialReference pSpatialReference = GetSpatialRef(m_Layer);
            // These bounds are used as the ray length, not as a visible extent.
            pSpatialReference.GetDomain(out m_XMin, out m_XMax, out m_YMin, out m_YMax);
            m_pArrayLineLayer = new ESRI.ArcGIS.esriSystem.ArrayClass();
            // Only layers that are visible at the moment the tool is created become candidates for
            // the target.
            for (int i = 0; i < m_pMap.LayerCount; i++)
            {
                if (m_pMap.get_Layer(i) is IFeatureLayer)
                {
                    IFeatureLayer pFeatureLayer = m_pMap.get_Layer(i) as IFeatureLayer;
                    if (pFeatureLayer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPolyline && pFeatureLayer.Visible == true)
                    {
                        m_pArrayLineLayer.Add(pFeatureLayer);
                    }
                }
            }
        }

        #region
        public override int Cursor
        {
            get
            {
                return ResIco.wsnormal.Handle.ToInt32();
            }
        }
        public override Bitmap GetBitmap
        {
            get { return ResToolbarBmp.延伸; }
        }
        public override string Caption
        {
            get { return "延伸"; }
        }
        public override int CmdIndex
        {
            get { return 14; }
        }
        public override string ClassName
        {
            get { return "MapExtent"; }
        }
        #endregion

        //鼠标移动
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            try
            {
                // Applies the same snapping and Z handling as OnMouseDown; any exception is
                // swallowed so mouse movement never interrupts the tool.
                ESRI.ArcGIS.Geometry.IPoint pPnt = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                GeometrySnapEventArgs snapResult = null;
                if (this.m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPnt, out snapResult) == true)
                {
                    pPnt = snapResult.HitPoint;
                }

                if (double.IsNaN(pPnt.Z)) pPnt.Z = 0;
                ((ESRI.ArcGIS.Geometry.IZAware)pPnt).ZAware = true;

            }
            catch (Exception ee)
            {
            }
        }

        //鼠标按下
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            try
            {
                // Only layers whose edit type is neither Normal nor LayerNull get past this check;
                // the others show a warning in the first help panel, if there is one, and in a
                // message box.
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                            m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能修改图元";
                        MessageBox.Show("当前图层不能修改图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    default:
                        break;
                }

                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.LayerEditable:
                        break;
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        MessageBox.Show("当前编辑图层不允许修改图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                }

                //用折线捕捉的思想,但这里使用的是点捕捉
                ESRI.ArcGIS.Geometry.IPoint pPnt = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                GeometrySnapEventArgs snapResult = null;

                // When the snap agent reports a hit, the raw mouse location is replaced by the
                // snapped point.
                if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPnt, out snapResult) == true)
                {
                    pPnt = snapResult.HitPoint;
                }

                // A NaN Z is replaced with 0 before the point is made Z aware, so later Z-aware
                // geometry gets a number.
                if (double.IsNaN(pPnt.Z)) pPnt.Z = 0;
                ((ESRI.ArcGIS.Geometry.IZAware)pPnt).ZAware = true;
                // Only the left button (1) acts; other buttons do nothing.
                if (button == 1)
                {
                    // The search tolerance is one two-hundredth of the view width; for example, a
                    // view 1000 map units wide gives a tolerance of 5 units.
                    double dblSensitivity = m_pActiveView.Extent.Width / 200;
                    IElement pElement = null;
                    if (m_TargetPLine == null)
                    {
                        // First step: the target is searched across all candidate layers, and its
                        // highlight geometry becomes m_TargetPLine, which moves the tool to the
                        // second step.
                        m_TargetFeature = CommonUtil.FindFeatureByLayerArray(dblSensitivity, m_pActiveView, pPnt, m_pArrayLineLayer);
                        pElement = CommonUtil.CreateFeatureElement(m_TargetFeature, pPnt, m_pActiveView, false);
                        m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, pElement, null);
                        m_TargetPLine = (IPolyline)pElement.Geometry;
                    }
                    else
                    {
                        // Second step: the source is searched only in m_Layer. When nothing is hit
                        // the method returns and the target stays chosen, so the user can click
                        // again.
                        m_SourceFeature = CommonUtil.FindFeatureByLayer(dblSensitivity, m_pActiveView, pPnt, m_Layer);
                        if (m_SourceFeature == null)
                        {
                            return;
                        }
                        pElement = CommonUtil.CreateFeatureElement(m_SourceFeature, pPnt, m_pActiveView, false);
                        m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, pElement, null);
                        // A source that the edit control rejects also returns before the reset, so
                        // the target and the highlights stay.
                        if (!m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_SourceFeature))
                        {
                            MessageBox.Show("此图元不能修改!", "系统提示", MessageBoxButtons.OK);//这里是“隐患排查目标”及“地质灾害潜在隐患”图层，不可以修改图元
                            return;
                        }

                        m_SourcePLine = (IPolyline)pElement.Geometry;
                        // Picks the source end nearest the click and fills m_RayPointArr and
                        // m_IsToPnt.
                        GetRayPnt(pPnt, m_SourcePLine);
                        IPoint pRayPoint = new PointClass();
                        pRayPoint = QueryIntersect(m_TargetPLine, (IPoint)m_RayPointArr.get_Element(0), (IPoint)m_RayPointArr.get_Element(1));
                        if (pRayPoint != null)
                        {
                            // The crossing takes its Z from the target's slope around it.
                            pRayPoint.Z = GetZValueByEleGrads(m_TargetPLine, pRayPoint);
                            IPointCollection lPtClt = (IPointCollection)m_SourcePLine;
                            if (m_IsToPnt)
                            {
                                // AddPoint takes a "before" index and then an "after" index; here
                                // "before" is Missing and "after" is the last index, so the point
                                // is appended and becomes the new ToPoint.
                                object index = lPtClt.PointCount - 1;
                                object beforeOrAfter = System.Reflection.Missing.Value;
                                lPtClt.AddPoint(pRayPoint, ref beforeOrAfter, ref index);
                            }
                            else
                            {
                                object index = System.Reflection.Missing.Value;
                                // Here "before" is 0, so the point is inserted ahead of vertex 0
                                // and becomes the new FromPoint.
                                object beforeOrAfter = 0;
                                lPtClt.AddPoint(pRayPoint, ref beforeOrAfter, ref index);
                            }
                            try
                            {
                                // The edited highlight geometry becomes the feature shape. Store
                                // runs inside an edit operation so a failure can be aborted, and
                                // the exception text is then shown.
                                m_SourceFeature.Shape = (IGeometry)lPtClt;
                                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                                m_SourceFeature.Store();
                                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                            }
                            catch (Exception er)
                            {
                                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                                MessageBox.Show(er.ToString());
                            }
                        }
                        else
                        {
                            MessageBox.Show("对不起，你选择的图元不相交，无法延伸，请重新选择！", "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Question);//线与线无交点，无法延伸
                        }
                        // All graphics are cleared. The source area is redrawn for both geography
                        // and graphics, since its shape may have changed, while the target area is
                        // redrawn for graphics only. Each envelope is grown by a margin that
                        // depends on the layer.
                        m_pActiveView.GraphicsContainer.DeleteAllElements();
                        IEnvelope pge = new EnvelopeClass();
                        IFeatureLayer pFeaLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                        double d = CommonUtil.GetLayerRefreshExpandSize(pFeaLayer as IGeoFeatureLayer, m_pMap);
                        pge.Union(m_SourcePLine.Envelope);
                        pge.Expand(d, d, false);
                        m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pge);

                        pge = m_TargetPLine.Envelope;
                        pge.Expand(d, d, false);
                        m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pge);

                        // Clearing both lines returns the tool to the first step, whether the
                        // extension succeeded or not.
                        m_TargetPLine = null;
                        m_SourcePLine = null;
                    }
                }
            }
            catch (Exception ee)
            {
               
                // Any exception from the whole click is logged instead of being shown.
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ee);
            }
        }

        public override void OnKeyDown(int keyCode, int shift)
        {
            // Escape cancels the pick: it clears all graphics, redraws around whichever lines were
            // chosen and returns the tool to the first step.
            if (keyCode == (int)Keys.Escape)
            {
                m_pActiveView.GraphicsContainer.DeleteAllElements();
                IEnvelope pge = new EnvelopeClass();
                IFeatureLayer pFeaLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double d = CommonUtil.GetLayerRefreshExpandSize(pFeaLayer as IGeoFeatureLayer, m_pMap);
                // Each line is checked for null because Escape can come before one or both clicks.
                if (m_SourcePLine != null)
                {
                    pge.Union(m_SourcePLine.Envelope);
                    pge.Expand(d, d, false);
                    m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pge);
                }

                if (m_TargetPLine != null)
                {
                    pge = m_TargetPLine.Envelope;
                    pge.Expand(d, d, false);
                    m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pge);
                }
                m_TargetPLine = null;
                m_SourcePLine = null;
            }
        }
        #region 自定义函数
        /// <summary>
        /// Builds a ray that starts at pt2 and points away from pt1, runs it to x = m_XMax or
        /// m_XMin, intersects it with pLine as points, and returns the crossing nearest pt2, or
        /// null. For example, pt1 (0,0) and pt2 (10,5) give k = 0.5 and b = 0; with m_XMax = 1000
        /// the ray ends at (1000,500).
        /// </summary>
        private IPoint QueryIntersect(IPolyline pLine, IPoint pt1, IPoint pt2)
        {
            //依据鼠标两点生成射线
            IPoint pt3 = new PointClass();
            IZAware pZAware = (IZAware)pt3;
            pZAware.ZAware = true;
            //当射线为垂直向上或垂直向下时，产生的异常！
            //屏蔽掉这样的情况
            if (Math.Abs(pt2.X - pt1.X) < 0.5) return null;
            double k = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
            double b = pt1.Y - pt1.X * k;
            double value = k * m_XMax + b;
            if (pt2.X - pt1.X > 0)
            {
                double yvalue = k * m_XMax + b;
                pt3.X = m_XMax;
                pt3.Y = yvalue;
            }
            else
            {
                double yvalue = k * m_XMin + b;
                pt3.X = m_XMin;
                pt3.Y = yvalue;
            }
            IPolyline pPolyline = new PolylineClass();
            pZAware = (IZAware)pPolyline;
            pZAware.ZAware = true;
            pPolyline.FromPoint = pt2;
            pPolyline.ToPoint = pt3;
            ITopologicalOperator3 pTopologicalOperator3 = (ITopologicalOperator3)pPolyline;
            // A 0-dimension intersect gives the crossing points, which are read through
            // IPointCollection.
            IPointCollection shpPtCl = (IPointCollection)pTopologicalOperator3.Intersect(pLine, esriGeometryDimension.esriGeometry0Dimension);
            if (shpPtCl.PointCount > 0)
            {
                int k1 = 0;
                double value1 = 0;
                double value2 = 0;
                int i = 0;
                for (i = 0; i <= shpPtCl.PointCount - 1; i++)
                {
                    value1 = GetTwoPointDis(pt2, shpPtCl.get_Point(i));
                    if (i == 0)
                    {
                        value2 = value1;
                        k1 = i;
                    }
                    else
                    {
                        // Because the test is "<=", a tie goes to the later crossing.
                        if (value1 <= value2)
                        {
                            value2 = value1;
                            k1 = i;
                        }
                    }
                }
                return shpPtCl.get_Point(k1);
            }
            else return null;
        }

        /// <summary>
        /// 根据坡度获取点的高程值
        /// </summary>
        /// <param name="pCrossLine"></param>
        /// <param name="pPnt"></param>
        /// <returns></returns>
        private double GetZValueByEleGrads(IPolyline pCrossLine, IPoint pPnt)
        {
            IZAware pZAware;
            IPoint pPnt1 = new PointClass();
            pZAware = (IZAware)pPnt1;
            pZAware.ZAware = true;
            IPoint pPnt2 = new PointClass();
            pZAware = (IZAware)pPnt2;
            pZAware.ZAware = true;
            IPointCollection pPntCollection = (IPointCollection)pCrossLine;
            bool bSplitHappened;
            int iPartIndex;
            int iSegmentIndex;
            pCrossLine.SplitAtPoint(pPnt, true, false, out bSplitHappened, out iPartIndex, out iSegmentIndex);
            pPnt1 = pPntCollection.get_Point(Math.Max(iSegmentIndex - 1, 0));
            pPnt2 = pPntCollection.get_Point(Math.Min(iSegmentIndex + 1, pPntCollection.PointCount - 1));
            double LineHeight = pPnt2.Z - pPnt1.Z;
            double LineLen = Math.Sqrt(Math.Pow((pPnt1.X - pPnt2.X), 2) + Math.Pow((pPnt1.Y - pPnt2.Y), 2));
            double TanValue = Math.Abs(LineHeight) / LineLen;
            double ptLen = Math.Sqrt((Math.Pow((pPnt.X - pPnt1.X), 2) + Math.Pow((pPnt.Y - pPnt1.Y), 2)));
            double z = 0.0;
            if (LineHeight > 0)
                z = TanValue * ptLen + pPnt1.Z;
            else
                z = -1 * TanValue * ptLen + pPnt1.Z;
            return z;
        }

        /// <summary>
        /// Planar distance that ignores Z; it returns -1 when either point is null.
        /// </summary>
        private double GetTwoPointDis(IPoint pPnt1, IPoint pPnt2)
        {
            double dis = -1;
            if (pPnt1 != null && pPnt2 != null)
            {
                dis = Math.Sqrt(Math.Pow((pPnt1.X - pPnt2.X), 2) + Math.Pow((pPnt1.Y - pPnt2.Y), 2));
            }
            return dis;
        }

        /// <summary>
        /// Compares the click with both ends. When the click is nearer the ToPoint, the ray runs
        /// from the second-last vertex to the last one; otherwise it runs from vertex 1 to vertex
        /// 0, which also covers a tie. The line needs at least two vertices.
        /// </summary>
        private void GetRayPnt(IPoint pPntMouse, IPolyline pPolyline)
        {
            m_RayPointArr.RemoveAll();
            IPointCollection pPointCollection = ((IPointCollection)pPolyline);
            IPoint toPnt = pPolyline.ToPoint;
            double tPntDis = GetTwoPointDis(toPnt, pPntMouse);
            IPoint fromPnt = pPolyline.FromPoint;
            double fPntDis = GetTwoPointDis(fromPnt, pPntMouse);
            if (fPntDis > tPntDis)
            {
                m_IsToPnt = true;
                m_RayPointArr.Add(pPointCollection.get_Point(pPointCollection.PointCount - 2));
                m_RayPointArr.Add(pPointCollection.get_Point(pPointCollection.PointCount - 1));
            }
            else
            {
                m_IsToPnt = false;
                m_RayPointArr.Add(pPointCollection.get_Point(1));
                m_RayPointArr.Add(pPointCollection.get_Point(0));
            }
        }
        #endregion

        #region 通过feature类来获取地图参考系
        /// <summary>
        /// 通过feature类来获取地图参考系
        /// </summary>
        /// <param name="pFeatureLayer"></param>
        /// <returns></returns>
        public static ISpatialReference GetSpatialRef(IFeatureLayer pFeatureLayer)
        {
            ISpatialReference pSpatialReference = null;
            IFeatureClass pFeatureClass = pFeatureLayer.FeatureClass;
            IFields pFields = pFeatureClass.Fields;
            pSpatialReference = pFields.get_Field(pFields.FindField(pFeatureClass.ShapeFieldName)).GeometryDef.SpatialReference;
            return pSpatialReference;
        }
        #endregion
    }
}
