using System.IO;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Prisarix.Grasshopper;
using Xunit;
using Key = Prisarix.Core.Data.Key;

namespace Prisarix.Tests
{
    /// <summary>The blocks' own calls in the jobs: Transform Block's remapping, Run Simulation's
    /// agents, their attributes and daily schedules.</summary>
    public class CoreLocationTests
    {
        // The trip world's street network, as Load Street Network gives it.
        static StreetNetwork Net() => (StreetNetwork)Definition.Run("place S = Load Street Network\nset S.Path = file:world_ST.geojson", TripWorld.Copy())["S"].Out("Street Network")[0];

        // A block at lon x, lat y of the trip world, all of its residents in the given cluster.
        static Location Block(float x, float y, int cluster)
        {
            var block = new Location { ID = cluster.ToString(), Pt = new Point3f(x, y, 0), Polygon = new Polyline(new[] { new Point3f(x, y, 0) }) };
            block.UrbanFeatures.ClusterDistribution = new double[Key.COUNT_OF_CLUSTER];
            block.UrbanFeatures.ClusterDistribution[cluster] = 1;
            return block;
        }

        // Transform Block splits A (2 hotels, 800 tourists, 20 degrees) over two targets beside it
        // and folds B and C into the first: every copy keeps A's climate, the tourists split as
        // the hotels do, and the first target's shares are the mean of A, B and C in either order.
        [Fact]
        public void TransformBlock_KeepsClimateSplitsTouristsAndAveragesFoldedBlocks()
        {
            var net = Net();
            var a = Block(-71.081f, 42.348f, 0);
            a.UrbanFeatures.PoiCount_Hotel = 2;
            a.UrbanFeatures.TouristPopulation = 800;
            a.Temperature[0] = 20;
            var (b, c) = (Block(-71.079f, 42.352f, 1), Block(-71.082f, 42.351f, 2));
            var targets = new List<Point3f> { new Point3f(-71.081f, 42.348f, 0), new Point3f(-71.081f, 42.3475f, 0) };

            foreach (var blocks in new[] { new List<Location> { a, b, c }, new List<Location> { a, c, b } })
            {
                var t = LocationExtension.TransformResolution(blocks, targets, net);
                Assert.Equal(new[] { 20d, 20d }, t.Select(l => l.Temperature[0]));
                Assert.Equal(new[] { 400, 400 }, t.Select(l => l.UrbanFeatures.TouristPopulation));
                Assert.Equal(new[] { 0.333, 0.333, 0.333, 0 }, t[0].UrbanFeatures.ClusterDistribution.Take(4).Select(s => Math.Round(s, 3)));
            }
        }

        // TransformResolution with target weights gives one target all of 7 x 10 jobs: 70 in all.
        [Fact]
        public void TransformResolutionWithWeights_KeepsTheJobTotal()
        {
            var a = Block(-71.081f, 42.348f, 0);
            a.UrbanFeatures.JobCounts = Enumerable.Repeat(10, 7).ToArray();

            var t = LocationExtension.TransformResolution(new List<Location> { a }, new List<Point3f> { a.Pt }, new List<Polyline> { a.Polygon }, new List<int[]> { Enumerable.Repeat(1, 11).ToArray() }, Net(), false);

            Assert.Equal(new[] { 10, 10, 10, 0, 0, 30, 10 }, t[0].UrbanFeatures.JobCounts);
        }

        // Run Simulation with residents and tourists on gives a block with no residents and 2
        // hotels its tourist agents.
        [Fact]
        public void InitiateResidents_GivesABlockWithoutResidentsItsTourists()
        {
            var block = new Location { ID = "h" };
            block.UrbanFeatures.PoiCount_Hotel = 2;

            block.InitiateResidents(true, true, true);

            Assert.NotEmpty(block.Travelers);
            Assert.All(block.Travelers, t => Assert.Contains(t.ClusterLabel, new[] { 5, 6 }));
        }

        // 20 travellers of cluster 1 and a 12-row table: every one gets a row.
        [Fact]
        public void EnrichTravelers_GivesEveryTravellerARow()
        {
            var travelers = Enumerable.Range(0, 20).Select(i => new Traveler { ClusterLabel = 1 }).ToList();

            travelers.EnrichTravelers();

            Assert.All(travelers, t => Assert.InRange(t.HouseholdSize, 1, 6));
        }

        // Each daily schedule is numbered 1, 2, 3, ... through its trip home.
        [Fact]
        public void GenerateDailySchedule_NumbersTheTripHomeNext()
        {
            PopulationClusters.Initiate(Path.Combine(PrisarixPath.Bin, Key.PRISARIX_ONNX_MODEL_FILENAME_TRIPCOUNT), Path.Combine(PrisarixPath.Bin, Key.PRISARIX_ONNX_MODEL_FILENAME_ACTIVITY), 1, 1);
            var home = new Location { ID = "h" };

            var schedules = Enumerable.Range(0, 20).Select(i => new Traveler(i, home, Key.ACTIVITY_HOME, 1 + i % Key.COUNT_OF_CLUSTER, home, 1).GenerateDailySchedule(1, 1)).ToList();

            Assert.NotEmpty(schedules.SelectMany(s => s));
            Assert.All(schedules, s => Assert.Equal(Enumerable.Range(1, s.Count), s.Select(t => t.Order)));
        }
    }
}
