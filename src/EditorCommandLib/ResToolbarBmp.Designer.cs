namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// 工具栏图标资源
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ResToolbarBmp
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal ResToolbarBmp()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("IXVOTEC.TELVOZO.EditorCommandLib.ResToolbarBmp", typeof(ResToolbarBmp).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static Bitmap GetBmp(string name)
        {
            return (Bitmap)ResourceManager.GetObject(name, resourceCulture);
        }

        internal static Bitmap _1 { get { return GetBmp("1"); } }

        internal static Bitmap _12_osX_Application_00 { get { return GetBmp("12 osX Application 00"); } }

        internal static Bitmap _152 { get { return GetBmp("152"); } }

        internal static Bitmap ARW11SW { get { return GetBmp("ARW11SW"); } }

        internal static Bitmap Delete1 { get { return GetBmp("Delete1"); } }

        internal static Bitmap Delete11 { get { return GetBmp("Delete11"); } }

        internal static Bitmap InsertPoints { get { return GetBmp("InsertPoints"); } }

        internal static Bitmap MapDrawArcFCPointDis { get { return GetBmp("MapDrawArcFCPointDis"); } }

        internal static Bitmap MapDrawArcFCTPoint { get { return GetBmp("MapDrawArcFCTPoint"); } }

        internal static Bitmap MapDrawCircleThreePoint { get { return GetBmp("MapDrawCircleThreePoint"); } }

        internal static Bitmap MapDrawCircleTwoPoint { get { return GetBmp("MapDrawCircleTwoPoint"); } }

        internal static Bitmap Pinchers1 { get { return GetBmp("Pinchers1"); } }

        internal static Bitmap Smooth { get { return GetBmp("Smooth"); } }

        internal static Bitmap Unsmooth { get { return GetBmp("Unsmooth"); } }

        internal static Bitmap 一般化 { get { return GetBmp("一般化"); } }

        internal static Bitmap 合并 { get { return GetBmp("合并"); } }

        internal static Bitmap 平滑 { get { return GetBmp("平滑"); } }

        internal static Bitmap 延伸 { get { return GetBmp("延伸"); } }

        internal static Bitmap 稠密化 { get { return GetBmp("稠密化"); } }

        internal static Bitmap 绘制 { get { return GetBmp("绘制"); } }

        internal static Bitmap 绘制圆形 { get { return GetBmp("绘制圆形"); } }

        internal static Bitmap 绘制多边形 { get { return GetBmp("绘制多边形"); } }

        internal static Bitmap 绘制弧线 { get { return GetBmp("绘制弧线"); } }

        internal static Bitmap 绘制点 { get { return GetBmp("绘制点"); } }

        internal static Bitmap 绘制线 { get { return GetBmp("绘制线"); } }

        internal static Bitmap 绘制贝塞尔曲线 { get { return GetBmp("绘制贝塞尔曲线"); } }

        internal static Bitmap 编辑多线段 { get { return GetBmp("编辑多线段"); } }

        internal static Bitmap 编辑多边形 { get { return GetBmp("编辑多边形"); } }

        internal static Bitmap 编辑弧线 { get { return GetBmp("编辑弧线"); } }

        internal static Bitmap 编辑点 { get { return GetBmp("编辑点"); } }

        internal static Bitmap 编辑线 { get { return GetBmp("编辑线"); } }

        internal static Bitmap 裁剪 { get { return GetBmp("裁剪"); } }

        internal static Bitmap 钻孔信息维护 { get { return GetBmp("钻孔信息维护"); } }
    }
}
