/*
 * Retargets a list of blocks onto a street network: Solve reads the blocks, an ordered list of
 * target points and one street network, converts the points to single-precision Point3f, and hands
 * all three to LocationExtension.TransformResolution, whose result becomes the only output. The
 * companion info class holds the static GUID, names and descriptions that the constructor and both
 * registration methods read. The order of AddParameter calls in RegisterInputParams fixes the
 * indexes 0, 1 and 2 that Solve reads.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Point3f = Prisarix.Core.Data.Point3f;

namespace PrisarixV2Grasshopper
{
    public class TransformTazResolutionComponent : GH_BeautifulComponent
    {
        public TransformTazResolutionComponent() : base(TransformTazResolutionComponentInfo.ComponentInfo.Base.Name,
                 TransformTazResolutionComponentInfo.ComponentInfo.Base.NickName,
                 TransformTazResolutionComponentInfo.ComponentInfo.Base.Description,
                 PrisarixDefalut.Category,
                 PrisarixDefalut.SubCateogryUtilities)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), TransformTazResolutionComponentInfo.blocks.Name, TransformTazResolutionComponentInfo.blocks.NickName, TransformTazResolutionComponentInfo.blocks.Description, GH_ParamAccess.list);

            pManager.AddPointParameter(TransformTazResolutionComponentInfo.originalNodes.Name, TransformTazResolutionComponentInfo.originalNodes.NickName, TransformTazResolutionComponentInfo.originalNodes.Description, GH_ParamAccess.list);
            // Registered third and as a single item, so Solve reads it with GetData at index 2
            // rather than as a list.
            pManager.AddParameter(new StreetNetworkParam(), TransformTazResolutionComponentInfo.streetNetworkGeh.Name, TransformTazResolutionComponentInfo.TAZ.NickName, TransformTazResolutionComponentInfo.streetNetworkGeh.Description, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), TransformTazResolutionComponentInfo.Block.Name, TransformTazResolutionComponentInfo.Block.NickName, TransformTazResolutionComponentInfo.Block.Description, GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            List<Location> blocks = new List<Location>();
            List<Point3d> originalNodes = new List<Point3d>();
            // If the input holds no network, GetData leaves this null, and it is passed on to
            // TransformResolution as null.
            StreetNetwork streetNetwork = null;
            DA.GetDataList(0, blocks);
            DA.GetDataList(1, originalNodes);
            DA.GetData(2, ref streetNetwork);

            // Select keeps the target points in input order, which the Target Nodes description
            // says matters. Each double is narrowed to float, so large coordinates round:
            // 500000.123 becomes 500000.125, because floats near 500000 are spaced 1/32 apart.
            var newBlock = LocationExtension.TransformResolution(blocks, originalNodes.Select(t => new Point3f((float)t.X, (float)t.Y, (float)t.Z)).ToList(), streetNetwork);
            DA.SetDataList(0, newBlock);
        }

        #region Properties
        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => TransformTazResolutionComponentInfo.ComponentInfo.Base.Guid;
        #endregion
    }

    public class TransformTazResolutionComponentInfo
    {
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, which
        /// ComponentGuid returns, so changing it breaks existing files that use the component.
        /// </summary>
        public static ComponentInfo ComponentInfo = new ComponentInfo(Guid.Parse("fbdb6239-3b66-4bf2-a99c-896d668e363c"), "Transform Block", "Transforms Blocks (.blocks).", "Transforms Blocks (.blocks). Add a transformation to reposition TAZ from one model to another.");

        public static ParameterInfo TAZ = new ParameterInfo("Input Block", "Input Block", "TAZ (.taz) file.");
        public static ParameterInfo streetNetworkGeh = new ParameterInfo("Street Network", "Street Network", "Street Network (.urb) file.");
        public static ParameterInfo originalNodes = new ParameterInfo("Target Nodes", "Target Nodes", "A list of street nodes (corresponding to a street network) to be translocated to; order matters.");
        public static ParameterInfo blocks = new ParameterInfo("Input Block", "Input Block", "Block (.blocks) file.");

        public static ParameterInfo Block = new ParameterInfo("Transformed Block", "Transformed Block", "Transformed Block (.blocks) file.");
    }
}
