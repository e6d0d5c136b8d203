/*
 * Builds an origin–destination matrix from a set of blocks. After the license check, each block is
 * given residents from its population and cluster distribution, then the travel demand simulation
 * produces trips that are wrapped with the calibration. Null is returned when unlicensed or when
 * cancelled during the simulation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Prisarix.Core.Data;
using Prisarix.Core.Data.DB;
using Prisarix.Core.Process;
using UrbCore = Prisarix.Core.Data;
using Point = Itinero.LocalGeo.Coordinate;

namespace Prisarix.Engine
{
    public static class ODSimulation
    {
        /// <summary>
        /// Run
        /// </summary>
        public static PrisarixODMatrix Run(CancellationToken ct, List<UrbCore.Location> allBlocks, int season1based, int isWeekday, bool letOutside, string onnxModelPath, ODCalibration odCalibration)
        {
            var licensechecker = Core.SingletonLic.Instance;
            if (!licensechecker.IsLicensed) return null;
            foreach (var b in allBlocks)
            {
                // Population is rounded to a whole count with Math.Round, which rounds halves to
                // even: 2.5 gives 2, 3.5 gives 4.
                var pp = new Core.Data.PopulationProfile(Convert.ToInt32(Math.Round(b.UrbanFeatures.TotalPopulation)), b.UrbanFeatures.ClusterDistribution);
                b.InitiateResidents(pp);
            }
            // The combined location pairs from the out parameter are not used further.
            var trips0 = SimulationExtensions.RunTravelDemandSimulation(ct, onnxModelPath, allBlocks, season1based, isWeekday, letOutside, out var LocationPairCombined);
            if (ct.IsCancellationRequested) return null;
            return new PrisarixODMatrix(trips0, odCalibration);
        }
    }
}
