/*
 * Computes travel times between city blocks over a street network and spreads aggregate trips
 * across individual blocks, as two Grasshopper components. The first snaps every block to the
 * routing graph once, then works through the requested blocks in batches of 50. For each of three
 * modes it runs a one-to-many route search and stores the results in a per-block time matrix. The
 * second matches each block to its nearest trip endpoint after projecting both sets into the same
 * rotated UTM frame. It then splits every trip into copies whose origin and destination blocks are
 * drawn at random, weighted by activity.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Fills TravelTimeToOtherBlocks on each selected block, in place, and passes the same block
    /// objects back out.
    /// </summary>
    public class PreProcessBlocksComponent : GH_BeautifulComponent
    {
        public PreProcessBlocksComponent()
            : base(v._0034,
                   v._0034,
                   v._0034,
                PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        { }
        /// <summary>
        /// Input 2 is an optional list of block indices that says which blocks get a time matrix;
        /// it is not a count.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), v._1, v._1, v._1, GH_ParamAccess.list);
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddIntegerParameter(v._4, v._4, v._4, GH_ParamAccess.list);
            pManager[2].Optional = true;
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), v._18, v._18, v._18, GH_ParamAccess.list);
        }

        /// <summary>
        /// Routing points are resolved once for all blocks, so every selected block can route to
        /// every other block without snapping again.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Sends Console output to Rhino's command line, so the batch messages below show up
            // there.
            Console.SetOut(Rhino.RhinoApp.CommandLineOut);
            List<Prisarix.Core.Data.Location> blocks = new List<Prisarix.Core.Data.Location>();
            List<int> batch_size = new List<int>();
            DA.GetDataList(0, blocks);
            Prisarix.Core.Data.StreetNetwork graph = new Prisarix.Core.Data.StreetNetwork();
            DA.GetData(1, ref graph);

            // With no index list given, every block from 0 to Count-1 is processed.
            if (!DA.GetDataList(2, batch_size))
            {
                batch_size = Enumerable.Range(0, blocks.Count).ToList();
            }

            Prisarix.Core.Process.WorldOrigin origin = new Prisarix.Core.Process.WorldOrigin();
            DA.GetData(3, ref origin);
            // Item1 of the helper's result is used as the EPSG code for every LatLongToUTM
            // projection in this method.
            var utm_results = PrisarixGhHelpers.GetUtmVector(origin);
            var utm_epsg = utm_results.Item1;
            var targetPoints = blocks.Select(b => b).ToList();

            var profiles = new[] {
                Prisarix.Core.Process.RoutingExtension.GetProfile(0, false, false),
                Prisarix.Core.Process.RoutingExtension.GetProfile(1, false, false),
                Prisarix.Core.Process.RoutingExtension.GetProfile(2, false, false), 
                Prisarix.Core.Process.RoutingExtension.GetProfile(3, false, false)};

            var targets = targetPoints.Select(p => p.Pt).ToArray();

            var pointCloud = new Prisarix.Core.Data.PointCloud(targetPoints.Select(pt => Prisarix.Core.Process.GeoProjector.LatLongToUTM(pt.Pt, utm_epsg)));


            var watch = System.Diagnostics.Stopwatch.StartNew();
            watch.Start();

            var router = new Itinero.Router(graph.RouterDb);
            List<int> invalidPoints = null;
            // Itinero's Coordinate takes latitude first, so Y goes before X. Points that cannot be
            // snapped within 500 are left out of the returned array and their block indices are
            // reported in invalidPoints. nearby therefore holds only resolved points, in block
            // order.
            var nearby = Prisarix.Core.Process.RoutingExtension.Resolve_ParallelResolve( 
                router, new[] { profiles[0], profiles[1], profiles[2] }, targets.Select(p => new Itinero.LocalGeo.Coordinate(p.Y, p.X)).ToArray(), 500, out invalidPoints, false).ToList();

            List<Itinero.RouterPoint> res_temp = new List<Itinero.RouterPoint>();
            res_temp.AddRange(nearby);

            // Nulls go back in at ascending positions so that res_temp lines up with block
            // indices. For example, with 5 blocks and blocks 1 and 3 invalid, [a,b,c] becomes
            // [a,null,b,c] and then [a,null,b,null,c]. Any other order would shift the later
            // entries.
            foreach (var invalid in invalidPoints.OrderBy(p => p))
            {
                res_temp.Insert(invalid, null);
            }

            Prisarix.Core.Process.Utility.WriteTimeAndRestart(watch, "Precalculate RouterPointer");

            // Takes the diagonal entry for each mode from the duration table and scales it by 60,
            // matching the division by 60 applied to the returned weights. The loop below reads
            // four entries, so the table needs at least four rows.
            var dists = Enumerable.Range(0, Prisarix.Core.Data.Key.DURATION_LEVELS_BY_MODE.GetLength(0))
                .Select(i => (float)Prisarix.Core.Data.Key.DURATION_LEVELS_BY_MODE[i, i] * 60)
                .ToArray();

            var radii = dists.Select((d, i) => d).ToArray();

            // total_iter only drives the progress display and the batch label.
            var batchSize = 50;
            int iter = 0;
            var total_iter = batch_size.Count / batchSize + 1;
            foreach (var batch in Prisarix.Core.Process.Utility.Partition(batch_size, batchSize))
            {
                iter++;
                // The bar starts at 0.1 and the batches fill the remaining 0.9. For example, batch
                // 1 of 3 shows 0.1 + 1/3 × 0.9 = 0.4.
                Prisarix.Core.Process.Utility.UpdateEtoProgressBar(0.1 + ((double)iter / (double)total_iter) * 0.9);
                Console.WriteLine($"Batch {iter}/{total_iter}");
                foreach (var index in batch)
                {
                    var block = blocks[index];
                    // Row i holds mode i and column j holds target block j. A fresh matrix
                    // replaces any earlier one on this block.
                    block.TravelTimeToOtherBlocks = new int[4,blocks.Count];

                    for (int i = 0; i < 4; i++)
                    {
                        pointCloud.FindNearbyIndices(Prisarix.Core.Process.GeoProjector.LatLongToUTM(block.Pt, utm_epsg), radii[i]);
                        // Entries stay -1 when the target was not reached, was not resolved, or
                        // the mode was not routed.
                        var temp = Enumerable.Repeat(-1, blocks.Count).ToArray();

                        // Only modes 0 to 2 are routed, so row 3 stays all -1. A block whose own
                        // point did not resolve also gets -1 in every row.
                        if (i < 3 && res_temp[index] != null)
                        {
                            // Returns one weight per element of nearby, in the same order.
                            // dists[i] limits how far the search goes.
                            var weights = Prisarix.Core.Process.RoutingExtension.CalculateWeights_OneToMany_Calculate(
                               router,
                               profiles[i],
                               res_temp[index],
                               nearby.ToArray(),
                               dists[i]).ToList();

                            // Maps each position in nearby back to its block index by skipping the
                            // invalid indices, which matches the compacted order built above.
                            var resolvedIndex = Enumerable.Range(0, blocks.Count).Except(invalidPoints).ToList();

                            for (int j = 0; j < resolvedIndex.Count(); ++j)
                            {
                                // float.MaxValue marks a target that could not be reached within
                                // the limit.
                                if (weights[j] != float.MaxValue)
                                {
                                    // The weight is cast to int before the division, so the result
                                    // truncates. For example, 125.7 becomes 125 and then 2.
                                    temp[resolvedIndex[j]] = (int)weights[j] / 60;
                                }
                            }
                        }

                        for (int j = 0; j < blocks.Count(); j++)
                        {
                            block.TravelTimeToOtherBlocks[i,j] = temp[j];
                        }
                    }
                }
                // Prints the time spent on this batch and restarts the stopwatch for the next one.
                Prisarix.Core.Process.Utility.WriteTimeAndRestart(watch, "Travel Time");
            }

            // The output list holds the same block objects as the input, now carrying their
            // matrices.
            DA.SetDataList(0, blocks);
        }

        /// <summary>
        /// Builds a lat/lon box around pt on a spherical Earth. One radian of arc equals
        /// earthRadius metres of latitude, and a degree of longitude shrinks by cos(latitude). For
        /// example, a radius of 1000 gives a deltaLat of about 0.008993°, and at 60° latitude the
        /// deltaLon doubles to about 0.017986°. Note the order of the returned tuple: lonMin,
        /// lonMax, latMax, latMin.
        /// </summary>
        public (double lonMin, double lonMax, double latMax, double latMin) GetBoundaryLatLon(Itinero.LocalGeo.Coordinate pt, double radius, double earthRadius = 6371000)
        {
            // 計算緯度
            double deltaLat = ((radius / earthRadius) * (180 / Math.PI));
            double lat_max = (pt.Latitude + deltaLat);
            double lat_min = (pt.Latitude - deltaLat);

            // 計算經度
            double deltaLon = ((radius / (earthRadius * Math.Cos(pt.Latitude * Math.PI / 180))) * (180 / Math.PI));
            double lon_min = (pt.Longitude - deltaLon);
            double lon_max = (pt.Longitude + deltaLon);

            return (lon_min, lon_max, lat_max, lat_min);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid(v._935);
    }

    /// <summary>
    /// Outputs new trip copies and cloned blocks; the input trips and blocks are not modified.
    /// </summary>
    public class ReDistributeTripsComponent : GH_BeautifulComponent
    {
        public ReDistributeTripsComponent()
            : base(v._981,
                   v._981,
                   v._981,
                PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), v._29, v._29, v._29, GH_ParamAccess.list);
            pManager.AddParameter(new BlockParam(), v._54, v._54, v._54, GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());

            // Inputs 3 to 10 are per-block weights for each activity type, indexed by block
            // position. Each list needs at least one entry per block.
            pManager.AddNumberParameter(v._41, v._41, v._41, GH_ParamAccess.list);
            pManager.AddNumberParameter(v._37, v._37, v._37, GH_ParamAccess.list);
            pManager.AddNumberParameter(v._17, v._17, v._17, GH_ParamAccess.list);
            pManager.AddNumberParameter(v._13, v._13, v._13, GH_ParamAccess.list);
            pManager.AddNumberParameter(v._25, v._25, v._25, GH_ParamAccess.list);
            pManager.AddNumberParameter(v._19, v._19, v._19, GH_ParamAccess.list);
            pManager.AddNumberParameter(v._23, v._23, v._23, GH_ParamAccess.list);
            pManager.AddNumberParameter(v._25, v._25, v._25, GH_ParamAccess.list);


            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), v._29, v._29, v._29, GH_ParamAccess.list);
            pManager.AddParameter(new BlockParam(), v._54, v._54, v._54, GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Prisarix.Core.Data.Trip> trips = new List<Prisarix.Core.Data.Trip>();
            DA.GetDataList(0, trips);

            List<Prisarix.Core.Data.Location> locGiven = new List<Prisarix.Core.Data.Location>();
            DA.GetDataList(1, locGiven);

            Prisarix.Core.Process.WorldOrigin origin = new Prisarix.Core.Process.WorldOrigin();
            DA.GetData(2, ref origin);
            var utm_results = PrisarixGhHelpers.GetUtmVector(origin);
            var utm_epsg = utm_results.Item1;
            var toOriginRotation = utm_results.Item2;


            List<double> home = new List<double>();
            // A weight input left empty defaults to 1.0 for every block, which makes that activity
            // uniform across blocks.
            if (!DA.GetDataList(3, home)) { home = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };
            List<double> work = new List<double>();
            if (!DA.GetDataList(4, work)) { work = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };
            List<double> school = new List<double>();
            if (!DA.GetDataList(5, school)) { school = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };
            List<double> shopping = new List<double>();
            if (!DA.GetDataList(6, shopping)) { shopping = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };
            List<double> recreation = new List<double>();
            if (!DA.GetDataList(7, recreation)) { recreation = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };
            List<double> meal = new List<double>();
            if (!DA.GetDataList(8, meal)) { meal = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };
            List<double> other = new List<double>();
            if (!DA.GetDataList(9, other)) { other = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };
            List<double> transit = new List<double>();
            if (!DA.GetDataList(10, transit)) { transit = Enumerable.Repeat(1.0, locGiven.Count).ToList(); };


            // Keys are the activity strings stored on trips. A trip whose OriginActivity or
            // DestinationActivity is not one of these eight keys will fail the lookup further
            // down.
            var weightDict = new Dictionary<string, List<double>>();
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_HOME] = home;
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_WORK] = work;
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_SCHOOL] = school;
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_SHOPERR] = shopping;
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_SOCIALREC] = recreation;
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_MEAL] = meal;
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_OTHER] = other;
            weightDict[Prisarix.Core.Data.Key.ACTIVITY_TRANSIT] = transit;

            // Collects the distinct trip endpoints. loc and filteredLocPt stay parallel, so cloud
            // indices map straight back to loc.
            var loc = trips.Select(t => t.OriginLocation).ToList();
            loc.AddRange(trips.Select(t => t.DestinationLocation));
            loc = loc.Distinct().ToList();

            var filteredLocPt = new List<Prisarix.Core.Data.Point3f>();

            for (int i = 0; i < loc.Count; ++i)
            {
                var pt = GeoProjector.LatLongToUTM(loc[i].Pt, utm_epsg).ToPoint3d();
                // Both point sets get the same UTM projection and rotation, so the distances
                // between them are comparable.
                pt.Transform(toOriginRotation);
                filteredLocPt.Add(pt.ToPoint3f());
            }

            var givenLocPt = new List<Prisarix.Core.Data.Point3f>();
            for (int i = 0; i < locGiven.Count; ++i)
            {
                // ID and Index are overwritten on copies so that the output blocks and the trip
                // indices agree with the input order; the caller's blocks keep theirs.
                locGiven[i] = ProtoBuf.Serializer.DeepClone(locGiven[i]);
                locGiven[i].ID = $"LocatedBlock_{i}"; locGiven[i].Index = i;
                var pt = GeoProjector.LatLongToUTM(locGiven[i].Pt, utm_epsg).ToPoint3d();
                pt.Transform(toOriginRotation);
                givenLocPt.Add(pt.ToPoint3f());
            }

            var tree = new Prisarix.Core.Data.PointCloud(filteredLocPt);
            var locPtTree = new Prisarix.Core.Data.PointCloud(givenLocPt);

            var dict = new Dictionary<Prisarix.Core.Data.Location, List<int>>();

            for (int i = 0; i < filteredLocPt.Count; ++i)
            {
                dict[loc[i]] = new List<int>();
            }

            // Each block goes to its single nearest trip endpoint. An endpoint can collect many
            // blocks or none.
            for (int i = 0; i < givenLocPt.Count; ++i)
            {
                var pt = givenLocPt[i];
                var result = tree.ClosestPoint(pt);
                dict[loc[result]].Add(i);
            }

            var invalidDictIndex = new List<int>();
            for (int i = 0; i < filteredLocPt.Count; ++i)
            {
                if (dict[loc[i]].Count == 0) { invalidDictIndex.Add(i); }
            }


            // An endpoint left without blocks borrows its nearest block. After this step every
            // list is non-empty, so the randomizers below always have at least one entry. A
            // borrowed block can then belong to more than one endpoint.
            foreach (var toBeCorrected in invalidDictIndex)
            {
                var pt = filteredLocPt[toBeCorrected];
                var result = locPtTree.ClosestPoint(pt);
                dict[loc[toBeCorrected]].Add(result);
            }

            var outputTrips = new List<Prisarix.Core.Data.Trip>();
            for (int i = 0; i < trips.Count; ++i)
            {
                var targetTrip = trips[i];
                // The trip is split into at least as many copies as its larger block list, and at
                // least as many as its whole population. For example, 3 origin blocks, 5
                // destination blocks and a population of 2.7 give popN = 5, and each copy carries
                // 2.7 / 5 = 0.54.
                var popN = Math.Max(
                                Math.Max(dict[targetTrip.OriginLocation].Count,
                                dict[targetTrip.DestinationLocation].Count),
                                (int)targetTrip.Population);

                var oriLoc = dict[targetTrip.OriginLocation];
                var oriActi = weightDict[targetTrip.OriginActivity];
                var oriWeights = oriLoc.Select(k => oriActi[k]).ToList();

                // If the selected weights are all zero, they become uniform, so the scaling below
                // never divides by a zero maximum.
                if (oriWeights.Sum() == 0) { oriWeights = Enumerable.Repeat(1.0, oriWeights.Count).ToList(); }

                var oriRdm = new Weighted_Randomizer.StaticWeightedRandomizer<int>();
                var oriMax = oriWeights.Max();
                for (int j = 0; j < oriLoc.Count; j++)
                {
                    // Weights are scaled to integers for the randomizer relative to the largest,
                    // which maps to Int32.MaxValue, so the odds follow the weights. A weight below
                    // about 4.7e-10 of the largest truncates to 0.
                    var weight = (int)(oriWeights[j] / oriMax * Int32.MaxValue);
                    // A scaled value that comes out negative is set to Int32.MaxValue, so the
                    // randomizer never receives a negative weight.
                    if (weight < 0) { weight = Int32.MaxValue; };
                    oriRdm.Add(oriLoc[j], weight);
                }

                var desLoc = dict[targetTrip.DestinationLocation];
                var desActi = weightDict[targetTrip.DestinationActivity];
                var desWeights = desLoc.Select(k => desActi[k]).ToList();

                // This mirrors the origin side: all-zero destination weights become uniform.
                if (desWeights.Sum() == 0) { desWeights = Enumerable.Repeat(1.0, desWeights.Count).ToList(); }

                var desRdm = new Weighted_Randomizer.StaticWeightedRandomizer<int>();
                var desMax = desWeights.Max();
                for (int j = 0; j < desLoc.Count; j++)
                {
                    var weight = (int)(desWeights[j] / desMax * Int32.MaxValue);
                    if (weight < 0) { weight = Int32.MaxValue; };
                    desRdm.Add(desLoc[j], weight);
                }

                // Each copy draws its origin and destination independently and with replacement.
                // The same block can appear in several copies.
                for (int j = 0; j < popN; ++j)
                {
                    var trip = new Prisarix.Core.Data.Trip(targetTrip);
                    trip.Population = targetTrip.Population / popN;
                    var oriIndex = oriRdm.NextWithReplacement();
                    trip.OriginLocation = locGiven[oriIndex];
                    // Index was set to the block's position above, so it equals oriIndex and
                    // indexes the output block list.
                    trip.OriginLocationIndex = locGiven[oriIndex].Index;

                    var desIndex = desRdm.NextWithReplacement();
                    trip.DestinationLocation = locGiven[desIndex];
                    trip.DestinationLocationIndex = locGiven[desIndex].Index;

                    outputTrips.Add(trip);
                }


            }

            DA.SetDataList(0, outputTrips);
            // Outputs the renumbered clones that the trips now reference, in the input order.
            DA.SetDataList(1, locGiven);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid(v._975);
    }
}
