using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Fixed names and a null icon describing the weekday dropdown type.
    /// </summary>
    public struct WeekdayParamDescription : GH_EntityDescription
    {
        public string TypeName
        {
            get
            {
                return "Weekday";

            }
        }

        public string TypeNickname 
        { 
            get 
            {
                return "Weekday";
            } 
        }

        public string TypeDescription
        {
            get
            {
                return "Weekday";
            }
        }

        public Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Grasshopper identifies the type by this Guid in saved files, so changing it breaks
        /// loading.
        /// </summary>
        public Guid ComponentGuid
        {
            // Note that the Guid should not change
            get { return new Guid("0BF9FEC5-35B2-4B94-84B5-76037B500FCA"); }
        }
    }

    public class WeekdayParam : GH_DropdownParam
    {
        private static WeekdayParamDescription _description;

        /// <summary>
        /// The description is created once per process, shared by all instances.
        /// </summary>
        static WeekdayParam()
        {
            _description = new WeekdayParamDescription();
        }
    }
}
