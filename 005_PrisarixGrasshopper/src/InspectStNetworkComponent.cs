/*
 * Shows a street network as world-frame curves, each with one metadata entry, in the frame set by
 * a WorldOrigin. SolveInstance projects the raw network edges with the origin's projection, maps
 * each edge to a Rhino curve and wraps each raw metadata record. If Ids are given, it keeps only
 * the edges whose list position is in the Id input.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Inspect street network
    /// </summary>
    public class InspectStNetworkComponent : GH_BeautifulComponent
    {
        public InspectStNetworkComponent()
            : base("Inspect Street Network", "Inspect StNetwork",
                  "Prisarix Inspector for street network. By default it displays all streets.",
                  PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddIntegerParameter("Id", "Id", "Filter on Edge Id. <StEdge>E_id", GH_ParamAccess.list);

            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("StEdges", "StEdge", "StEdge", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Metadata", "Metadata", "StEdge Metadata", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WorldOrigin wo = new WorldOrigin();
            DA.GetData(1, ref wo);
            var (projCrs, toWorld, _) = wo.GetUtmVector();
            // The origin is output before the null check below, so it still reaches output 2 when
            // no network is connected.
            DA.SetData(2, wo);

            StreetNetwork network = null;
            DA.GetData(0, ref network);
            // Without a network, the edge and metadata outputs stay empty.
            if (network is null) return;

            List<int> filterIds = new List<int>();
            DA.GetDataList(2, filterIds);

            var (edges, stMeters) = network.ExtractRaw(projCrs);


            // Filter by Ids
            IEnumerable<PolylineCurve> edgeCrvs = edges.Select(x => x.ToRhinoCurve(toWorld));
            IEnumerable<Metadata> edgeMeterCollection = stMeters.Select(x => new Metadata(x));

         
            if (filterIds.Count > 0)
            {
                // Ids are matched against list positions, and the same test on both sequences
                // keeps curve i paired with metadata i. For example, Id [1] keeps only the second
                // edge.
                edgeCrvs = edgeCrvs.Where(((crv, index) => filterIds.Contains(index))).ToList();
                edgeMeterCollection = edgeMeterCollection.Where(((meta, index) => filterIds.Contains(index))).ToList();

            }

            DA.SetDataList(0, edgeCrvs);
            DA.SetDataList(1, edgeMeterCollection);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.InspectStreetNetwork;

        public override Guid ComponentGuid => new Guid("2A29E538-6416-41D1-B224-FB286AFBD2C1");
    }

}
