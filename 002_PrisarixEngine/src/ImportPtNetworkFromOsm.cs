/*
 * Extracts a public transit network from an OSM file, passing the UTM string through.
 */
using Prisarix.Core.Data;

namespace Prisarix.Engine
{
    public static class ImportPtNetworkFromOsm
    {
        public static TransitNetwork Run(string osmFilePath, string utm)
        {
            return PublicTransitExtension.ExtractTransitNetwork(osmFilePath, utm);
        }
    }
}
