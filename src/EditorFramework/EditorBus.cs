/*
 * Shared editing context that a host builds once and each tool gets in OnCreate. It holds the map
 * control, an EditorControllerUI with the workspace edit and current edited layer, the snapping
 * control, the help UIs that receive messages, and the current property panel.
 * SnapAgentEnvironment.SnapPoint finds the vertex, within 1/200 of the view width, that is nearest
 * a point across all visible feature layers, and returns it wrapped in GeometrySnapEventArgs.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace IXVOTEC.TELVOZO.EditorFramework
{
    /// <summary>
    /// 编辑总线:编辑器窗口创建,作为 OnCreate 的 hook 交给每个编辑工具
    /// </summary>
    public class EditorBus
    {
        private AxMapControl m_MapControl;
        /// <summary>
        /// Created with the bus; the constructor sets its workspace edit, while CurEditedFeatLayer
        /// stays null until assigned.
        /// </summary>
        private EditorControllerUI m_CurEditorControllerUI = new EditorControllerUI();
        private SnappingUIControl m_CurSnappingUIControl;
        /// <summary>
        /// Starts empty; the host adds the UIs that should show tool messages.
        /// </summary>
        private List<IEditorHelpUI> m_EditorHelpUIList = new List<IEditorHelpUI>();

        public EditorBus(AxMapControl pMapControl, IWorkspaceEdit pWorkspaceEdit)
        {
            m_MapControl = pMapControl;
            m_CurEditorControllerUI.CurWorkspaceEdit = pWorkspaceEdit;
            // Snapping works on the same map control that the tools edit.
            m_CurSnappingUIControl = new SnappingUIControl(pMapControl);
        }

        public AxMapControl MapControl { get { return m_MapControl; } }
        public EditorControllerUI CurEditorControllerUI { get { return m_CurEditorControllerUI; } }
        public SnappingUIControl CurSnappingUIControl { get { return m_CurSnappingUIControl; } }
        public List<IEditorHelpUI> EditorHelpUIList { get { return m_EditorHelpUIList; } }
        /// <summary>
        /// Auto-property left null until the host assigns a panel.
        /// </summary>
        public IGeoPropEditUIControl CurGeoPropEditUI { get; set; }
    }

    /// <summary>
    /// 编辑控制器:当前编辑图层与编辑工作区
    /// </summary>
    public class EditorControllerUI
    {
        /// <summary>
        /// Null while no layer is chosen for editing.
        /// </summary>
        public IFeatureLayer CurEditedFeatLayer { get; set; }
        public IWorkspaceEdit CurWorkspaceEdit { get; set; }
    }

    /// <summary>
    /// 编辑操作提示栏
    /// </summary>
    public interface IEditorHelpUI
    {
        string OperateResultMsg { get; set; }
    }

    /// <summary>
    /// 捕捉控制
    /// </summary>
    public class SnappingUIControl
    {
        private SnapAgentEnvironment m_CurDefaultSnapAgentEnvironment;

        public SnappingUIControl(AxMapControl pMapControl)
        {
            m_CurDefaultSnapAgentEnvironment = new SnapAgentEnvironment(pMapControl);
        }

        public SnapAgentEnvironment CurDefaultSnapAgentEnvironment { get { return m_CurDefaultSnapAgentEnvironment; } }
    }

    /// <summary>
    /// 捕捉结果
    /// </summary>
    public class GeometrySnapEventArgs
    {
        public GeometrySnapEventArgs(IPoint pHitPoint)
        {
            HitPoint = pHitPoint;
        }

        public IPoint HitPoint { get; private set; }
    }

    /// <summary>
    /// 默认捕捉环境:捕捉容差(视图宽度/200)内可见图元最近的节点
    /// </summary>
    public class SnapAgentEnvironment
    {
        private AxMapControl m_MapControl;

        public SnapAgentEnvironment(AxMapControl pMapControl)
        {
            m_MapControl = pMapControl;
        }

        /// <summary>
        /// Scans every feature of every visible feature layer with no spatial filter and measures
        /// 2D distance to each vertex. It keeps the nearest vertex within tolerance, and because
        /// the test is &lt;=, a later vertex at an equal distance replaces an earlier one. For
        /// example, with a 1000-unit-wide view the tolerance is 5, and vertices 3 and 4 units away
        /// give the one at 3. If nothing is within tolerance, it returns false with pSnapArgs null.
        /// </summary>
        public bool SnapPoint(IPoint pPoint, out GeometrySnapEventArgs pSnapArgs)
        {
            pSnapArgs = null;
            IActiveView pActiveView = m_MapControl.ActiveView;
            // The tolerance is in map units and scales with zoom: a view 1000 wide gives 5, and
            // one 200 wide gives 1.
            double dblTolerance = pActiveView.Extent.Width / 200;
            IPoint pBestPoint = null;
            double dblBestDist = dblTolerance;
            for (int i = 0; i < m_MapControl.Map.LayerCount; i++)
            {
                IFeatureLayer pFeatLayer = m_MapControl.Map.get_Layer(i) as IFeatureLayer;
                if (pFeatLayer == null || !pFeatLayer.Visible || pFeatLayer.FeatureClass == null) continue;
                IFeatureCursor pCursor = pFeatLayer.FeatureClass.Search(null, false);
                for (IFeature pFeature = pCursor.NextFeature(); pFeature != null; pFeature = pCursor.NextFeature())
                {
                    IPointCollection pPoints = pFeature.Shape as IPointCollection;
                    // Shapes without a point collection count as one vertex, taken as the shape
                    // itself.
                    int iCount = pPoints == null ? 1 : pPoints.PointCount;
                    for (int j = 0; j < iCount; j++)
                    {
                        IPoint pVertex = pPoints == null ? (IPoint)pFeature.ShapeCopy : pPoints.get_Point(j);
                        // Z is ignored, so vertices stacked at different heights are equally near.
                        double dblDist = System.Math.Sqrt((pVertex.X - pPoint.X) * (pVertex.X - pPoint.X) + (pVertex.Y - pPoint.Y) * (pVertex.Y - pPoint.Y));
                        if (dblDist <= dblBestDist)
                        {
                            dblBestDist = dblDist;
                            pBestPoint = pVertex;
                        }
                    }
                }
                // Each layer's search cursor is released before the next layer is scanned.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pCursor);
            }
            if (pBestPoint == null) return false;
            pSnapArgs = new GeometrySnapEventArgs(pBestPoint);
            return true;
        }
    }
}
