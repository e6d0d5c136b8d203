/*
 * Forwards the OSM path, UTM string, elevation data and optional transit type keys to
 * ExtractTransitNetwork, passing null for the two arguments in between.
 */
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine;

public static class ImportPtNetworkFromOsm
{
    public static TransitNetwork? Run(string osmFilePath, string utm, SRTM.SRTMData srtmData, string[]? ptTypeKeys = null)
    {
        var ptNetwork = PublicTransitExtension.ExtractTransitNetwork(osmFilePath, utm, srtmData, null, null, ptTypeKeys);
        return ptNetwork;
    }
}
