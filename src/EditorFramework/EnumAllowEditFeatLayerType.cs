namespace IXVOTEC.TELVOZO.EditorFramework
{
    /// <summary>
    /// 编辑工具支持的图层类型
    /// </summary>
    public enum EnumAllowEditFeatLayerType
    {
        //点图层
        POINT = 0,
        //线图层
        POLYLINELAYER = 1,
        //面图层
        POLYGON = 2
    }
}
