/*
 * Totals transit trip volumes at each transit stop, split between trips that start there and trips
 * that end there. Stops and their metadata are taken from the transit network and placed in
 * Grasshopper coordinates through the UTM transform derived from the coordinate reference input. A
 * stop-id lookup maps each trip's stop back to its position in that stop list. Trips are filtered
 * on transit mode, time of day, and origin and destination activity, and each trip that passes
 * adds its population to its origin stop, its destination stop, or both. The two volume lists line
 * up one-to-one with the stop points and metadata outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using Rhino.Display;

using Prisarix.Core.Data;
using Grasshopper.Kernel.Types;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    public class TripVolumeByTransitStopsComponent_Trips : GH_BeautifulComponent
    {
        public TripVolumeByTransitStopsComponent_Trips() : base(
               "Trip Volume By Transit Stops (Trips)",
               "Trip Volume By Transit Stops (Trips)",
               "Trip Volume By Transit Stops (Trips)",
               PrisarixDefalut.Category,
               PrisarixDefalut.SubCategoryMobility)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new TripParam(), "Trips", "Trips", "Trips", GH_ParamAccess.list);
            pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
            pManager.AddParameter(new PublicTransitNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddParameter(new TimeOfDayParam(this, Key.TimeOfDayOptions.Last(), true));
            pManager.AddParameter(new FromActivityParam(this, Key.FromActivities.Last(), null));
            pManager.AddParameter(new ToActivityParam(this, Key.ToActivities.Last(), null));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Transit Stops", "Transit Stops", "Transit Stops", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Stop Meta", "Stop Meta", "Stop Meta", GH_ParamAccess.list);
            pManager.AddNumberParameter("Auto Trip Origin Volume", "Auto Trip Origin Volume", "Auto Trip Origin Volume", GH_ParamAccess.list);
            pManager.AddNumberParameter("Auto Trip Destination Volume", "Auto Trip Destination Volume", "Auto Trip Destination Volume", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            var worldOrigin = new WorldOrigin();
            // The reference object is read first because the UTM transform and frame depend on it.
            // It is then passed to output 4.
            DA.GetData(3, ref worldOrigin);
            var (targetUtm, frame2GH, _) = PrisarixGhHelpers.GetUtmVector(worldOrigin);
            DA.SetData(4, worldOrigin);

            var trips = new List<Trip>();
            var selectedBlocks = new List<Location>();
            var ptnet = new TransitNetwork();
            var selectedTimeOfDays = new List<string>();
            var selectedFromActivities = new List<string>();
            var selectedToActivities = new List<string>();
            DA.GetDataList(0, trips);
            DA.GetDataList(1, selectedBlocks);
            DA.GetData(2, ref ptnet);
            // Inputs 4 to 6 are the filter lists. Index 4 here is the time-of-day input, a
            // different slot from output 4 above.
            DA.GetDataList(4, selectedTimeOfDays);
            DA.GetDataList(5, selectedFromActivities);
            DA.GetDataList(6, selectedToActivities);

            // parse indices
            var selectedTimeOfDayIndices = Key.ParseTimeOfDayIndices(selectedTimeOfDays);
            var selectedFromActivityIndices = Key.ParseFromActivityIndices(selectedFromActivities);
            var selectedToActivityIndices = Key.ParseToActivityIndices(selectedToActivities);

            var selectedModeIndices = new List<int> { 3 };  //Transit Mode Index

            // Stop points and metadata come back as parallel lists, so index i in one matches
            // index i in the other.
            var (rhinoStops, ghStopMetadatas) = PrisarixGhHelpers.ExtractRhinoStopPoints(ptnet, targetUtm, frame2GH);

            // Create a lookup by id
            var dictIdIndex = new Dictionary<int, int>();
            for (int i = 0; i < rhinoStops.Count; i++)
            {
                // Maps each stop id to its list position. If two stops share an id, the later
                // position overwrites the earlier one.
                dictIdIndex[ghStopMetadatas[i].GetInteger(Key.PRISARIX_TRANSIT_STOP_ID)] = i;
            }

            // For each trip, if its in the selected timeofday, mode, from and to activity, then we cound it
            double[] vehicleCountOrg = new double[rhinoStops.Count];
            // One slot per stop, so slot i matches rhinoStops[i]. Stops that no trip reaches stay
            // at 0.
            double[] vehicleCountDest = new double[rhinoStops.Count];
            foreach (var trip in trips)
            {
                // A trip must pass all four tests to count. TimeOfDay1Based - 1 converts to the
                // 0-based indices parsed above, so a value of 1 matches index 0.
                if (trip.ModeIndex == 3 && // 3 is the transit mode index, hardcoded
                    selectedTimeOfDayIndices.Contains(trip.TimeOfDay1Based - 1) &&
                    selectedFromActivityIndices.Contains(Key.ParseActiviyTypeIndex(trip.OriginActivity)) &&
                    selectedToActivityIndices.Contains(Key.ParseActiviyTypeIndex(trip.DestinationActivity)))
                {
                    // Trips could be from/to a transit stop location
                    if (trip.OriginLocation.TransitStop != null)
                    {
                        // Every stop id on a counted trip must be among the extracted stops for
                        // this lookup to succeed.
                        var index = dictIdIndex[trip.OriginLocation.TransitStop.Id];
                        vehicleCountOrg[index] += trip.Population;
                    }

                    // This is checked separately from the origin, so a trip between two stops adds
                    // its population at both ends.
                    if (trip.DestinationLocation.TransitStop != null)
                    {
                        var index = dictIdIndex[trip.DestinationLocation.TransitStop.Id];
                        vehicleCountDest[index] += trip.Population;
                    }
                }
            }

            // Output order matches the shared stop index, so points, metadata and both volume
            // lists line up.
            DA.SetDataList(0, rhinoStops);
            DA.SetDataList(1, ghStopMetadatas);
            DA.SetDataList(2, vehicleCountOrg);
            DA.SetDataList(3, vehicleCountDest);
        }
        /// <summary>
        /// The icon is fetched by resource name from the project's resource manager.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => ((System.Drawing.Bitmap)(Prisarix.Grasshopper.Properties.Resources.ResourceManager.GetObject("icon_transit_stops_trip")));

        public override Guid ComponentGuid
        {
            // This fixed GUID identifies the component type in saved Grasshopper definitions.
            get { return new Guid("{DBCADA33-5B01-4A7F-9A3C-8A5F08D28B3F}"); }
        }
    }
}
