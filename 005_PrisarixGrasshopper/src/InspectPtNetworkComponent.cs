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
    /// Inspect transit network
    /// </summary>
    public class InspectPtNetworkComponent : GH_BeautifulComponent
    {
        public InspectPtNetworkComponent()
            : base("Inspect Transit Network", "Inspect PtNetwork",
                  "Prisarix Inspector for Public Transit. By default it displays all lines and stops/stations.",
                  PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// TransitType and Id are optional. An empty list means that filter is not applied.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PublicTransitNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddIntegerParameter("TransitType", "TransitType", "0:bus,1:rail(light rail),2:subway,3:ferry, 4:fake", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Id", "Id", "Filter on Edge Id or Stop Id. <PtEdge>E_id, <PtStop>S_id.", GH_ParamAccess.list);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("PtEdges", "PtEdge", "PtEdge", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Metadata", "Metadata", "PtEdge Metadata", GH_ParamAccess.list);
            pManager.AddPointParameter("PtStops", "PtStop", "PtStop", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Metadata", "Metadata", "PtStop Metadata", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WorldOrigin wo = new WorldOrigin();
            DA.GetData(1, ref wo);
            // projCrs picks the projected system, and fromProjEpsg maps it into the local Rhino
            // frame. Edges and stops both use this pair.
            var (projCrs, fromProjEpsg, _) = wo.GetUtmVector();
            DA.SetData(4, wo);

            TransitNetwork network = new TransitNetwork();
            DA.GetData(0, ref network);

            List<int> filterTypes = new List<int>();
            DA.GetDataList(2, filterTypes);
            List<int> filterIds = new List<int>();
            DA.GetDataList(3, filterIds);

            // Process result
            var (allEdgeCrvs, allEdgeMeters) = PrisarixGhHelpers.ExtractRoutesToRhinoCurves(network.RouterDb, projCrs, fromProjEpsg, network.RouteMetaDict);


            // Filter by Ids
            // edge
            var edgeCrvs = new List<PolylineCurve>();
            var edgeMeters = new List<Metadata>();
            if (filterTypes.Count > 0)
            {
                // sort for #no-transfer first
                var groups = allEdgeCrvs.Select((crv, index) => (crv, meta: allEdgeMeters[index])).OrderBy(x => x.meta[Key.ROUTE_TRANSFER_INT]);
                edgeMeters = groups.Select(x => x.meta).ToList();
                edgeCrvs = groups.Select(x => x.crv).ToList();

                // The values are sorted in descending order and then de-duplicated, so
                // filterTypes[0] is always the largest value left. For example, [1,3,3,0] becomes
                // [3,1,0].
                filterTypes.Sort();
                filterTypes.Reverse();
                filterTypes = filterTypes.Distinct().ToList();
                // The loop walks backwards so RemoveAt does not shift entries it has not visited
                // yet. A kept edge uses up its matching value, so at most one edge is kept per
                // value. Once the list is empty, every remaining edge is removed.
                for (int i = edgeMeters.Count - 1; i >= 0; i--)
                {
                    if (filterTypes.Count == 0)
                    {
                        edgeCrvs.RemoveAt(i);
                        edgeMeters.RemoveAt(i);
                    }
                    else if (Convert.ToInt64(edgeMeters[i][Key.EDGE_ID]) != filterTypes[0])
                    {
                        edgeCrvs.RemoveAt(i);
                        edgeMeters.RemoveAt(i);
                    }
                    else
                    {
                        filterTypes.RemoveAt(0);
                    }
                }
                allEdgeCrvs = edgeCrvs;
                allEdgeMeters = edgeMeters;

            }
            else
            {
                // With no type filter, road-type edges are dropped, so by default only transit
                // lines are shown. The loop runs backwards for the same reason as above.
                for (int i = allEdgeCrvs.Count - 1; i >= 0; i--)
                {
                    if (allEdgeMeters[i][Key.PRISARIX_TRANSIT_TYPE].ToString() == Key.TRANSIT_TYPE_ROAD)
                    {
                        allEdgeCrvs.RemoveAt(i);
                        allEdgeMeters.RemoveAt(i);
                    }
                }
            }




            DA.SetDataList(0, allEdgeCrvs);
            DA.SetDataList(1, allEdgeMeters);

            // Stops
            var (transitStops, transitStopMeters) = PrisarixGhHelpers.ExtractRhinoStopPoints(network, projCrs, fromProjEpsg);

            if (filterIds.Count > 0)
            {
                // This filter matches list positions, not ids stored in the metadata. Points and
                // metadata are filtered by the same indices, so they stay paired. Values outside
                // the list match nothing.
                transitStops = transitStops.Where(((pt, index) => filterIds.Contains(index))).ToList();
                transitStopMeters = transitStopMeters.Where(((meta, index) => filterIds.Contains(index))).ToList();
            }

            DA.SetDataList(2, transitStops);
            DA.SetDataList(3, transitStopMeters);


        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.InspectTransitNetwork;

        public override Guid ComponentGuid => new Guid("B43B9E45-B0F2-47FF-89B6-36DFD53AA8AD");
    }

}
