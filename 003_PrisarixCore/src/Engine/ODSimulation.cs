/*
 * Builds the raw trip list for one day type. It loads the trip-count and activity tables for the
 * chosen season and weekday flag, then has every block create its travelers. Demographics are
 * enriched once over the pooled population, and only after that does the travel demand simulation
 * run. Trips reach the caller only through rawTrips, because the method returns null whether or
 * not it was cancelled.
 */
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine
{
    public static class ODSimulation
    {
        public static PrisarixODMatrix Run(
            CancellationToken ct,
            List<Location> allBlocks,
            int season1based,
            int isWeekday,
            bool letOutside,
            string modelFolderPath,
            string modeDurationOnnxModelPath,
            ODCalibration odCalibration,
            bool includeResidents,
            bool includeTourists,
            bool overwriteTravelers,
            List<int> analyzedTimeOfDayIndices,
            List<int> unavailableModeIndices,
            string stateName,
            out List<Trip> rawTrips)
        {
           
            // An out parameter must be assigned before any return, and this empty list is what
            // callers see if the run is cancelled.
            rawTrips = new List<Trip>();
            var allTravelers = new List<Traveler>();
            // The trip-count and activity tables the travelers' daily schedules are drawn from.
            PopulationClusters.Initiate(Path.Combine(modelFolderPath, Key.PRISARIX_ONNX_MODEL_FILENAME_TRIPCOUNT), Path.Combine(modelFolderPath, Key.PRISARIX_ONNX_MODEL_FILENAME_ACTIVITY), season1based, isWeekday);

            foreach (var block in allBlocks)
            {
                // The include and overwrite flags decide which travelers each block creates. They
                // are pooled so that enrichment runs once over the whole population rather than
                // block by block.
                block.InitiateResidents(includeResidents, includeTourists, overwriteTravelers);

                allTravelers.AddRange(block.Travelers);
            }
            Console.WriteLine($"--- Complete Traveler Demographics");
            allTravelers.EnrichTravelers();

            // This runs only after every block has its travelers and those travelers have been
            // enriched.
            var allTrips = SimulationExtensions.RunTravelDemandSimulation(ct, modelFolderPath, modeDurationOnnxModelPath, allBlocks, season1based, isWeekday, letOutside, analyzedTimeOfDayIndices, stateName, unavailableModeIndices);
            if (!ct.IsCancellationRequested)
            {
                // Counts the trips whose destination location was never resolved.
                var count_of_unresolved_destinations = allTrips.Where(x => x.DestinationLocation == null).Count();
                rawTrips = allTrips;

                return null;
            }

            return null;
        }
    }
}
