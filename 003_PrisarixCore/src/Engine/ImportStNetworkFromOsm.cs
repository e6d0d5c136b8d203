/*
 * Extracts a StreetNetwork from either an OSM file path or an already-open stream source. Both
 * overloads forward the elevation data, UTM string and optional routing biases, with srtmData
 * placed before utm in the call.
 */
using Prisarix.Core.Data;

namespace Prisarix.Core.Engine;

public static class ImportStNetworkFromOsm
{
    public static StreetNetwork Run(string osmFilePath, string utm, SRTM.SRTMData srtmData, List<BiasedRoutingElement>? biases)
    {
        var streetNetwork = StreetNetworkExtensions.ExtractStreetNetwork(osmFilePath, srtmData, utm, biases);
        return streetNetwork;
    }
    
    public static StreetNetwork Run(OsmSharp.Streams.OsmStreamSource source, string utm, SRTM.SRTMData srtmData, List<BiasedRoutingElement>? biases)
    {
        var streetNetwork = StreetNetworkExtensions.ExtractStreetNetwork(source, srtmData, utm, biases);
        return streetNetwork;
    }
}
