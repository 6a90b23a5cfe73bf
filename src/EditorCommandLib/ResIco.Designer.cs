namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// 鼠标光标图标资源
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ResIco
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal ResIco()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("IXVOTEC.TELVOZO.EditorCommandLib.ResIco", typeof(ResIco).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        private static Icon GetIco(string name)
        {
            return (Icon)ResourceManager.GetObject(name, resourceCulture);
        }

        internal static Icon newico { get { return GetIco("newico"); } }

        internal static Icon wsnormal { get { return GetIco("wsnormal"); } }

        internal static Icon cui_allMove { get { return GetIco("cui_allMove"); } }

        internal static Icon moveico { get { return GetIco("moveico"); } }
    }
}
