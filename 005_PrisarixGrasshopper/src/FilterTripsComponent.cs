/*
 * Keeps the trips that match every connected criterion and passes them on in their input order.
 * Solve reads sixteen inputs and turns the option lists into index lists with the Key parsers. A
 * trip must first match all seven categorical lists: mode, duration level, season, weekday, time
 * of day, from activity and to activity. The optional lists after that only narrow the result when
 * they hold values.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Prisarix.Core.Data;
namespace Prisarix.Grasshopper
{
  public class FilterTripsComponent : GH_BeautifulComponent
  {
    public FilterTripsComponent()
      : base(
          "Filter Trips",
          "Filter Trips",
          "Gets a list of trips and Filters them based on some criteria.",
          PrisarixDefalut.Category, PrisarixDefalut.SubCategoryMobility)
    {}
    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(
          new TripParam(),
          "Trips",
          "Trips",
          "List of trips",
          GH_ParamAccess.list);

      // Mode, duration level, season, weekday and time of day take Key's last option as their
      // default and are marked optional through their constructors.
      pManager.AddParameter(new ModeParam(
        this,
        Key.ModeOptions.Last(),
        optional: true));

      pManager.AddParameter(
          new DurationLevelParam(
            this,
            Key.DurationLevels.Last(),
            optional: true));

      pManager.AddParameter(
          new SeasonParam(
            this,
            Key.SeasonOptions.Last(),
            optional: true));

      pManager.AddParameter(
          new WeekdayParam(
            this,
            Key.WeekdayOptions.Last(),
            optional: true));

      pManager.AddParameter(
          new TimeOfDayParam(
            this,
            Key.TimeOfDayOptions.Last(),
            optional: true));

      // The from-activity, to-activity and traveler-type params get no optional argument here,
      // though the traveler type at index 8 is made optional below.
      pManager.AddParameter(
        new FromActivityParam(
          this,
          Key.FromActivities.Last()));

      pManager.AddParameter(
        new ToActivityParam(
          this,
          Key.ToActivities.Last()));

      pManager.AddParameter(
        new TravelerTypeParam(
          this,
          Key.TravelerTypesOptions.Last()));

      pManager.AddIntegerParameter(
      "Route Edges",
      "Route Edges",
      "Filter based on used road IDs " +
      "(If you just need one, useing a Grasshopper Number slider is better)",
      GH_ParamAccess.list);

      pManager.AddTextParameter(
      "Origin Block IDs",
      "O Block IDs",
      "Filter based on Origin BlockID (Match) " +
      "(If you just need one, using a Grasshopper Panel is better)",
      GH_ParamAccess.list);

      pManager.AddTextParameter(
      "Destination Block IDs",
      "D Block IDs",
      "Filter based on Destination BlockID (Match) " +
      "(If you just need one, using a Grasshopper Panel is better)",
      GH_ParamAccess.list);

      pManager.AddTextParameter(
      "Origin or Destination Block IDs",
      "OD Block IDs",
      "Filter based on Origin or Destination BlockID (Match)" +
      "(If you just need one, using a Grasshopper Panel is better)",
      GH_ParamAccess.list);

      pManager.AddTextParameter(
      "Home BlockID",
      "H BlockID",
      "Filter based on home BlockID (Match)" +
      "(If you just need one, using a Grasshopper Panel is better)",
      GH_ParamAccess.list);

      pManager.AddIntegerParameter(
      "Traveler ID",
      "TID",
      "Filter based on Traveler ID (Match) " +
      "(If you just need one, using a Grasshopper Number slider is better)",
      GH_ParamAccess.list);

      pManager.AddIntegerParameter(
      "Start Hour",
      "Start Hour",
      "Filter based on the start time of the activity (hour)," +
      " ex. the starting hour of the trip. " +
      "(If you just need one, using a Gra" +
      "sshopper Number slider is better)",
      GH_ParamAccess.list);

      // Indices 8 to 15 are traveler type, route edges, the four block-ID lists, traveler ID and
      // start hour. An empty list at any of these means no filtering on that criterion.
      pManager[8].Optional = true;
      pManager[9].Optional = true;
      pManager[10].Optional = true;
      pManager[11].Optional = true;
      pManager[12].Optional = true;
      pManager[13].Optional = true;
      pManager[14].Optional = true;
      pManager[15].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddParameter(
          new TripParam(),
          "Trips",
          "Trips",
          "Trips",
          GH_ParamAccess.list);
    }

    protected override void Solve(IGH_DataAccess DA)
    {

      List<Trip> inputTrips = new List<Trip>();

      List<string> modeOptions = new List<string> { };
      List<string> durationLevelOptions = new List<string> { };
      List<string> seasonOptions = new List<string> { };
      List<string> weekdayOptions = new List<string> { };
      List<string> timeOfDayOptions = new List<string> { };
      List<string> fromActivityOptions = new List<string> { };
      List<string> toActivityOptions = new List<string> { };

      List<int> roadIds = new List<int> { };
      List<string> originBlockIds = new List<string> { };
      List<string> destinationBlockIds = new List<string> { };
      List<string> originOrDestinationBlockIds = new List<string> { };
      List<string> homeBlockIds = new List<string> { };
      List<int> travelerIds = new List<int> { };
      List<string> travelerCluster = new List<string> { };
      List<int> startHour = new List<int> { };

      DA.GetDataList(0, inputTrips);
      DA.GetDataList(1, modeOptions);
      DA.GetDataList(2, durationLevelOptions);
      DA.GetDataList(3, seasonOptions);
      DA.GetDataList(4, weekdayOptions);
      DA.GetDataList(5, timeOfDayOptions);
      DA.GetDataList(6, fromActivityOptions);
      DA.GetDataList(7, toActivityOptions);
      // The traveler type list is read from index 8, which matches the registration order, even
      // though it is declared among the later lists.
      DA.GetDataList(8, travelerCluster);
      DA.GetDataList(9, roadIds);
      DA.GetDataList(10, originBlockIds);
      DA.GetDataList(11, destinationBlockIds);
      DA.GetDataList(12, originOrDestinationBlockIds);
      DA.GetDataList(13, homeBlockIds);
      DA.GetDataList(14, travelerIds);
      DA.GetDataList(15, startHour);


      // The categorical inputs become index lists, and these are compared directly with the trip's
      // index fields.
      var modes = Key.ParseModeIndices(modeOptions);
      var durationLevels = Key.ParseDurationLevelIndices(durationLevelOptions);
      // Parsed season indices are shifted up by one before being compared with Season1Based.
      var seasons = Key.ParseSeasonIndices(seasonOptions)
          .Select(s => s + 1)
          .ToList();
      var weekDays = Key.ParseWeekdayIndices(weekdayOptions);
      // Time-of-day indices get the same +1 shift so they can be compared with TimeOfDay1Based.
      // For example, a parsed 0 matches a trip whose TimeOfDay1Based is 1.
      var timeOfDays = Key.ParseTimeOfDayIndices(timeOfDayOptions)
          .Select(s => s + 1)
          .ToList();
      var fromActivities = Key.ParseFromActivityIndices(fromActivityOptions);
      var toActivities = Key.ParseToActivityIndices(toActivityOptions);
      var clusterLabels = Key.ParseClusterLabels(travelerCluster);
      var finalTrips = new List<Trip>();

      for (int i = 0; i < inputTrips.Count; i++)
      {
        var inputTrip = inputTrips[i];
        // The trip's activity names are turned into indices with the same parser, so they can be
        // compared with the parsed to- and from-activity lists.
        var ctIndex = Key.ParseActiviyTypeIndex(inputTrip.DestinationActivity);
        var faIndex = Key.ParseActiviyTypeIndex(inputTrip.OriginActivity);
        bool TripChosen = false;

        // All seven categorical lists must contain the trip's value. Unlike the later checks, an
        // empty parsed list here lets no trip through.
        if (
            seasons.Contains(inputTrip.Season1Based) &&
            weekDays.Contains(inputTrip.IsWeekday) &&
            timeOfDays.Contains(inputTrip.TimeOfDay1Based) &&
            modes.Contains(inputTrip.ModeIndex) &&
            durationLevels.Contains(inputTrip.DurationLevelIndex) &&
            toActivities.Contains(ctIndex) &&
            fromActivities.Contains(faIndex)
            )
        {
          TripChosen = true;

          // The route filter only applies to trips that have RouteEdgeIds. A trip whose
          // RouteEdgeIds is null is not excluded by this check.
          if (roadIds.Count > 0 && inputTrip.RouteEdgeIds != null)
            if (inputTrip.RouteEdgeIds.Intersect(roadIds.Select(x => (uint)x)).Count() == 0) TripChosen = false;
          if (originBlockIds.Count > 0 && !originBlockIds.Contains(inputTrip.OriginLocation.ID)) TripChosen = false;
          if (destinationBlockIds.Count > 0 && !destinationBlockIds.Contains(inputTrip.DestinationLocation.ID)) TripChosen = false;
          // The trip is dropped only when neither its origin ID nor its destination ID is in the
          // list.
          if (originOrDestinationBlockIds.Count > 0 && !originOrDestinationBlockIds.Contains(inputTrip.OriginLocation.ID) && !originOrDestinationBlockIds.Contains(inputTrip.DestinationLocation.ID)) TripChosen = false;
          if (homeBlockIds.Count > 0 && !homeBlockIds.Contains(inputTrip.Traveler.HomeLocation.ID)) TripChosen = false;
          if (travelerIds.Count > 0 && !travelerIds.Contains(inputTrip.Traveler.ID)) TripChosen = false;
          if (clusterLabels.Count > 0 && !clusterLabels.Contains(inputTrip.Traveler.ClusterLabel)) TripChosen = false;
          if (startHour.Count > 0 && !startHour.Contains(inputTrip.StartHour)) TripChosen = false;
        }
        // Each later check can only clear TripChosen, so a trip is kept only when the gate passed
        // and no non-empty list rejected it.
        if (TripChosen) finalTrips.Add(inputTrip);
      }
      DA.SetDataList(0, finalTrips);
    }

    protected override System.Drawing.Bitmap Icon => Resources.FilterTripTemplate;

    public override Guid ComponentGuid =>
      new Guid("{f2ec2fde-9335-42a9-875a-2538290096ea}");
  }
}
