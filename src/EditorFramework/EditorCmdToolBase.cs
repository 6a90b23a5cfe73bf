/*
 * Abstract base for map editing tools that the editor window loads with an EditorBus as the hook.
 * OnCreate caches the bus, the map control, its map, active view and host form, builds the
 * editability checker, picks the current edit layer and then calls CreateMore. OnClick picks the
 * layer again, makes the tool the map control's current tool, hooks the geometry property panel's
 * events to the virtual handlers and calls DoMore. Deactivate unhooks the same handlers. Derived
 * tools set the supported layer type and override the empty mouse, key, panel and hook methods
 * they need.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;

namespace IXVOTEC.TELVOZO.EditorFramework
{
    #region 编辑事件委托
    public delegate void EditedFeatureChangedDele(IFeature pNewFeature, IFeature pOldFeature);
    public delegate void CreateFeatureDele(IFeature pFeature);
    public delegate void DeleteFeatureDele(IFeature pFeature);
    public delegate void ModifyGeometryDele(IFeature pFeature, IGeometry pNewGeometry);
    public delegate void AddVertexNodeDele(IPoint pPoint, int VertexIndex);
    public delegate void InsertVertexNodeDele(IPoint pPoint, int VertexIndex);
    public delegate void DeleteVertexNodeDele(IPoint pPoint, int VertexIndex);
    public delegate void ModifyVertexNodeDele(IPoint pPoint, int VertexIndex);
    public delegate void SelectVertexNodeDele(int VertexIndex);
    public delegate void BreakPolylineDele(IPoint pBreakPoint, int VertexIndex);
    #endregion

    /// <summary>
    /// 编辑命令工具基类:由编辑器窗口加载,OnCreate 传入编辑总线
    /// </summary>
    public abstract class EditorCmdToolBase : ICommand, ITool
    {
        #region 成员
        /// <summary>
        /// Decides which layers SetCurEditedFeatLayer accepts. Its default is POINT (value 0), so a
        /// derived tool that edits lines or polygons must set it in its constructor, before
        /// OnCreate runs.
        /// </summary>
        protected EnumAllowEditFeatLayerType m_SupportFeatLayerType;
        protected EditorBus m_CurEditorBus;
        protected IMap m_pMap;
        protected IActiveView m_pActiveView;
        protected Control m_pMapControl;
        protected Form m_ParentForm;
        protected ContextMenuStrip m_RightButton = new ContextMenuStrip();
        protected LayerCanBeEditedControl m_LayerCanBeEditedControl;
        protected IFeature m_CurEditedFeature;
        protected IGeometry m_CurEditedShape;
        #endregion

        public EditorBus CurEditorBus
        {
            get { return m_CurEditorBus; }
        }

        #region 事件
        /// <summary>
        /// Declared virtual so that a derived tool can override the add and remove accessors.
        /// </summary>
        public virtual event EditedFeatureChangedDele OnEditedFeatureChanged;
        public virtual event CreateFeatureDele OnFeatureCreated;
        public virtual event DeleteFeatureDele OnFeatureDeleted;
        public virtual event ModifyGeometryDele OnEditEntityModifyGeometry;
        public virtual event AddVertexNodeDele OnEditEntityAddVertexNode;
        public virtual event InsertVertexNodeDele OnEditEntityInsertVertexNode;
        public virtual event DeleteVertexNodeDele OnEditEntityDeleteVertexNode;
        public virtual event ModifyVertexNodeDele OnEditEntityModifyVertexNode;
        public virtual event SelectVertexNodeDele OnEditEntitySelectVertexNode;
        public virtual event BreakPolylineDele OnEditEntityBreakPolyline;
        #endregion

        #region 工具属性
        public virtual Bitmap GetBitmap { get { return null; } }
        public virtual string Caption { get { return ""; } }
        /// <summary>
        /// Uses the runtime type name, so each derived tool gets a distinct name without
        /// overriding.
        /// </summary>
        public virtual string ClassName { get { return GetType().Name; } }
        public virtual int CmdIndex { get { return 0; } }
        public virtual bool IsFlowSeparator { get { return false; } }
        public virtual int Cursor { get { return 0; } }
        #endregion

        #region ICommand 成员
        /// <summary>
        /// A hook that is not an EditorBus leaves m_CurEditorBus null, and the next line then
        /// throws NullReferenceException. The fields are filled before SetCurEditedFeatLayer, which
        /// reads m_pMap and the bus. CreateMore runs last, so overrides see every field already
        /// set.
        /// </summary>
        public virtual void OnCreate(object hook)
        {
            m_CurEditorBus = hook as EditorBus;
            m_pMapControl = m_CurEditorBus.MapControl;
            m_pMap = m_CurEditorBus.MapControl.Map;
            m_pActiveView = m_CurEditorBus.MapControl.ActiveView;
            // Null if the map control has not yet been placed on a form.
            m_ParentForm = m_pMapControl.FindForm();
            m_LayerCanBeEditedControl = new LayerCanBeEditedControl(m_CurEditorBus);
            SetCurEditedFeatLayer();
            CreateMore();
        }

        /// <summary>
        /// Picks the layer again because layer visibility may have changed since OnCreate. Each
        /// call adds the handlers once more, and Deactivate removes one copy of each, so the two
        /// calls must alternate for a handler to run only once per panel event.
        /// </summary>
        public virtual void OnClick()
        {
            SetCurEditedFeatLayer();
            m_CurEditorBus.MapControl.CurrentTool = this;
            IGeoPropEditUIControl pGeoPropEditUI = m_CurEditorBus.CurGeoPropEditUI;
            // With no panel on the bus nothing is subscribed, but the tool still becomes current
            // and DoMore still runs.
            if (pGeoPropEditUI != null)
            {
                pGeoPropEditUI.OnGeoPropModifyVertxNode += CurGeoPropEditUI_OnGeoPropModifyVertxNode;
                pGeoPropEditUI.OnGeoPropInsertVertexNode += CurGeoPropEditUI_OnGeoPropInsertVertexNode;
                pGeoPropEditUI.OnGeoPropDeleteVertextNode += CurGeoPropEditUI_OnGeoPropDeleteVertextNode;
                pGeoPropEditUI.OnGeoPropSelectVertexNode += CurGeoPropEditUI_OnGeoPropSelectVertexNode;
                pGeoPropEditUI.OnGeoPropBreakPolyline += CurGeoPropEditUI_OnGeoPropBreakPolyline;
                pGeoPropEditUI.OnExtendXYZFinished += CurGeoPropEditUI_OnExtendXYZFinished;
                pGeoPropEditUI.OnExtendAspectAzimuthLenFinished += CurGeoPropEditUI_OnExtendAspectAzimuthLenFinished;
                pGeoPropEditUI.OnExtendAzimuthGradeDestZFinished += CurGeoPropEditUI_OnExtendAzimuthGradeDestZFinished;
                pGeoPropEditUI.OnExtendSameGradeAzimuthFinished += CurGeoPropEditUI_OnExtendSameGradeAzimuthFinished;
                pGeoPropEditUI.OnExtendSameAspectFinished += CurGeoPropEditUI_OnExtendSameAspectFinished;
                pGeoPropEditUI.OnExtendSameAspectGradeFinished += CurGeoPropEditUI_OnExtendSameAspectGradeFinished;
                pGeoPropEditUI.OnExtendSameGradeWarpAngleFinished += CurGeoPropEditUI_OnExtendSameGradeWarpAngleFinished;
            }
            // Runs after the subscriptions, so an override can rely on the panel handlers being
            // attached.
            DoMore();
        }

        /// <summary>
        /// 当前编辑图层指向地图中第一个可见的、本工具支持类型的图层
        /// </summary>
        private void SetCurEditedFeatLayer()
        {
            // Cleared first so that, when no layer qualifies, it stays null and
            // LayerCanBeEditedControl reports LayerNull.
            m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer = null;
            // The first match in index order wins. For a polyline tool with layers [visible
            // polygon, hidden polyline, visible polyline], index 2 is chosen. Layers that are not
            // feature layers, or that have no feature class, are skipped.
            for (int i = 0; i < m_pMap.LayerCount; i++)
            {
                IFeatureLayer pFeatLayer = m_pMap.get_Layer(i) as IFeatureLayer;
                if (pFeatLayer != null && pFeatLayer.Visible && pFeatLayer.FeatureClass != null
                    && IsSupportShapeType(pFeatLayer.FeatureClass.ShapeType))
                {
                    m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer = pFeatLayer;
                    break;
                }
            }
        }

        private bool IsSupportShapeType(esriGeometryType ShapeType)
        {
            // Any value other than POINT and POLYGON, including POLYLINELAYER, is matched against
            // polylines.
            switch (m_SupportFeatLayerType)
            {
                case EnumAllowEditFeatLayerType.POINT: return ShapeType == esriGeometryType.esriGeometryPoint;
                case EnumAllowEditFeatLayerType.POLYGON: return ShapeType == esriGeometryType.esriGeometryPolygon;
                default: return ShapeType == esriGeometryType.esriGeometryPolyline;
            }
        }

        /// <summary>
        /// Hook run at the end of OnCreate, once all cached fields are set.
        /// </summary>
        public virtual void CreateMore() { }

        protected virtual void DoMore() { }
        #endregion

        #region ITool 成员
        /// <summary>
        /// Default input handlers that do nothing; derived tools override the ones they need.
        /// </summary>
        public virtual void OnMouseDown(int button, int shift, int x, int y) { }
        public virtual void OnMouseMove(int button, int shift, int x, int y) { }
        public virtual void OnMouseUp(int button, int shift, int x, int y) { }
        public virtual void OnDblClick() { }
        public virtual void OnKeyDown(int keyCode, int shift) { }

        /// <summary>
        /// Removes exactly the handlers OnClick added, reading the panel from the bus again. Always
        /// returns true, which lets the map control switch away from this tool. An override that
        /// skips the base call leaves the handlers attached.
        /// </summary>
        public virtual bool Deactivate()
        {
            IGeoPropEditUIControl pGeoPropEditUI = m_CurEditorBus.CurGeoPropEditUI;
            if (pGeoPropEditUI != null)
            {
                pGeoPropEditUI.OnGeoPropModifyVertxNode -= CurGeoPropEditUI_OnGeoPropModifyVertxNode;
                pGeoPropEditUI.OnGeoPropInsertVertexNode -= CurGeoPropEditUI_OnGeoPropInsertVertexNode;
                pGeoPropEditUI.OnGeoPropDeleteVertextNode -= CurGeoPropEditUI_OnGeoPropDeleteVertextNode;
                pGeoPropEditUI.OnGeoPropSelectVertexNode -= CurGeoPropEditUI_OnGeoPropSelectVertexNode;
                pGeoPropEditUI.OnGeoPropBreakPolyline -= CurGeoPropEditUI_OnGeoPropBreakPolyline;
                pGeoPropEditUI.OnExtendXYZFinished -= CurGeoPropEditUI_OnExtendXYZFinished;
                pGeoPropEditUI.OnExtendAspectAzimuthLenFinished -= CurGeoPropEditUI_OnExtendAspectAzimuthLenFinished;
                pGeoPropEditUI.OnExtendAzimuthGradeDestZFinished -= CurGeoPropEditUI_OnExtendAzimuthGradeDestZFinished;
                pGeoPropEditUI.OnExtendSameGradeAzimuthFinished -= CurGeoPropEditUI_OnExtendSameGradeAzimuthFinished;
                pGeoPropEditUI.OnExtendSameAspectFinished -= CurGeoPropEditUI_OnExtendSameAspectFinished;
                pGeoPropEditUI.OnExtendSameAspectGradeFinished -= CurGeoPropEditUI_OnExtendSameAspectGradeFinished;
                pGeoPropEditUI.OnExtendSameGradeWarpAngleFinished -= CurGeoPropEditUI_OnExtendSameGradeWarpAngleFinished;
            }
            return true;
        }
        #endregion

        #region 属性面板事件处理
        /// <summary>
        /// Empty defaults that the panel events are routed to while the tool is active. The vertex
        /// handlers are public and the extend handlers are protected, so overrides must keep that
        /// access level.
        /// </summary>
        public virtual void CurGeoPropEditUI_OnGeoPropModifyVertxNode(IPoint pNewPoint, int VertexIndex) { }
        public virtual void CurGeoPropEditUI_OnGeoPropInsertVertexNode(IPoint pNewPoint, int NewVertexIndex) { }
        public virtual void CurGeoPropEditUI_OnGeoPropDeleteVertextNode(IPoint pOldPoint, int OldVertexIndex) { }
        public virtual void CurGeoPropEditUI_OnGeoPropSelectVertexNode(int SelectVertexIndex) { }
        public virtual void CurGeoPropEditUI_OnGeoPropBreakPolyline(IPoint pBreakPoint, int BreakVertexIndex) { }
        protected virtual void CurGeoPropEditUI_OnExtendXYZFinished(double XPos, double YPos, double ZPos) { }
        protected virtual void CurGeoPropEditUI_OnExtendAspectAzimuthLenFinished(double ExtendLength, double GradeValue, double AzimuthValue) { }
        protected virtual void CurGeoPropEditUI_OnExtendAzimuthGradeDestZFinished(double DestZ, double GradeValue, double AzimuthValue) { }
        protected virtual void CurGeoPropEditUI_OnExtendSameGradeAzimuthFinished(double ExtendLength, double AzimuthValue) { }
        protected virtual void CurGeoPropEditUI_OnExtendSameAspectFinished(double ExtendLength) { }
        protected virtual void CurGeoPropEditUI_OnExtendSameAspectGradeFinished(double ExtendLength, double GradeValue) { }
        protected virtual void CurGeoPropEditUI_OnExtendSameGradeWarpAngleFinished(double ExtendLength, double WarpValue) { }
        public virtual void CurEditorControllerUI_OnDYNPointInputed(object sender, IPoint pNewPoint) { }
        #endregion
    }
}
