/*
 * Unpacks a single Trip into separate Grasshopper outputs: activities, mode, travel time,
 * departure time, order, location ids, population, traveler data, transit stop ids and start hour,
 * with route edge ids on request. SolveInstance stops early when no trip is given and writes each
 * field to its output by a fixed index. It leaves the transit stop outputs empty when the matching
 * location has no stop. The indices in those SetData calls follow the registration order in
 * RegisterOutputParams, so adding or moving an output means renumbering the calls.
 */
using Grasshopper.Kernel;
using System;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Inspect trip
    /// </summary>
    public class InspectTripComponent : GH_BeautifulComponent
    {
        public InspectTripComponent()
            : base("Inspect Trip", "Inspect Trip",
                  "Prisarix Inspector for Trip.",
                  PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new TripParam());
            pManager.AddParameter(new GH_ToggleParam("Output Routes", "Output Routes", "Whether to outpute routes", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // SolveInstance refers to outputs by index, and this registration order fixes those
            // indices, 0 through 15.
            pManager.AddTextParameter("OriginActivity", "OriginActivity", "", GH_ParamAccess.item);
            pManager.AddTextParameter("DestinationActivity", "DestinationActivity", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Mode", "Mode", "", GH_ParamAccess.item);
            pManager.Register_DoubleParam("Travel Time [Minute]", "Minute", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Departure Time [Number]", "TimeOfDay", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Order", "Order", "0-based index of this trip among the traveler's daily trips." + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddTextParameter("Origin Location Id", "OriginLocationId", "" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddTextParameter("Destination Location Id", "DestinationLocationId", "" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddIntegerParameter("Population", "Population", "" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddIntegerParameter("TravelerId", "TravelerId", "TravelerId aka AgentId or PersonId" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddIntegerParameter("ClusterId", "ClusterId", "" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddTextParameter("HomeLocationId", "HomeLocationId", "" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddIntegerParameter("OriginTransitStopId", "OriginTransitStopId", "" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddIntegerParameter("DestinationTransitStopId", "DestinationTransitStopId", "" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddIntegerParameter("Start Time [Hour]", "HourOfDay", "Real valued start time like 15.17 (h)" + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.item);
            pManager.AddIntegerParameter("RouteEdges", "RouteEdges", "Route edge ids for GIS display. Edges are PtEdge or StEdge." + GH_BeautifulComponent.ParameterParticipationHint_OutputOnly_Inspection, GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Trip trip = null;
            // doOutputRoutes stays false when input 1 supplies no value, so routes are skipped
            // unless the toggle gives true.
            bool doOutputRoutes = false;

            // input
            if (!DA.GetData(0, ref trip)) return;
            // A failed read and a null trip both end the solve with every output empty.
            if (trip is null) return;
            DA.GetData(1, ref doOutputRoutes);

            // output
            DA.SetData(0, trip.OriginActivity);
            DA.SetData(1, trip.DestinationActivity);
            // The mode is stored as an index and turned into text by Key.ParseMode.
            DA.SetData(2, Key.ParseMode(trip.ModeIndex));
            DA.SetData(3, trip.TravelTimeMinute);
            DA.SetData(4, trip.TimeOfDay1Based);
            DA.SetData(5, trip.Order);
            // The origin and destination locations, the traveler and the traveler's home location
            // are read without null checks, so the trip has to carry all of them.
            DA.SetData(6, trip.OriginLocation.ID);
            DA.SetData(7, trip.DestinationLocation.ID);
            DA.SetData(8, trip.Population);
            DA.SetData(9, trip.Traveler.ID);
            DA.SetData(10, trip.Traveler.ClusterLabel);
            DA.SetData(11, trip.Traveler.HomeLocation.ID);
            // A stop id is written only when the location has a transit stop; otherwise output 12
            // or 13 gets no data for this trip.
            if (trip.OriginLocation.TransitStop is not null) DA.SetData(12, trip.OriginLocation.TransitStop.Id);
            if (trip.DestinationLocation.TransitStop is not null) DA.SetData(13, trip.DestinationLocation.TransitStop.Id);
            DA.SetData(14, trip.StartHour);
            
            
            if (doOutputRoutes)
            {
                // Edge ids are cast to int to fit the integer output.
                DA.SetDataList(15, trip.RouteEdgeIds.Select(x => (int)x));
            }


        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.InspectPoint;

        public override Guid ComponentGuid => new Guid("FEEDC906-1BEA-43D4-9783-7420A1F363A1");
    }

}
