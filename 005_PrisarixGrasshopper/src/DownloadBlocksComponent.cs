/*
 * Downloads blocks for one state's counties at a chosen granularity and publishes them with a
 * coordinate reference and a bound string taken from their extent. Solve prefixes each county code
 * with the state code and calls DownloadBlocks.Run. It then takes the min and max X and Y of the
 * block points to build the bound string and a WorldOrigin. When a Portion is given, it scales
 * that rectangle, runs a second download by bounds, and replaces the bound string with the scaled
 * one.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Rhino.UI;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using Prisarix.Core.Engine;
using Prisarix.Core.Process;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class DownloadBlocksComponent : GH_BeautifulComponent
    {

        public DownloadBlocksComponent()
            : base(DictionaryEn.DownloadBlocks, DictionaryEn.DownloadBlocks, DictionaryZh.DownloadBlocks, PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        { }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(DictionaryEn.StateFips, DictionaryEn.StateFips, DictionaryZh.StateFips, GH_ParamAccess.item);
            // Each county code is appended to the state code in Solve, so state "06" with county
            // "075" is requested as "06075".
            pManager.AddTextParameter(DictionaryEn.CoutyFips, DictionaryEn.CoutyFips, DictionaryEn.CoutyFips, GH_ParamAccess.list);
            // The selected granularity key reaches Solve as text at input index 2.
            pManager.AddParameter(new GH_DropdownParam(
                new[] { Core.Data.Key.BLOCK_GRANULARITY_BLOCK, Core.Data.Key.BLOCK_GRANULARITY_BLOCKGROUP, Core.Data.Key.BLOCK_GRANULARITY_TRACT },
                DictionaryEn.BlockGranularity, DictionaryEn.BlockGranularity, DictionaryZh.BlockGranularity,
                this));
            pManager.AddNumberParameter(DictionaryEn.Portion, DictionaryEn.Portion, DictionaryEn.Portion, GH_ParamAccess.item);
            // Portion is optional; Solve treats the value -1.0 as "not given", so leaving it
            // unconnected skips the second download.
            pManager[3].Optional = true;
            pManager.AddTextParameter(DictionaryEn.CacheFolder, DictionaryEn.CacheFolder, DictionaryZh.CacheFolder, GH_ParamAccess.item);
            // The cache folder is optional; when it is unconnected, null is passed to both
            // DownloadBlocks.Run calls.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output indexes are 0 blocks, 1 cut blocks, 2 bound string and 3 coordinate
            // reference; Solve writes them by these positions.
            pManager.AddParameter(new BlockParam(), DictionaryEn.BlockToSave, DictionaryEn.BlockToSave, DictionaryEn.BlockToSave, GH_ParamAccess.list);
            pManager.AddParameter(new BlockParam(), DictionaryEn.DownloadBlock, DictionaryEn.DownloadBlock, DictionaryEn.DownloadBlock, GH_ParamAccess.list);
            pManager.AddTextParameter(DictionaryEn.BoundString, DictionaryEn.BoundString, DictionaryZh.BoundString, GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
        }


        protected override void Solve(IGH_DataAccess DA)
        {
            // Sends Console output to Rhino's command line, so Console text written during the
            // downloads shows there.
            Console.SetOut(Rhino.RhinoApp.CommandLineOut);
            string stateFips = string.Empty;
            DA.GetData(0, ref stateFips);
            // The -1.0 sentinel means a Portion wired to exactly -1 is treated the same as no
            // Portion.
            var portion = -1.0;
            DA.GetData(3, ref portion);
            string cacheFolder = null;
            DA.GetData(4, ref cacheFolder);

            var countyFips = new List<string>();
            DA.GetDataList(1, countyFips);

            string bg = string.Empty;
            // A missing or empty granularity stops here with a warning, before any download, and
            // leaves every output unset.
            if (!DA.GetData(2, ref bg) || bg==string.Empty)
            {
                Warning(DictionaryEn.NoBlockGranularitySelected);
                return;
            }
            Rhino.RhinoApp.WriteLine(DictionaryEn.DownloadingBlock);

            var blocksToKeep = DownloadBlocks.Run(countyFips.Select(x => stateFips + x).ToList(), cacheFolder, bg);

            // Find the extent of the blocks for both setting and selecting
            var xCRS = from location in blocksToKeep select location.Pt.X;
            // If the download returns no blocks, Max and Min throw InvalidOperationException.
            double maxX = xCRS.Max();
            double minX = xCRS.Min();
            var yCRS = from location in blocksToKeep select location.Pt.Y;
            double maxY = yCRS.Max();
            double minY = yCRS.Min();

            // The bound of the blocks; with a Portion, the scaled rectangle's below replaces it.
            var boundString = GeoProcessing.GetBoundString(maxY, minY, maxX, minX);
            var wo = new WorldOrigin(minX, minY, maxX);
            
            DA.SetDataList(0, blocksToKeep);
            DA.SetData(3, wo);
            
            // Without a Portion, output 1 is never set and the bound string stays the full extent.
            if (portion != -1.0)
            {
                (maxY, minY, minX, maxX) = GeoProcessing.ScaleRectangle(maxY, minY, minX, maxX, portion);
                // This second download goes by the scaled bounds, not by the county list.
                var cutBlocks = DownloadBlocks.Run(maxY, minY, maxX, minX, cacheFolder, bg);
                boundString = GeoProcessing.GetBoundString(maxY, minY, maxX, minX);
                DA.SetDataList(1, cutBlocks);
            }
            // Set after the Portion branch so the bound string matches whichever rectangle was
            // used last.
            DA.SetData(2, boundString);
        }
        protected override System.Drawing.Bitmap Icon => DownloadImportIcons.DownloadBlock;

        public override Guid ComponentGuid => new Guid(DictionaryEn.BlockDownloaderGuid);
    }
}
