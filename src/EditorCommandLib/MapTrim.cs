/*
 * Trims a polyline feature against a second line. The first left click picks the cutting line, and
 * the second picks the line to cut near the part to remove. CreateMore gathers the map's visible
 * polyline feature layers, and OnMouseDown searches these around the snapped click. On the second
 * pick, OnMouseDown intersects the picked line with the cutting line and splits that line at each
 * crossing to learn segment indices. It then compares the click's own segment index with the
 * lowest and highest of them. After a Yes confirmation it cuts off the vertices before the first
 * or after the last crossing and stores the result inside an edit operation. Both picks are then
 * cleared, as they are on Escape.
 */
using System;
using System.Linq;
using System.Drawing;
using IXVOTEC.TELVOZO.EditorFramework;

using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using System.Collections;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using IXVOTEC.TELVOZO.SubSystemManager;
using IXVOTEC.TELVOZO;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    public class MapTrim : EditorCmdToolBase
    {
        private IFeatureLayer m_Layer = null;
        /// <summary>
        /// Holds the layers that clicks search for line features; it is filled once per session in
        /// CreateMore.
        /// </summary>
        private IArray m_pArrayLineLayer = null;

        /// <summary>
        /// While this is null, a click picks the cutting line; once it is set, the next click picks
        /// the line to trim.
        /// </summary>
        private IPolyline m_AssistPLine = null;
        /// <summary>
        /// This is the geometry of the line being trimmed. Each SplitAtPoint call below gives it
        /// another vertex, while the feature itself is unchanged until Store.
        /// </summary>
        private IPolyline m_SourcePLine = null;

        /// <summary>
        /// These two lists run in parallel: entry k holds the k-th intersection point and the
        /// segment index returned when splitting at it. Both are emptied at the start of every
        /// second pick.
        /// </summary>
        private IArray m_InsertPointArr = null;
        private ArrayList m_IndexPointArr = new ArrayList();

        public MapTrim():base()
        {
            this.m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }

        public override void CreateMore()
        {
            m_Layer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;

            m_InsertPointArr = new ESRI.ArcGIS.esriSystem.ArrayClass();

            foreach (IEditorHelpUI vHelp in m_CurEditorBus.EditorHelpUIList)
            {
                vHelp.OperateResultMsg = "操作提示:先选择作为剪切辅助线的图元,再选择需要剪切图元的剪切部位";
            }

            this.m_pArrayLineLayer = new ESRI.ArcGIS.esriSystem.ArrayClass();

            // Only top-level map layers are examined, and hidden polyline layers are left out. A
            // layer switched on later becomes searchable only when CreateMore runs again.
            for (int i = 0; i < this.m_pMap.LayerCount; i++)
            {
                if (this.m_pMap.get_Layer(i) is IFeatureLayer)
                {
                    IFeatureLayer vFeatLayer = (IFeatureLayer)this.m_pMap.get_Layer(i);

                    if (vFeatLayer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPolyline &&
                        vFeatLayer.Visible == true)
                    {
                        this.m_pArrayLineLayer.Add(vFeatLayer);
                    }
                }
            }
        }

        //基础属性
        #region "基础属性"
        public override int Cursor
        {
            get
            {
                return ResIco.wsnormal.Handle.ToInt32();
            }
        }

        public override Bitmap GetBitmap
        {
            get
            {
                return ResToolbarBmp.裁剪;
            }
        }

        public override string Caption
        {
            get
            {
                return "裁剪";
            }
        }

        public override int CmdIndex
        {
            get
            {
                return 16;
            }
        }

        public override string ClassName
        {
            get
            {
                return "MapTrim";
            }
        }

        public override bool IsFlowSeparator
        {
            get
            {
                return true;
            }
        }

        #endregion

        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            try
            {
                ESRI.ArcGIS.Geometry.IPoint pPoint = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                GeometrySnapEventArgs pSnapArg = null;

                if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapArg))
                {
                    pPoint = pSnapArg.HitPoint;
                }

                if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                IZAware pZAware = (IZAware)pPoint;
                pZAware.ZAware = true;
            }
            catch (Exception ex)
            {

            }
        }

        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            // The Normal and LayerNull edit states refuse modification with a message; every other
            // state handles the click.
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:

                    if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                        this.m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能修改图元";

                    MessageBox.Show(@"当前图层不能修改图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    break;
                default:
                    IPoint pPoint = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                    GeometrySnapEventArgs pSnapArg = null;

                    if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapArg))
                    {
                        pPoint = pSnapArg.HitPoint;
                    }

                    // A missing (NaN) Z becomes 0 and the point is made Z-aware, matching the
                    // other editing tools.
                    if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                    IZAware pZAware = (IZAware)pPoint;
                    pZAware.ZAware = true;

                    // Only the left button picks lines; other buttons do nothing after snapping.
                    if (button == 1)
                    {
                        //搜索距离
                        double vSearchDistance = this.m_pActiveView.Extent.Width / 200;

                        // The tolerance is 1/200 of the view width, so a view 1000 map units wide
                        // gives 5. It bounds both this feature search and the later check of how
                        // close the click lies to the picked line.
                        IFeature vLineFeature = CommonUtil.FindFeatureByLayerArray(vSearchDistance, this.m_pActiveView, pPoint, this.m_pArrayLineLayer);

                        if (vLineFeature == null)
                        {
                            return;
                        }

                        // The highlight element is drawn at once, and its geometry is used as the
                        // line for both roles below.
                        IElement vSourceEle = CommonUtil.CreateFeatureElement(vLineFeature, pPoint, this.m_pActiveView, false);

                        this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, vSourceEle, null);

                        // Both picks must pass the editability check; a rejected pick returns
                        // without changing either stored line.
                        if (m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(vLineFeature) == false)
                        {
                            MessageBox.Show("此图元不能修改!", "系统提示", MessageBoxButtons.OK);
                            return;
                        }

                        // The first accepted pick only records the cutting line; no edit happens
                        // yet.
                        if (m_AssistPLine == null)
                        {
                            m_AssistPLine = (IPolyline)vSourceEle.Geometry;
                        }

                        else
                        {
                            //如果是第二次点击要剪切的线了
                            this.m_IndexPointArr.Clear();
                            this.m_InsertPointArr.RemoveAll();

                            this.m_SourcePLine = (IPolyline)vSourceEle.Geometry;

                            // The clone is taken before any split, so vTempPLine keeps the
                            // original vertex list while m_SourcePLine gains a vertex at each
                            // split below.
                            ESRI.ArcGIS.esriSystem.IClone cloneEle = (ESRI.ArcGIS.esriSystem.IClone)m_SourcePLine;

                            IPolyline vTempPLine = (IPolyline)cloneEle.Clone();

                            //进行碰撞分析, 求出相交点,如果只有一个点说明,相交点在两端点，如果超过2个相交点,则说明辅助线在源线之内
                            ITopologicalOperator3 vOperator3 = (ITopologicalOperator3)vSourceEle.Geometry;

                            // A 0-dimension intersection gives the points where the two lines
                            // meet. With no such point, trimming is skipped, but the refresh and
                            // reset below still run.
                            IPointCollection gPointCollect = (IPointCollection)vOperator3.Intersect(m_AssistPLine, esriGeometryDimension.esriGeometry0Dimension);

                            if (gPointCollect.PointCount > 0)
                            {
                                #region "一个交点时"

                                for (int i = 0; i < gPointCollect.PointCount; i++)
                                {
                                    bool b1 = false;
                                    int i1 = -1;
                                    int i2 = -1;

                                    // With projectOnto true and createPart false, the point is
                                    // projected onto the line and a vertex is inserted without
                                    // starting a new part. The returned segment index locates that
                                    // crossing along the line.
                                    m_SourcePLine.SplitAtPoint(gPointCollect.get_Point(i), true, false, out b1, out i1, out i2);

                                    m_IndexPointArr.Add(i2);
                                 

                                    m_InsertPointArr.Add(gPointCollect.get_Point(i));
                                }

                                #endregion

                                #region "如果只有一个相交点"

                                //如果是一个交点，则判断鼠标点击的方向，有交点控制，因为有的时候，相交处
                                //有分叉，如果只交一部分，则只需要点击一个方向选择后，再来选择另一个方向
                                //而不是只点击一个方向后，把剩下的也删除了
                                double vPointToLineDis = GetDisPointToLine(pPoint, m_SourcePLine);

                                // Trimming runs only when the click lies within the search
                                // tolerance of the line but not exactly on it; a distance of 0,
                                // for example from a click snapped onto the line, leaves the line
                                // unchanged.
                                if (vPointToLineDis > 0 && vPointToLineDis < vSearchDistance)
                                {
                                    bool b2=false;
                                    int i3 = -1;
                                    int i4 = -1;

                                   // Splitting at the click gives i4, the click's segment index on
                                   // the already split line, which can be compared with the
                                   // recorded crossing indices.
                                   m_SourcePLine.SplitAtPoint(pPoint, true, false, out b2, out i3, out i4);
 
                                 int vMin=10000;
                                 int vMinIndex=-1;
                                 
                                 int vMax=-1;
                                 int vMaxIndex=-1;
                                 
                                 int vInt=0;
                                 // The loop finds the smallest and largest recorded indices and
                                 // their positions in the lists. Those positions locate the first
                                 // and last crossing points in m_InsertPointArr.
                                 for(int i=0;i<m_IndexPointArr.Count;i++)
                                 { 
                                 //得到最近的点
                                vInt=(int)m_IndexPointArr[i];
                                     
                                     if(vInt>vMax)
                                     {
                                        vMax=vInt; 
                                        vMaxIndex=i;
                                     }
                                 
                                     if(vInt<vMin)
                                     {
                                        vMin=vInt; 
                                        vMinIndex=i;
                                     }
                                 }

                                IPointCollection vPointCollection = (IPointCollection)m_SourcePLine;
                                
                                //鼠标点位于第一个交点之前
                                if(i4<=vMin)
                                {
                                // If the click is at or before the first crossing, the copy is
                                // split at that crossing and i4 is reused for the copy's new
                                // vertex index.
                                b2=false;
                                i3=-1;
                                i4=-1;   
                                 IPoint vIPoint = (IPoint)m_InsertPointArr.get_Element(vMinIndex);
                                //将应当被剪切掉的源线一端给剪掉
                                vTempPLine.SplitAtPoint(vIPoint, true, false, out b2, out i3, out i4);
                                
                                if (DialogResult.Yes == MessageBox.Show("你确信要剪切该段吗？", "系统提示！", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                                    {
                                        IPointCollection vPointCol =(IPointCollection) vTempPLine;
                                        // Dropping the first i4 vertices makes the crossing the
                                        // new start. For example, copy A,B,C,D with crossing X on
                                        // segment B–C becomes A,B,X,C,D with i4 = 2, and removing
                                        // 2 points leaves X,C,D.
                                        vPointCol.RemovePoints(0, i4);
                                        vPointCol.UpdatePoint(0, vPointCol.get_Point(0));

                                        // An edit operation that is already open is ended before
                                        // the new shape is assigned and stored.
                                        if (m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.IsBeingEdited())
                                        {
                                            m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                                        }
                                         vLineFeature.Shape = (IGeometry)vPointCol;
                                        //2008年1月10 -- 没有编辑作业也可以修改图元，所在这里也要添一个编辑作业
                                         m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                                        //没有这2行代码，修改完之后，过此图层，原来的图元会再次显示出来
                                        vLineFeature.Store();
                                         m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                                    }
                                
                                }
                               
                                else if(i4>=vMax)   //鼠标点位于最后一个交点之后
                                {
                                 // If the click is at or after the last crossing, the copy is
                                 // split there instead. A click strictly between the lowest and
                                 // highest index reaches neither branch, and the line is left as
                                 // it is.
                                 b2=false;
                                 i3=-1;
                                 i4=-1;   
                                 IPoint vIPoint = (IPoint)m_InsertPointArr.get_Element(vMaxIndex);
                                
                                //将应当被剪切掉的源线一端给剪掉
                                vTempPLine.SplitAtPoint(vIPoint, true, false, out b2, out i3, out i4);
                          
                                    if (DialogResult.Yes == MessageBox.Show("你确信要剪切该段吗？", "系统提示！", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                                    {
                                        IPointCollection vPointCol =(IPointCollection) vTempPLine;
                                        // Everything after the crossing vertex is removed. For
                                        // example, A,B,X,C,D (5 points, i4 = 2) loses 2 points
                                        // from index 3 and becomes A,B,X.
                                        vPointCol.RemovePoints(i4 + 1, vPointCol.PointCount - i4 - 1);
                                        vPointCol.UpdatePoint(0, vPointCol.get_Point(0));

                                        if (m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.IsBeingEdited())
                                        {
                                            m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                                        }
                                         vLineFeature.Shape = (IGeometry)vPointCol;
                                         //2008年1月10 -- 没有编辑作业也可以修改图元，所在这里也要添一个编辑作业
                                         m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                                        //必须这行代码，修改完后，过远境图层，原来的图元会再次显示出来。
                                         vLineFeature.Store();
                                         m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                                    }
                                
                                }
                                }
                                #endregion
                            }

                                        #region "剪切"
                                // After every second pick, whether the line was trimmed, declined
                                // or had no crossings, the highlights are cleared and the areas
                                // around both lines are redrawn with the layer's margin.
                                this.m_pActiveView.GraphicsContainer.DeleteAllElements();

                                IEnvelope vEnv = new EnvelopeClass();

                                IFeatureLayer vEditLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                                double vExpandSize = CommonUtil.GetLayerRefreshExpandSize(vEditLayer as IGeoFeatureLayer, m_pMap);

                                vEnv.Union(this.m_AssistPLine.Envelope);
                                vEnv.Expand(vExpandSize, vExpandSize, false);
                                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGraphics, null, vEnv);

                                // This extent equals that of the feature's former shape, since
                                // split vertices lie on the line, so the removed piece is redrawn
                                // as well.
                                vEnv = m_SourcePLine.Envelope;
                                vEnv.Expand(vExpandSize, vExpandSize, false);
                                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGraphics, null, vEnv);

                                #endregion

                                // Resetting both picks means the next click chooses a new cutting
                                // line.
                                this.m_AssistPLine = null;
                                this.m_SourcePLine = null;
                        }
                    }
                    break;
            }
        }

        //鼠标按Esc键时取消
        public override void OnKeyDown(int keyCode, int shift)
        {
            // Escape clears the highlights, redraws around whichever picks exist and resets both,
            // so the next click picks a cutting line again.
            if (keyCode == (int)Keys.Escape)
            {
                this.m_pActiveView.GraphicsContainer.DeleteAllElements();
                IEnvelope vEnv = new EnvelopeClass();

                IFeatureLayer vEditLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double vExpandSize = CommonUtil.GetLayerRefreshExpandSize(vEditLayer as IGeoFeatureLayer, m_pMap);

                if (this.m_AssistPLine != null)
                {
                    vEnv.Union(this.m_AssistPLine.Envelope);
                    vEnv.Expand(vExpandSize, vExpandSize, false);
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGraphics, null, vEnv);
                }

                if (m_SourcePLine != null)
                {
                    vEnv = m_SourcePLine.Envelope;
                    vEnv.Expand(vExpandSize, vExpandSize, false);
                    this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGraphics, null, vEnv);
                }

                this.m_AssistPLine = null;
                this.m_SourcePLine = null;
            }
        }

        //求点到线的距离
        private double GetDisPointToLine(IPoint pInPoint, IPolyline pPolyLine)
        {
            // QueryPointAndDistance, without extension and with the distance not given as a ratio,
            // fills distance with the straight-line gap from the point to its nearest point on the
            // line. The nearest point, the distance along the line and the side flag are
            // discarded.
            ICurve pLine = pPolyLine as ICurve;
            IPoint pTempPoint = new ESRI.ArcGIS.Geometry.PointClass();
            double distance = -1;
            double distAlongCurve = 0;
            bool bRightSide = true;

            // 目标点距离线要素的距离
            pLine.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, pInPoint, false, pTempPoint, ref distAlongCurve, ref distance, ref bRightSide);
            return distance;
        }
    }
}
