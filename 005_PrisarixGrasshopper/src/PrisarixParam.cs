/*
 * A plain item-access Grasshopper parameter for goo type T. Its name, nickname, description, icon
 * and Guid all come from one D description, created once per T and D pair by the static
 * constructor, which runs before the instance constructor reads it.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;

using Prisarix.Core;

namespace Prisarix.Grasshopper
{
    public class PrisarixParam<T, D> : GH_Param<T>  where T : class, IGH_Goo where D : GH_EntityDescription, new()
    {
        public static GH_EntityDescription GH_Description;

        static PrisarixParam()
        {
            GH_Description = new D();
        }  

        public PrisarixParam()
          : base(GH_Description.TypeName, GH_Description.TypeNickname, GH_Description.TypeDescription,
                 PrisarixDefault.Category, PrisarixDefault.SubCategoryParams, GH_ParamAccess.item)
        { }

        protected override System.Drawing.Bitmap Icon => GH_Description.Icon;

        public override Guid ComponentGuid => GH_Description.ComponentGuid;

    }
}
