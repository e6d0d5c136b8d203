/*
 * A persistent geometry parameter for goo type T, placed in the tertiary exposure. Its name,
 * nickname, description, icon and Guid come from a D description created once per T and D pair
 * before the instance constructor reads it. Both pick prompts return cancel, so picking in Rhino
 * yields no values.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;

using Prisarix.Core;

namespace Prisarix.Grasshopper
{
    public class PrisarixPersistentParam<T, D> : GH_PersistentGeometryParam<T> where T : class, IGH_GeometricGoo where D : GH_EntityDescription, new()
    {
        public static GH_EntityDescription GH_Description;

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }

        static PrisarixPersistentParam()
        {
            GH_Description = new D();

        }

        public PrisarixPersistentParam()
          : base(new GH_InstanceDescription(GH_Description.TypeName, GH_Description.TypeNickname, GH_Description.TypeDescription,
                                            PrisarixDefault.Category, PrisarixDefault.SubCategoryParams))
        { }

        protected override System.Drawing.Bitmap Icon => GH_Description.Icon;

        public override Guid ComponentGuid => GH_Description.ComponentGuid;

        #region Custom UI

        /// <summary>
        /// No Rhino picking is offered, and values is left untouched.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<T> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref T value)
        {
            return GH_GetterResult.cancel;
        }

        #endregion

    }
}
