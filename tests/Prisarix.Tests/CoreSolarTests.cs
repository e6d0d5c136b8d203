using Prisarix.Core;
using Xunit;

namespace Prisarix.Tests
{
    public class CoreSolarTests
    {
        // Weather fills SolarElevation/SolarAzi from these for every EPW hour; UTCI reads the
        // elevation. Philadelphia area (40N, 75W, UTC-5) on the 2021 June solstice.
        [Fact]
        public void SunPosition_MatchesSolsticeNoonMorningAndNight()
        {
            // Local solar noon is about 12:02 there: the sun stands due south at 90 - 40 + 23.44.
            Assert.Equal(73.44, SolarGeometry.solarelevation(40, -75, 2021, 6, 21, 12, 2, 0, -5), 1);
            Assert.InRange(SolarGeometry.solarazimuth(40, -75, 2021, 6, 21, 12, 2, 0, -5), 179, 181);
            // Mid-morning the sun is in the east-southeast and lower; at midnight it is below the
            // horizon by the same 26.56 degrees.
            Assert.InRange(SolarGeometry.solarazimuth(40, -75, 2021, 6, 21, 9, 0, 0, -5), 90, 120);
            Assert.InRange(SolarGeometry.solarelevation(40, -75, 2021, 6, 21, 9, 0, 0, -5), 40, 50);
            Assert.Equal(-26.56, SolarGeometry.solarelevation(40, -75, 2021, 6, 21, 0, 2, 0, -5), 0);
        }
    }
}
