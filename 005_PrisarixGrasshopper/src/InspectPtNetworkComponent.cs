/*
 * Shows a public transit network as curves and points, each with matching metadata, in the Rhino
 * frame of a WorldOrigin. SolveInstance gets the projection code and world transform from the
 * origin and turns every route in the network's router database into a curve paired with a
 * metadata entry. It then filters those edges by transit type or, when no type is given, drops
 * road edges. Stops are extracted separately and can be filtered by their position in the stop
 * list. Curve and metadata lists stay index-aligned through every filter step.
 */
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

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PublicTransitNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddIntegerParameter("TransitType", "TransitType", "0:bus,1:rail(light rail),2:subway,3:ferry, 4:fake", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Id", "Id", "Filter on Edge Id or Stop Id. <PtEdge>E_id, <PtStop>S_id.", GH_ParamAccess.list);

            // Both filters are optional. Empty lists give the default behaviour: every non-road
            // edge and every stop.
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
            // Both extraction helpers receive the same projection code and world transform, so
            // edges and stops line up. The third value is unused.
            var (projCrs, fromProjEpsg, _) = wo.GetUtmVector();
            // The origin is output first, so it is available even when later steps produce
            // nothing.
            DA.SetData(4, wo);

            TransitNetwork network = new TransitNetwork();
            // If no network arrives, the empty TransitNetwork created above is used.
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
                // Type codes as the input says: 0 bus, 1 light rail, 2 subway, 3 ferry, 4 links
                // between stops.
                var typeNames = filterTypes.Select(t => new[] { TransitMode.Bus, TransitMode.LightRail, TransitMode.Subway, "ferry", "link" }.ElementAtOrDefault(t)).ToList();
                // Keeps, in order, the indices whose transit-type metadata string is among the
                // requested names. For example, the input [0, 2] keeps bus and subway edges and
                // drops road and every other type.
                var kept = Enumerable.Range(0, allEdgeMeters.Count).Where(i => typeNames.Contains(allEdgeMeters[i][Key.PRISARIX_TRANSIT_TYPE].ToString())).ToList();
                edgeCrvs = kept.Select(i => allEdgeCrvs[i]).ToList();
                edgeMeters = kept.Select(i => allEdgeMeters[i]).ToList();
                // Reassigning the lists lets the shared output calls below send the result of
                // whichever branch ran.
                allEdgeCrvs = edgeCrvs;
                allEdgeMeters = edgeMeters;

            }
            else
            {
                // With no type filter, road-type edges are dropped, so by default only transit
                // lines are shown. The loop runs backwards so RemoveAt does not shift unvisited entries.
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
                // The Id filter is applied only to stops here. It compares each Id with the stop's
                // position in the extracted list, so the input [0, 3] keeps the first and fourth
                // stops. The same predicate on the metadata list keeps each stop paired with its
                // metadata.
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
