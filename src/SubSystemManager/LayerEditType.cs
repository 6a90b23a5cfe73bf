namespace IXVOTEC.TELVOZO.SubSystemManager
{
    /// <summary>
    /// 图层编辑状态
    /// </summary>
    public enum LayerEditType
    {
        //不可编辑:工作区未处于编辑状态
        Normal = 0,
        //不可编辑:没有当前编辑图层
        LayerNull = 1,
        //可编辑
        LayerEditable = 2
    }
}
