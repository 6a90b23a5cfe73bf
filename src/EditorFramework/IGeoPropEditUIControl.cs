/*
 * Events that the geometry property panel raises when the user edits, selects or breaks at a
 * vertex, or finishes one of the extend inputs. EditorCmdToolBase subscribes to all twelve in
 * OnClick and unsubscribes from them in Deactivate.
 */
using ESRI.ArcGIS.Geometry;

namespace IXVOTEC.TELVOZO.EditorFramework
{
    #region 属性面板事件委托
    public delegate void GeoPropVertexNodeDele(IPoint pPoint, int VertexIndex);
    public delegate void GeoPropSelectVertexNodeDele(int SelectVertexIndex);
    public delegate void ExtendXYZDele(double XPos, double YPos, double ZPos);
    /// <summary>
    /// EditorCmdToolBase's handlers receive the first value as ExtendLength for
    /// OnExtendAspectAzimuthLenFinished and as DestZ for OnExtendAzimuthGradeDestZFinished.
    /// </summary>
    public delegate void ExtendThreeValueDele(double FirstValue, double GradeValue, double AzimuthValue);
    /// <summary>
    /// The second value reaches the base tool's handlers as AzimuthValue, GradeValue or WarpValue,
    /// depending on which event is raised.
    /// </summary>
    public delegate void ExtendTwoValueDele(double ExtendLength, double Value);
    public delegate void ExtendSameAspectDele(double ExtendLength);
    #endregion

    /// <summary>
    /// 图元几何属性编辑面板:由编辑器窗口实现并放入编辑总线
    /// </summary>
    public interface IGeoPropEditUIControl
    {
        event GeoPropVertexNodeDele OnGeoPropModifyVertxNode;
        event GeoPropVertexNodeDele OnGeoPropInsertVertexNode;
        event GeoPropVertexNodeDele OnGeoPropDeleteVertextNode;
        event GeoPropSelectVertexNodeDele OnGeoPropSelectVertexNode;
        event GeoPropVertexNodeDele OnGeoPropBreakPolyline;
        event ExtendXYZDele OnExtendXYZFinished;
        event ExtendThreeValueDele OnExtendAspectAzimuthLenFinished;
        event ExtendThreeValueDele OnExtendAzimuthGradeDestZFinished;
        event ExtendTwoValueDele OnExtendSameGradeAzimuthFinished;
        event ExtendSameAspectDele OnExtendSameAspectFinished;
        event ExtendTwoValueDele OnExtendSameAspectGradeFinished;
        event ExtendTwoValueDele OnExtendSameGradeWarpAngleFinished;
    }
}
