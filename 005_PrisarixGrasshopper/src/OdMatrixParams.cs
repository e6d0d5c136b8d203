using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Describes Prisarix OD Matrix Param
    /// </summary>
    public struct OdMatrixDescription : GH_EntityDescription
    {
        /// <summary>
        /// Gets name of type that appears in GH_Wiki.
        /// </summary>
        public string TypeName => "OD Matrix";

        /// <summary>
        /// Gets the nickname of type.
        /// </summary>
        public string TypeNickname => "OD Matrix";

        /// <summary>
        /// Gets a short description of type.
        /// </summary>
        public string TypeDescription => "OD Matrix";

        /// <summary>
        /// Gets the icon for this instance.
        /// </summary>
        public System.Drawing.Bitmap Icon => Resources.PrisarixOriginDestinationGH;

        /// <summary>
        /// Gets Guid of this instance.
        /// </summary>
        public Guid ComponentGuid => new Guid("b12fb657-fe4e-4e93-a82c-30f780435085");

    }

    /// <summary>
    /// Prisarix Param for OD Matrix
    /// </summary>
    public class OdMatrixParam : PrisarixParam<GH_OdMatrix, OdMatrixDescription>
    {
    }
}
