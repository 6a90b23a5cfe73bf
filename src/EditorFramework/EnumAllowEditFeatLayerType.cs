namespace IXVOTEC.TELVOZO.EditorFramework
{
    /// <summary>
    /// 编辑工具支持的图层类型:各文件以不同名称引用同一类型,同一类型的名称共用一个值
    /// </summary>
    public enum EnumAllowEditFeatLayerType
    {
        //点图层
        POINT = 0, GeoPointLayer = POINT,
        //线图层
        POLYLINELAYER = 1, LineLayerType = POLYLINELAYER, LineLayer = POLYLINELAYER, Polyline = POLYLINELAYER,
        AllowPolylineLayer = POLYLINELAYER, 折线图层 = POLYLINELAYER, Line = POLYLINELAYER,
        //面图层
        POLYGON = 2, PolygonLayer = POLYGON, 面图层 = POLYGON
    }
}
