namespace IXVOTEC.TELVOZO.SubSystemManager
{
    /// <summary>
    /// 图层编辑状态:各文件以不同名称引用同一状态,同一状态的名称共用一个值
    /// </summary>
    public enum LayerEditType
    {
        //不可编辑:工作区未处于编辑状态
        Normal = 0, OTHERS = Normal, EditTemporary = Normal, ONLY_MODIFY_COORD = Normal, ReadOnlyLayer = Normal,
        NoMapView = Normal, None = Normal, 无 = Normal, FilterEdit = Normal, NotEditable = Normal,
        AnnoReadOnly = Normal, LayerCanNotBeEdited = Normal,
        //不可编辑:没有当前编辑图层
        LayerNull = 1, RIVETED = LayerNull, ReadOnly = LayerNull, CAN_NOT_EDIT = LayerNull, OutOfDistEditProj = LayerNull,
        Temp = LayerNull, CannotCreateFeature = LayerNull, All = LayerNull, 只读 = LayerNull, ForbidEdit = LayerNull,
        EndEdit = LayerNull, FeatReadOnly = LayerNull, LayerCanBeEditedWithInputFeature = LayerNull,
        //可编辑
        LayerEditable = 2, SELECTABLECANBEEDIT = LayerEditable, Edit = LayerEditable, MapView = LayerEditable, 可写 = LayerEditable
    }
}
