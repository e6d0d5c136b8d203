/*
 * Writes a list of Location blocks to a file with protobuf-net serialization. SolveInstance reads
 * the blocks, a target path and an Overwrite toggle. When the toggle is off and the file exists,
 * it reports an error, sets Validity to false and writes nothing. Otherwise it creates or
 * truncates the file, serializes the list into it, and outputs true along with the path.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OsmSharp;
using OsmSharp.Complete;
using OsmSharp.Streams;
using OsmSharp.Streams.Filters;
using OsmSharp.Tags;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;

namespace Prisarix.Grasshopper
{
    public class SaveBlocksComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// Initializes a new instance of the SaveBlocksComponent class.
        /// </summary>
        public SaveBlocksComponent() : base(nameof(SaveBlocksComponent), nameof(SaveBlocksComponent), nameof(SaveBlocksComponent), PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities) { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
            pManager.AddTextParameter("Path", "Path", "Path", GH_ParamAccess.item);
            // Overwrite is a toggle parameter that defaults to false, so an existing file is left
            // alone unless it is switched on.
            pManager.AddParameter(new GH_ToggleParam("Overwrite", "Overwrite", "Overwrite", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Validity", "Validity", "Validity", GH_ParamAccess.item);
            pManager.AddTextParameter("Path", "Path", "Path", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Input
            var blocks = new List<Location>();
            var path = string.Empty;
            var overwrite = false;

            DA.GetDataList(0, blocks);
            DA.GetData(1, ref path);
            DA.GetData(2, ref overwrite);

            // On the refusal path only Validity is set, and the Path output stays empty.
            if (!overwrite)
            {
                if (System.IO.File.Exists(path))
                {
                    Error("The file already exists.");
                    DA.SetData(0, false);
                    return;
                }
            }
            if (overwrite || !System.IO.File.Exists(path))
            {
                // File.Create makes the file or truncates an existing one, and the using block
                // closes the stream even if serialization throws.
                using (var file = System.IO.File.Create(path))
                {
                    ProtoBuf.Serializer.Serialize(file, blocks);
                }
                DA.SetData(0, true);
                DA.SetData(1, path);
            }

        }

        protected override System.Drawing.Bitmap Icon { get { return Bitmaps.Save; } }

        public override Guid ComponentGuid
        {
            get { return new Guid("35C270F8-049C-4154-B2C8-4882D1EFC0DB"); }
        }
    }
}
