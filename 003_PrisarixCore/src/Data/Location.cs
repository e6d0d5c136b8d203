/*
 * Represents an area block: a point whose X is longitude and Y is latitude, an outline, urban
 * counts, and climate values per season and time of day. Only the ProtoMember members are written
 * by protobuf; the accessibility maps, router points and travelers are rebuilt at run time.
 * InitiateResidents turns the block's population into weighted Traveler agents.
 * TrySampleDestination draws a destination from the accessible set stored for a mode and duration
 * level, so that map must be filled first. LocationExtension.TransformResolution remaps a set of
 * blocks onto new target points, and LocationInfo holds station metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using MongoDB.Driver;
using MongoDB.Driver.GeoJsonObjectModel;
using Newtonsoft.Json;
using ProtoBuf;
using Prisarix.Core.Engine;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// With SkipConstructor, deserialization runs no constructor and no field initializers;
    /// Initialize gives the ProtoIgnore members the values assigned below, so a block read from a
    /// file is like a new one.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class Location
    {
        /// <summary>
        /// The ID "-1" marks the null location for Equals and IsNull. GetHashCode reads this ID, so
        /// it must be set before a location goes into a hashed collection and must not change while
        /// it is there. TransformResolution replaces it with "new_{i}".
        /// </summary>
        [ProtoMember(1)]
        public string ID { get; set; }

        /// <summary>
        /// X holds longitude and Y latitude: the Tile constructor fills them that way, and
        /// TransformResolution builds Itinero coordinates as (Y, X).
        /// </summary>
        [ProtoMember(2)]
        public Point3f Pt { get; set; }

        [ProtoMember(3)]
        public Polyline Polygon { get; set; }

        /// <summary>
        /// The default constructor and the Tile constructor create a fresh instance, and the copy
        /// constructor uses UrbanFeatures.Copy. After deserialization the value comes from member
        /// 4.
        /// </summary>
        [ProtoMember(4)]
        public UrbanFeatures UrbanFeatures { get; set; }

        [ProtoMember(5)]
        public int Index { get; set; }

        /// <summary>
        /// Stop should be on Pt
        /// </summary>
        [ProtoMember(6)]
        public TransitStop TransitStop { get; set; }

        /// <summary>
        /// [MD, Duration Level Index]
        /// Only stores reachable locations
        /// </summary>
        [ProtoIgnore]
        public Dictionary<(int, int), List<Location>> AccessibleLocationsByMD { get; set; } = new Dictionary<(int, int), List<Location>>();

        /// <summary>
        /// [Duration Level Index]
        /// Only stores un-reachable locations
        /// </summary>
        [ProtoIgnore]
        public Dictionary<int, List<Location>> UnAccessibleLocations { get; set; } = new Dictionary<int, List<Location>>();

        /// <summary>
        /// Blocks within 500 m, set by ProcessBlockRelation.UpdateBlocksWithin500m
        /// </summary>
        [ProtoIgnore]
        public List<Location> LocationsWithin500m { get; set; } = new List<Location>();

        /// <summary>
        /// Baseline copies of LocationsWithin500m and AccessibleLocationsByMD, kept by
        /// ProcessBlockRelation.ProcessInitialRelation for BlockModifier
        /// </summary>
        [ProtoIgnore]
        public List<Location> InitialLocationsWithin500m { get; set; } = new List<Location>();
        /// <summary>
        /// Has the same (mode index, duration level index) key as AccessibleLocationsByMD.
        /// </summary>
        [ProtoIgnore]
        public Dictionary<(int, int), List<Location>> InitialAccLocationsByMD { get; set; } = new Dictionary<(int, int), List<Location>>();

        /// <summary>
        /// [from location, to location]
        /// </summary>
        [ProtoIgnore]
        public int[,] TravelTimeToOtherBlocks { get; set; }
        /// <summary>
        /// One shared instance with ID "-1". Equals treats any two locations whose IDs are both
        /// "-1" as equal, so another instance carrying that ID also matches it.
        /// </summary>
        [ProtoIgnore]
        public static Location NullLocation = new Location() { ID = (-1).ToString() };

        /// <summary>
        /// Transit Router Point
        /// </summary>
        [ProtoIgnore]
        public Itinero.RouterPoint PtRouterPoint
        {
            get
            {
                // Returns null when the block has no transit stop.
                if (TransitStop != null) return TransitStop.TransitRouterPoint;
                return null;
            }
        }

        /// <summary>
        /// Street Router Point
        /// </summary>
        [ProtoIgnore]
        public Itinero.RouterPoint StRouterPoint
        {
            // Is not serialized and is not set by Initialize, so it stays null after loading until
            // something assigns it.
            get;
            set;
        }

        /// <summary>
        /// The transit stop's point on the street network. It is null when there is no stop.
        /// </summary>
        [ProtoIgnore]
        public Itinero.RouterPoint PtStopOnStNetwork
        {
            get
            {
                if (TransitStop != null) return TransitStop.StreetRouterPoint;
                return null;
            }
        }

        /// <summary>
        /// When false, InitiateResidents adds no residents and no tourists and leaves Travelers as
        /// an empty list. Initialize sets it back to true after loading.
        /// </summary>
        [ProtoIgnore]
        public bool GenerateTraveler { get; set; } = true;
        /// <summary>
        /// Stays null until InitiateResidents runs, and InitiateResidents reads a non-null value as
        /// "already generated" unless overwrite is set.
        /// </summary>
        [ProtoIgnore]
        public List<Traveler> Travelers { get; set; }

        /// <summary>
        /// Has no initializer effect after deserialization, but its default of false matches the
        /// initializer.
        /// </summary>
        [ProtoIgnore]
        public bool Outside { get; set; } = false;

        /// <summary>
        /// [Season, Time of Day]
        /// </summary>
        [ProtoMember(7)]
        public double[] Temperature
        {
            // Flat array of COUNT_OF_SEASON × COUNT_OF_TIME_PERIOD values. The initializer runs
            // only for constructed instances, and Initialize does not rebuild it, so a loaded
            // block gets this array from the stream.
            get;
            set;
        } = new double[Key.COUNT_OF_SEASON * Key.COUNT_OF_TIME_PERIOD];

        /// <summary>
        /// [Season, Time of Day]
        /// </summary>
        [ProtoMember(8)]
        public double[] WindSpeed
        {
            // Same flat layout and length as Temperature. The copy constructor clones it like the
            // other climate arrays.
            get;
            set;
        } = new double[Key.COUNT_OF_SEASON * Key.COUNT_OF_TIME_PERIOD];

        /// <summary>
        /// [Season, Time of Day]
        /// </summary>
        [ProtoMember(9)]
        public double[] RelativeHumidity
        {
            get;
            set;
        } = new double[Key.COUNT_OF_SEASON * Key.COUNT_OF_TIME_PERIOD];

        /// <summary>
        /// [Season, Time of Day]
        /// </summary>
        [ProtoMember(10)]
        public double[] GHI
        {
            get;
            set;
        } = new double[Key.COUNT_OF_SEASON * Key.COUNT_OF_TIME_PERIOD];

        /// <summary>
        /// [Season, Time of Day]
        /// </summary>
        [ProtoMember(11)]
        public double[] DHI
        {
            get;
            set;
        } = new double[Key.COUNT_OF_SEASON * Key.COUNT_OF_TIME_PERIOD];

        /// <summary>
        /// [Season, Time of Day]
        /// </summary>
        [ProtoMember(12)]
        public double[] DNI
        {
            get;
            set;
        } = new double[Key.COUNT_OF_SEASON * Key.COUNT_OF_TIME_PERIOD];

        /// <summary>
        /// The property initializers also run here, giving empty accessibility collections and
        /// zeroed climate arrays. ID, Pt and Polygon are left unset.
        /// </summary>
        public Location() { UrbanFeatures = new UrbanFeatures(); }

        /// <summary>
        /// Runs before protobuf applies the stream members, so it only rebuilds the ignored
        /// collections and flags. Serialized members such as UrbanFeatures and the climate arrays
        /// are filled afterwards.
        /// </summary>
        [ProtoBeforeDeserialization]
        private void Initialize()
        {
            AccessibleLocationsByMD = new Dictionary<(int, int), List<Location>>();
            UnAccessibleLocations = new Dictionary<int, List<Location>>();
            LocationsWithin500m = new List<Location>();
            InitialLocationsWithin500m = new List<Location>();
            InitialAccLocationsByMD = new Dictionary<(int, int), List<Location>>();
            GenerateTraveler = true;
        }

        /// <summary>
        /// Copies ID, features, point, polygon, index and climate arrays. Transit stop, travelers
        /// and accessibility data keep their defaults on the new instance.
        /// </summary>
        public Location(Location location)
        {
            // Because the ID is kept, a copy hashes like its source. It is equal to the source
            // only by reference, or when both IDs are "-1".
            ID = location.ID;
            // TransformResolution rewrites the features of each copy per target, so every copy
            // takes its own UrbanFeatures object from Copy.
            UrbanFeatures = location.UrbanFeatures.Copy();
            Pt = new Point3f(location.Pt.X, location.Pt.Y, location.Pt.Z);
            Polygon = new Polyline(location.Polygon.Points);
            Index = location.Index;
            // Array.Clone of a double array copies the values, so later edits to a copy's climate
            // data do not reach the source.
            Temperature = (double[])location.Temperature.Clone();
            WindSpeed = (double[])location.WindSpeed.Clone();
            RelativeHumidity = (double[])location.RelativeHumidity.Clone();
            GHI = (double[])location.GHI.Clone();
            DHI = (double[])location.DHI.Clone();
            DNI = (double[])location.DNI.Clone();
        }

        /// <summary>
        /// Builds a block from a GeoJSON tile, using its centre point and the exterior ring of its
        /// polygon, with Z set to 0. Index stays 0 and the climate arrays stay zero.
        /// </summary>
        public Location(Tile tile)
        {
            Pt = new Point3f((float)tile.Point.Coordinates.Longitude, (float)tile.Point.Coordinates.Latitude, 0);
            Polygon = new Polyline(tile.Polygon.Coordinates.Exterior.Positions.Select(x => new Point3f((float)x.Longitude, (float)x.Latitude, 0)));
            UrbanFeatures = new UrbanFeatures();
            UrbanFeatures.TotalPopulation = tile.Population;
            UrbanFeatures.AreaLandSqm = Convert.ToInt32(tile.AreaLand);
            // The FIPS code becomes the ID, so hashing and equality follow it.
            ID = tile.Fips.ToString();
            UrbanFeatures.JobCounts = tile.JobCounts;
            UrbanFeatures.ClusterDistribution = tile.ClusterPercent;
        }

        public override int GetHashCode()
        {
            // Depends on ID being non-null.
            return ID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            Location data = obj as Location;
            if (data == null)
            {
                return false;
            }
            // Two locations with ID "-1" count as equal even when they are different instances.
            // Every other pair falls back to reference equality.
            if (data.ID == ID && ID == (-1).ToString()) return true;
            return base.Equals(obj);
        }

        public bool IsNull()
        {
            // Compares against the same "-1" ID given to NullLocation.
            return ID == (-1).ToString();
        }
        /// <summary>
        /// Fills Travelers with resident agents and, optionally, tourist agents. Each agent carries
        /// the number of people it stands for. Residents are spread over clusters
        /// 1..COUNT_OF_CLUSTER by way of PopulationProfile.
        /// </summary>
        public void InitiateResidents(bool includeResidents, bool includeTourists, bool overwrite)
        {
            // Keeps an existing list unless overwrite is true. A null Travelers always leads to
            // generation.
            if (!overwrite && Travelers != null) return;

            // Residents
            PopulationProfile populationProfile = new PopulationProfile(Convert.ToInt32(Math.Round(UrbanFeatures.TotalPopulation * 1.0)), UrbanFeatures.ClusterDistribution);
            List<Traveler> residents = new List<Traveler>();
            int residentId = 0;
            // Uses the non-short-circuit &, but every operand is a plain bool, so the result is
            // the same as with &&. A total below 0.001, such as zero, creates no residents.
            if (GenerateTraveler & includeResidents & populationProfile.TotalPopulation >= 0.001)
            {
                double populationToRepresent = Key.AGENT_REPRESENT_POPULATION;
                bool onlyOneAgent = false;

                // With a unit of 10 and a cap of 50, a total of 1000 would need 100 agents. That
                // is over the cap, so each agent stands for 1000/50 = 20 people, giving about 50
                // agents.
                if (populationProfile.TotalPopulation <= Key.AGENT_REPRESENT_POPULATION)
                {
                    onlyOneAgent = true;
                }
                else if (Convert.ToInt32(Math.Round(populationProfile.TotalPopulation / Key.AGENT_REPRESENT_POPULATION)) > Key.MAX_AGENT_SAMPLE_PER_BLOCK)
                {
                    populationToRepresent = populationProfile.TotalPopulation / Key.MAX_AGENT_SAMPLE_PER_BLOCK;
                }


                if (onlyOneAgent)
                {
                    // A total no larger than one unit becomes a single agent carrying the whole
                    // population. Its cluster is drawn from 1..COUNT_OF_CLUSTER, each added
                    // without an explicit weight.
                    var cluster = new Weighted_Randomizer.StaticWeightedRandomizer<int>();
                    for (int i = 0; i < Key.COUNT_OF_CLUSTER; i++)
                        cluster.Add(i + 1);

                    int assignCluster = cluster.NextWithRemoval();
                    Traveler mainResidence = new Traveler(residentId, this, Key.ACTIVITY_HOME, assignCluster, this, populationProfile.TotalPopulation);
                    residentId++; residents.Add(mainResidence);
                }
                else
                {
                    for (int c = 1; c <= Key.COUNT_OF_CLUSTER; c++)
                    {
                        double unitPopulation = populationToRepresent;
                        double curPopulation = populationProfile.GetClusterPopulation(c);
                        // Example: a cluster population of 3 with a unit of 20 rounds to 0 agents.
                        // The check below then makes 1 agent carrying 3 people, so small clusters
                        // are not lost.
                        int countOfTravelerCluster = Convert.ToInt32(Math.Round(curPopulation / unitPopulation));
                        if (curPopulation > 0 && countOfTravelerCluster == 0)
                        {
                            countOfTravelerCluster = 1;
                            unitPopulation = curPopulation;
                        }

                        // Agents in one cluster share the same weight. Because the count is
                        // rounded, their combined weight can differ a little from the cluster
                        // population.
                        for (int i = 0; i < countOfTravelerCluster; i++)
                        {
                            Traveler mainResidence = new Traveler(residentId, this, Key.ACTIVITY_HOME, c, this, unitPopulation);
                            residentId++; residents.Add(mainResidence);
                        }
                    }
                }
            }


            // Tourists
            if (GenerateTraveler & includeTourists)
            {
                var tPopulation = UrbanFeatures.TouristPopulation;
                double populationToRepresent = Key.AGENT_REPRESENT_POPULATION;
                // With almost no tourists this returns early, storing only the residents.
                if (tPopulation < 0.001)
                {
                    Travelers = residents;
                    return;
                }
                // A small tourist count makes one agent carrying it all: a count of 7 with a unit
                // of 10 gives round(7/7) = 1 agent of weight 7.
                if (tPopulation <= Key.AGENT_REPRESENT_POPULATION)
                {
                    populationToRepresent = tPopulation;
                }
                else if (Convert.ToInt32(Math.Round(tPopulation / Key.AGENT_REPRESENT_POPULATION)) > Key.MAX_AGENT_SAMPLE_PER_BLOCK)
                {
                    populationToRepresent = tPopulation / Key.MAX_AGENT_SAMPLE_PER_BLOCK;
                }

                int countOfTravelerCluster = Convert.ToInt32(Math.Round(tPopulation / populationToRepresent));
                var rand = new Random();
                for (int i = 0; i < countOfTravelerCluster; i++)
                {
                    // Each tourist gets purpose 5 or 6 with equal odds. Tourist IDs continue after
                    // the resident IDs.
                    var t = rand.Next(2);
                    int pur;
                    if (t == 0)
                        pur = 5;
                    else
                        pur = 6;

                    Traveler mainResidence = new Traveler(residentId, this, Key.ACTIVITY_HOME, pur, this, populationToRepresent);
                    residentId++; residents.Add(mainResidence);
                }
            }

            Travelers = residents;
        }

        /// <summary>
        /// The (modeIndex, durationLevelIndex) entry must exist in AccessibleLocationsByMD, even if
        /// empty, because the indexer throws when a key is missing. It returns false only when
        /// makeSureSuccess is false; with it set, the block itself is the fallback destination.
        /// </summary>
        public bool TrySampleDestination(DestinationModel destinationModel, int durationLevelIndex, int modeIndex, Traveler traveler, bool makeSureSuccess, int timeOfDay1Based, out Location result)
        {
            List<Location> allEmploymentLocations = new List<Location>();
            // Copies the stored list, so ChooseDestination works on a new list rather than the map
            // entry.
            allEmploymentLocations.AddRange(AccessibleLocationsByMD[(modeIndex, durationLevelIndex)]);

            if (allEmploymentLocations.Count == 0)
            {
                if (!makeSureSuccess)
                {
                    result = null;
                    return false;
                }
                else
                {
                    result = this;
                    return true;
                }
            }

            // A null result from the chooser means no pick. The fallback below turns that into
            // this block when success is required.
            result = DestinationModel.ChooseDestination(destinationModel, traveler, allEmploymentLocations, modeIndex);

            if (makeSureSuccess && result == null)
            {
                result = this;
                return true;
            }

            return result != null;
        }
    }

    public static class LocationExtension
    {
        /// <summary>
        /// Returns true when every location has a non-null AccessibleLocationsByMD, empty ones
        /// included, and an empty list also gives true. One null map makes it return false.
        /// </summary>
        public static bool CheckAccInformation(this List<Location> locations)
        {
            bool anyNull = true;
            foreach (var location in locations)
            {
                if (location.AccessibleLocationsByMD == null) anyNull = false;
            }
            return anyNull;
        }

        /// <summary>
        /// Maps source blocks onto target points. Each target copies its nearest source and takes
        /// an equal share of that source's counts. Each source that no target chose is added into
        /// its nearest target, and the merged share and density fields are then averaged. The
        /// output follows the snapped target order, not the input order.
        /// </summary>
        public static Location[] TransformResolution(List<Location> locations, List<Point3f> targetPtsInput, StreetNetwork streetNetwork)
        {
            // Snapping - point-based
            var router = new Itinero.Router(streetNetwork.RouterDb);
            // Itinero's Coordinate takes latitude first, hence (Y, X).
            var coordinates = targetPtsInput.Select(x => new Itinero.LocalGeo.Coordinate(x.Y, x.X)).ToArray();
            // Snaps each target to the street network with all routing profiles, searching within
            // 300 metres. Targets that fail to resolve are dropped before matching.
            var resolvedResults = router.TryResolve(Prisarix.Core.Process.RoutingExtension.GetAllProfiles(), coordinates, 300f);
            // The index overload keeps resolvedResults aligned with the original input positions.
            var targetPts = targetPtsInput.Where((x, i) => !resolvedResults[i].IsError).ToList();
            var sourcePts = locations.Select(x => x.Pt).ToList();

            var nLocations = new Location[targetPts.Count];
            // cloudTarget holds the source points and finds each target's nearest source;
            // cloudSource holds the targets and serves the fold-in pass.
            var cloudTarget = new PointCloud(sourcePts);
            var cloudSource = new PointCloud(targetPts);
            Dictionary<int, List<int>> sourceMatchTargets = new Dictionary<int, List<int>>();
            Dictionary<int, List<int>> targetMatchSources = new Dictionary<int, List<int>>();
            for (int i = 0; i < sourcePts.Count; i++)
            {
                sourceMatchTargets[i] = new List<int>();
            }
            for (int i = 0; i < targetPts.Count; i++)
            {
                targetMatchSources[i] = new List<int>();
            }

            // Every target gets exactly one source here, so every slot of nLocations is filled by
            // the loop below before the fold-in pass reads it.
            for (int i = 0; i < targetPts.Count; i++)
            {
                var pt = targetPts[i];
                var index = cloudTarget.ClosestPoint(pt);
                sourceMatchTargets[index].Add(i);
                targetMatchSources[i].Add(index);
            }

            List<int> pointsToAssign = new List<int>();
            for (int i = 0; i < sourcePts.Count; i++)
            {
                var count = sourceMatchTargets[i].Count;
                if (count > 0)
                {
                    foreach (var tId in sourceMatchTargets[i])
                    {
                        var nLoc = new Location(locations[i]);
                        nLoc.Pt = targetPts[tId];
                        // Splits counts equally among the count targets sharing this source.
                        // Example: a population of 100 over 3 targets gives round(33.33) = 33
                        // each, so the parts can add up to less than the source. Math.Round rounds
                        // halves to even.
                        var jobCounts = nLoc.UrbanFeatures.JobCounts.Select(x => Convert.ToInt32(Math.Round(x / (count * 1.0)))).ToArray();
                        var pop = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.TotalPopulation / (count * 1.0)));
                        var landArea = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.AreaLandSqm / (count * 1.0)));
                        // schoolCount is read from PoiCount_Leisure and written back to
                        // PoiCount_Leisure, while educationCount carries PoiCount_School.
                        int schoolCount = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.PoiCount_Leisure / (count * 1.0)));
                        int leisurePark = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.AreaLeisureParkSqm / (count * 1.0)));
                        int shopCount = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.PoiCount_Shop / (count * 1.0)));
                        int restaurantCount = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.PoiCount_Food / (count * 1.0)));
                        int educationCount = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.PoiCount_School / (count * 1.0)));
                        int parkingCount = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.PoiCount_Parking / (count * 1.0)));
                        int hotelCount = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.PoiCount_Hotel / (count * 1.0)));

                        nLoc.UrbanFeatures.JobCounts = jobCounts;
                        nLoc.UrbanFeatures.TotalPopulation = pop;
                        nLoc.UrbanFeatures.AreaLandSqm = landArea;
                        nLoc.UrbanFeatures.PoiCount_School = educationCount;
                        nLoc.UrbanFeatures.PoiCount_Shop = shopCount;
                        nLoc.UrbanFeatures.PoiCount_Leisure = schoolCount;
                        nLoc.UrbanFeatures.AreaLeisureParkSqm = leisurePark;
                        nLoc.UrbanFeatures.PoiCount_Food = restaurantCount;
                        nLoc.UrbanFeatures.PoiCount_Parking = parkingCount;
                        nLoc.UrbanFeatures.PoiCount_Hotel = hotelCount;
                        nLoc.UrbanFeatures.TouristPopulation = Convert.ToInt32(Math.Round(nLoc.UrbanFeatures.TouristPopulation / (count * 1.0)));

                        // ClusterDistribution, PopulationDensity and ACC are copied whole, not
                        // split, because they are shares and densities rather than counts.
                        nLocations[tId] = nLoc;
                    }
                }
                else pointsToAssign.Add(i);

            }

            // Each source that no target chose is added in full to its nearest target. It is also
            // recorded in targetMatchSources so the averaging step counts it.
            foreach (var p in pointsToAssign)
            {
                var pt = sourcePts[p];
                var index = cloudSource.ClosestPoint(pt);
                targetMatchSources[index].Add(p);
                sourceMatchTargets[p].Add(index);

                // assign
                for (int i = 0; i < locations[p].UrbanFeatures.JobCounts.Length; i++)
                {
                    nLocations[index].UrbanFeatures.JobCounts[i] += locations[p].UrbanFeatures.JobCounts[i];
                }

                nLocations[index].UrbanFeatures.TotalPopulation += locations[p].UrbanFeatures.TotalPopulation;
                nLocations[index].UrbanFeatures.AreaLandSqm += locations[p].UrbanFeatures.AreaLandSqm;
                nLocations[index].UrbanFeatures.PoiCount_School += locations[p].UrbanFeatures.PoiCount_School;
                nLocations[index].UrbanFeatures.PoiCount_Shop += locations[p].UrbanFeatures.PoiCount_Shop;
                nLocations[index].UrbanFeatures.PoiCount_Leisure += locations[p].UrbanFeatures.PoiCount_Leisure;
                nLocations[index].UrbanFeatures.AreaLeisureParkSqm += locations[p].UrbanFeatures.AreaLeisureParkSqm;
                nLocations[index].UrbanFeatures.PoiCount_Food += locations[p].UrbanFeatures.PoiCount_Food;
                nLocations[index].UrbanFeatures.PoiCount_Parking += locations[p].UrbanFeatures.PoiCount_Parking;
                nLocations[index].UrbanFeatures.PoiCount_Hotel += locations[p].UrbanFeatures.PoiCount_Hotel;
                nLocations[index].UrbanFeatures.TouristPopulation += locations[p].UrbanFeatures.TouristPopulation;

                // Adds shares elementwise. The sums are divided back to means after this loop.
                for (int i = 0; i < Key.COUNT_OF_CLUSTER; i++)
                {
                    nLocations[index].UrbanFeatures.ClusterDistribution[i] += locations[p].UrbanFeatures.ClusterDistribution[i];
                }

                nLocations[index].UrbanFeatures.PopulationDensity += locations[p].UrbanFeatures.PopulationDensity;

                // ACC
                if (locations[p].UrbanFeatures.ACC != null)
                {
                    for (int j = 0; j < locations[p].UrbanFeatures.ACC.Length; j++)
                    {
                        nLocations[index].UrbanFeatures.ACC[j] += locations[p].UrbanFeatures.ACC[j];
                    }
                }
            }

            // Shares and densities were summed over each target's sources; the mean divides them by
            // the count of sources, truncated to int for ACC.
            foreach (var t in targetMatchSources.Where(x => x.Value.Count > 1))
            {
                for (int i = 0; i < Key.COUNT_OF_CLUSTER; i++) nLocations[t.Key].UrbanFeatures.ClusterDistribution[i] /= t.Value.Count;
                nLocations[t.Key].UrbanFeatures.PopulationDensity /= t.Value.Count;
                for (int j = 0; j < nLocations[t.Key].UrbanFeatures.ACC.Length; j++) nLocations[t.Key].UrbanFeatures.ACC[j] /= t.Value.Count;
            }

            // IDs follow the filtered target order. Index still holds the source block's value.
            for (int i = 0; i < nLocations.Length; i++) nLocations[i].ID = string.Format("new_{0}", i);
            return nLocations;
        }

        /// <summary>
        /// Works like the equal-split overload, except the shares come from per-target weights.
        /// targetPolyInput and targetPtsWeight must line up with targetPtsInput, since all three
        /// are filtered by the same resolve mask. Each weight array needs at least 11 slots.
        /// </summary>
        public static Location[] TransformResolution(List<Location> locations, List<Point3f> targetPtsInput, List<Polyline> targetPolyInput, List<int[]> targetPtsWeight, StreetNetwork streetNetwork, bool remapLeisurePark)
        {
            // Snapping - point-based
            var router = new Itinero.Router(streetNetwork.RouterDb);
            var coordinates = targetPtsInput.Select(x => new Itinero.LocalGeo.Coordinate(x.Y, x.X)).ToArray();
            var resolvedResults = router.TryResolve(Prisarix.Core.Process.RoutingExtension.GetAllProfiles(), coordinates, 300f);
            var targetPts = targetPtsInput.Where((x, i) => !resolvedResults[i].IsError).ToList();
            var targetPolys = targetPolyInput.Where((x, i) => !resolvedResults[i].IsError).ToList();
            targetPtsWeight = targetPtsWeight.Where((x, i) => !resolvedResults[i].IsError).ToList();
            var sourcePts = locations.Select(x => x.Pt).ToList();

            var nLocations = new Location[targetPts.Count];
            var cloudTarget = new PointCloud(sourcePts);
            var cloudSource = new PointCloud(targetPts);
            Dictionary<int, List<int>> sourceMatchTargets = new Dictionary<int, List<int>>();
            Dictionary<int, List<int>> targetMatchSources = new Dictionary<int, List<int>>();
            for (int i = 0; i < sourcePts.Count; i++)
            {
                sourceMatchTargets[i] = new List<int>();
            }
            for (int i = 0; i < targetPts.Count; i++)
            {
                targetMatchSources[i] = new List<int>();
            }

            for (int i = 0; i < targetPts.Count; i++)
            {
                var pt = targetPts[i];
                var index = cloudTarget.ClosestPoint(pt);
                sourceMatchTargets[index].Add(i);
                targetMatchSources[i].Add(index);
            }

            List<int> pointsToAssign = new List<int>();
            for (int i = 0; i < sourcePts.Count; i++)
            {
                var count = sourceMatchTargets[i].Count;
                if (count > 0)
                {
                    // Adds up each weight slot over the targets that share this source, to serve
                    // as share denominators.
                    var pTotal = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][0]);
                    var jTotal = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][1]);
                    var j1Total = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][2]);
                    var j2Total = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][3]);
                    var j3Total = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][4]);
                    var j4Total = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][5]);
                    var areaTotal = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][6]);
                    var leisureParkTotal = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][7]);
                    var pSTotal = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][8]);
                    var pTSTotal = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][9]);
                    var pSumTotal = sourceMatchTargets[i].Sum(x => targetPtsWeight[x][10]);
                    foreach (var tId in sourceMatchTargets[i])
                    {
                        var nLoc = new Location(locations[i]);
                        nLoc.Pt = targetPts[tId];
                        nLoc.Polygon = targetPolys[tId];
                        // Value × own weight ÷ total weight. Example: a population of 100 over two
                        // targets with population weights 3 and 1 gives 75 and 25. A zero total
                        // gives 0 to every target.
                        var pop = pTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.TotalPopulation * targetPtsWeight[tId][0] / pTotal));
                        var jAll = jTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.TotalJobCount * targetPtsWeight[tId][1] / jTotal));
                        var landArea = areaTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.AreaLandSqm * targetPtsWeight[tId][6] / areaTotal));
                        int leisurePark = 0;
                        // When remapLeisurePark is false, every target ends with 0 leisure-park
                        // area, and the fold-in pass adds none either.
                        if (remapLeisurePark) leisurePark = leisureParkTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.AreaLeisureParkSqm * targetPtsWeight[tId][7] / leisureParkTotal));

                        // JobCounts[0], [1] and [2] use weight slots 3, 4 and 5, and JobCounts[6]
                        // uses slot 2. Each is divided by the total of the same slot.
                        var j1 = j2Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.JobCounts[0] * targetPtsWeight[tId][3] / j2Total));
                        var j2 = j3Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.JobCounts[1] * targetPtsWeight[tId][4] / j3Total));
                        var j3 = j4Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.JobCounts[2] * targetPtsWeight[tId][5] / j4Total));
                        var j4 = j1Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.JobCounts[6] * targetPtsWeight[tId][2] / j1Total));

                        // The POI counts reuse those slots. Shop uses 3, leisure 4, food 5 and
                        // school 2; hotel uses 8, parking 9 and total POI 10. Tourists below also
                        // use slot 8.
                        int shopCount = j2Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.PoiCount_Shop * targetPtsWeight[tId][3] / j2Total));
                        int leisureCount = j3Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.PoiCount_Leisure * targetPtsWeight[tId][4] / j3Total));
                        int restaurantCount = j4Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.PoiCount_Food * targetPtsWeight[tId][5] / j4Total));
                        int educationCount = j1Total == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.PoiCount_School * targetPtsWeight[tId][2] / j1Total));
                        int hotelCount = pSTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.PoiCount_Hotel * targetPtsWeight[tId][8] / pSTotal));
                        int parkingCount = pTSTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.PoiCount_Parking * targetPtsWeight[tId][9] / pTSTotal));
                        int totalPoiCount = pSumTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.TotalPoiCount * targetPtsWeight[tId][10] / pSumTotal));

                        // Slot 5 takes the rest of the job total after j1 to j4, so the slots add
                        // up to jAll. Slots 3 and 4 are always zero. Rounding can make slot 5
                        // negative.
                        nLoc.UrbanFeatures.JobCounts = [j1, j2, j3, 0, 0, jAll - j1 - j2 - j3 - j4, j4];
                        nLoc.UrbanFeatures.TotalPopulation = pop;
                        nLoc.UrbanFeatures.AreaLandSqm = landArea;
                        nLoc.UrbanFeatures.PoiCount_School = educationCount;
                        nLoc.UrbanFeatures.PoiCount_Shop = shopCount;
                        nLoc.UrbanFeatures.PoiCount_Leisure = leisureCount;
                        nLoc.UrbanFeatures.AreaLeisureParkSqm = leisurePark;
                        nLoc.UrbanFeatures.PoiCount_Food = restaurantCount;
                        nLoc.UrbanFeatures.PoiCount_Parking = parkingCount;
                        nLoc.UrbanFeatures.PoiCount_Hotel = hotelCount;
                        nLoc.UrbanFeatures.TouristPopulation = pSTotal == 0 ? 0 : Convert.ToInt32(Math.Round((double)nLoc.UrbanFeatures.TouristPopulation * targetPtsWeight[tId][8] / pSTotal));
                        nLoc.UrbanFeatures.TotalPoiCount = totalPoiCount;

                        // The copy keeps its source's ClusterDistribution, PopulationDensity and
                        // ACC without weighting.
                        nLocations[tId] = nLoc;
                    }
                }
                else pointsToAssign.Add(i);

            }

            // Same fold-in as the equal-split overload. It also adds TotalPoiCount, and adds
            // leisure-park area only when remapLeisurePark is true.
            foreach (var p in pointsToAssign)
            {
                var pt = sourcePts[p];
                var index = cloudSource.ClosestPoint(pt);
                targetMatchSources[index].Add(p);
                sourceMatchTargets[p].Add(index);

                // assign
                for (int i = 0; i < locations[p].UrbanFeatures.JobCounts.Length; i++)
                {
                    // Adds the source's job array slot by slot onto the target's seven-slot array.
                    nLocations[index].UrbanFeatures.JobCounts[i] += locations[p].UrbanFeatures.JobCounts[i];
                }

                nLocations[index].UrbanFeatures.TotalPopulation += locations[p].UrbanFeatures.TotalPopulation;
                nLocations[index].UrbanFeatures.AreaLandSqm += locations[p].UrbanFeatures.AreaLandSqm;
                nLocations[index].UrbanFeatures.PoiCount_School += locations[p].UrbanFeatures.PoiCount_School;
                nLocations[index].UrbanFeatures.PoiCount_Shop += locations[p].UrbanFeatures.PoiCount_Shop;
                nLocations[index].UrbanFeatures.PoiCount_Leisure += locations[p].UrbanFeatures.PoiCount_Leisure;
                if (remapLeisurePark) nLocations[index].UrbanFeatures.AreaLeisureParkSqm += locations[p].UrbanFeatures.AreaLeisureParkSqm;
                nLocations[index].UrbanFeatures.PoiCount_Food += locations[p].UrbanFeatures.PoiCount_Food;
                nLocations[index].UrbanFeatures.PoiCount_Parking += locations[p].UrbanFeatures.PoiCount_Parking;
                nLocations[index].UrbanFeatures.PoiCount_Hotel += locations[p].UrbanFeatures.PoiCount_Hotel;
                nLocations[index].UrbanFeatures.TouristPopulation += locations[p].UrbanFeatures.TouristPopulation;
                nLocations[index].UrbanFeatures.TotalPoiCount += locations[p].UrbanFeatures.TotalPoiCount;

                for (int i = 0; i < Key.COUNT_OF_CLUSTER; i++)
                {
                    nLocations[index].UrbanFeatures.ClusterDistribution[i] += locations[p].UrbanFeatures.ClusterDistribution[i];
                }

                nLocations[index].UrbanFeatures.PopulationDensity += locations[p].UrbanFeatures.PopulationDensity;

                // ACC
                if (locations[p].UrbanFeatures.ACC != null)
                {
                    for (int j = 0; j < locations[p].UrbanFeatures.ACC.Length; j++)
                    {
                        nLocations[index].UrbanFeatures.ACC[j] += locations[p].UrbanFeatures.ACC[j];
                    }
                }
            }

            // Shares and densities were summed over each target's sources; the mean divides them by
            // the count of sources, truncated to int for ACC.
            foreach (var t in targetMatchSources.Where(x => x.Value.Count > 1))
            {
                for (int i = 0; i < Key.COUNT_OF_CLUSTER; i++) nLocations[t.Key].UrbanFeatures.ClusterDistribution[i] /= t.Value.Count;
                nLocations[t.Key].UrbanFeatures.PopulationDensity /= t.Value.Count;
                for (int j = 0; j < nLocations[t.Key].UrbanFeatures.ACC.Length; j++) nLocations[t.Key].UrbanFeatures.ACC[j] /= t.Value.Count;
            }

            // IDs follow the filtered target order, not the input order.
            for (int i = 0; i < nLocations.Length; i++) nLocations[i].ID = string.Format("new_{0}", i);
            return nLocations;
        }
    }

    /// <summary>
    /// Reference: https://www.ncei.noaa.gov/pub/data/uscrn/products/hourly02/HEADER.txt
    /// </summary>
    public class LocationInfo
    {
        /// <summary>
        /// Plain station metadata. The constructor assigns all six values unchanged.
        /// </summary>
        public string COUNTRY { get; set; }
        public string STATE { get; set; }
        public string STATION { get; set; }
        public string WMO { get; set; }
        /// <summary>
        /// Latitude and longitude are kept as given, separate from Location's X/Y order.
        /// </summary>
        public double LATITUDE { get; set; }
        public double LONGITUDE { get; set; }

        public LocationInfo(string country, string state, string station, string wmo, double latitude, double longitude)
        {
            COUNTRY = country;
            STATE = state;
            STATION = station;
            WMO = wmo;
            LATITUDE = latitude;
            LONGITUDE = longitude;
        }
    }
}
