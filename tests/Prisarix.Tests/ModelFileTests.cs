using System.IO;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    /// <summary>The jobs that open the shipped model and data files (Resources beside the plug-in).</summary>
    public class ModelFileTests
    {
        const string Agents = @"
place A = Create Agent
set A.Age = 35
set A.Age = 70
set A.Household_Size = 2
set A.Household_Size = 1
set A.Have_Child = 1
set A.Have_Child = 0
set A.Education = 3
set A.Education = 2
set A.Vehicle Count = 1
set A.Vehicle Count = 0
set A.Job Index = 4
set A.Job Index = 0
place P = Create Population
wire A.Traveler -> P.Create Agent";

        // Create Population classifies Create Agent's travellers with traveler_labels.onnx: one
        // share per cluster, summing to one.
        [Fact]
        public void CreatePopulationGivesClusterSharesOfTheAgents()
        {
            var shares = Definition.Run(Agents)["P"].Out("Result").Select(Convert.ToDouble).ToList();
            Assert.Equal(Key.COUNT_OF_CLUSTER, shares.Count);
            Assert.All(shares, s => Assert.InRange(s, 0.001, 0.9));
            Assert.Equal(1, shares.Sum(), 3);
        }

        // Traveler Classification gives each traveller the cluster probabilities that the same
        // person gets in Create Population (hhsize from the gender list, hhchild from the transit
        // pass list, hhvehcnt from the car list).
        [Fact]
        public void TravelerClassificationGivesEachTravellerItsClusterProbabilities()
        {
            var c = Definition.Run($@"place T = {Key.CSC057}
set T.CSC058 = ""{Path.Combine(PrisarixPath.Bin, Key.TRAVELER_CLASSIFICATION_MODEL)}""
set T.CSC060 = 70
set T.CSC062 = 1
set T.CSC064 = 2
set T.CSC066 = 3
set T.CSC068 = 0
set T.CSC071 = 1
place A = Create Agent
set A.Age = 70
set A.Household_Size = 1
set A.Have_Child = 0
set A.Education = 2
set A.Vehicle Count = 1
set A.Job Index = 3
place P = Create Population
wire A.Traveler -> P.Create Agent");
            var probabilities = c["T"].Out("CSC074").Select(Convert.ToDouble).ToList();
            Assert.Equal(c["P"].Out("Result").Select(Convert.ToDouble), probabilities, new Tolerance());
        }

        // GibbsSampler draws a synthetic population from the survey table of the seed; the first
        // tenth is burn-in.
        [Fact]
        public void GibbsSamplerGivesAPopulationForASeed()
        {
            var c = Definition.Run("place G = GibbsSampler\nset G.Random Seed = 1\nset G.Population = 20\nset G.Run = true");
            var people = c["G"].Out("Result").Select(p => ((string)p).Split(',').Select(int.Parse).ToArray()).ToList();
            Assert.Empty(c["G"].Messages());
            Assert.Equal(18, people.Count);
            Assert.All(people, p => Assert.Equal(new[] { true, true, true, true, true, true }, p.Zip(new[] { 3, 4, 2, 2, 2, 7 }, (v, n) => v >= 0 && v < n)));
        }

        class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-5;
            public int GetHashCode(double d) => 0;
        }
    }
}
