/*
 * Grasshopper data wrapper for PrisarixODMatrix values described by OdMatrixDescription,
 * inheriting all behaviour from GH_Entity.
 */
using GH_IO.Serialization;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class GH_OdMatrix : GH_Entity<PrisarixODMatrix, OdMatrixDescription>
    {

    }
}
