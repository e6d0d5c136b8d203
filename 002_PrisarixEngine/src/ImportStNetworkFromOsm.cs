/*
 * Extracts a street network from an OSM file; the callee takes the cache folder before the UTM
 * string.
 */
using Prisarix.Core.Data;

namespace Prisarix.Engine
{
    public static class ImportStNetworkFromOsm
    {
        public static StreetNetwork Run(string osmFilePath, string utm, string cacheFolder)
        {
            return StreetNetworkExtensions.ExtractStreetNetwork(osmFilePath, cacheFolder, utm);
        }

    }
}
