/*
 * Reads an OD matrix from a file path and outputs it. SolveInstance collects the path and the
 * block list, creates an empty PrisarixODMatrix and lets its LoadFromFile fill it from both, then
 * sets it on the single output. Unlike the neighbouring components, it derives from plain
 * GH_Component and keeps the default attributes.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.UI;

using System.IO;

namespace Prisarix.Grasshopper
{
    public class LoadOdMatrixComponent : GH_Component
    {
        public LoadOdMatrixComponent()
          : base("LoadOdMatrix", "LoadOdMatrix", "LoadOdMatrix", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path", "Path", "Path", GH_ParamAccess.item);
            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new OdMatrixParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = string.Empty;
            var blocks = new List<Location>();

            DA.GetData(0, ref path);
            // The blocks are passed to LoadFromFile together with the path; if the input is
            // unconnected, the list arrives empty.
            DA.GetDataList(1, blocks);

            var od = new PrisarixODMatrix();
            od.LoadFromFile(path, blocks);

            DA.SetData(0, od);
        }

        protected override Bitmap Icon => Util.Img24.LoadOD;

        public override System.Guid ComponentGuid => new Guid("3CDAF313-EB3E-4FA2-A244-7AA38D45E35F");
    }
}
