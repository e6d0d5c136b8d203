/*
 * Builds a routable street network from an OSM stream. ExtractStreets keeps every node and only
 * the ways tagged "highway", and picks a UTM zone from the first way's first node when none is
 * passed in. It then extracts per-street metadata, turns the ways into PrisarixWay records and
 * loads them into an Itinero RouterDb. The two ExtractStreetNetwork overloads, one for a stream
 * and one for a file path, wrap that result in a StreetNetwork. When biases are supplied, they
 * pass it through RebuildStreetNetworkWithBias, which writes the biases into the metadata and
 * rebuilds the network. The progress bar is moved to fixed fractions along the way: 0.3, 0.5, 0.7
 * and 0.9.
 */
#nullable disable warnings
using System;
using System.Collections.Generic;
using System.Linq;
using OsmSharp.Streams;
using Itinero;
using OsmSharp.Complete;
using OsmSharp;
using System.IO;
using SRTM;
using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    public static class StreetNetworkExtensions
    {
        private static (RouterDb routerDb, Dictionary<long, Dictionary<string, string>> meta, string utm) ExtractStreets(OsmStreamSource source, SRTMData srtmData = null,string utm = null)
        {
            var streetNetworkDb = new RouterDb();
            var streetRouteMetaDic = new Dictionary<long, Dictionary<string, string>>();
            
            Utility.UpdateEtoProgressBar(0.3);

            // Every node is kept so that the kept ways can later be completed with their
            // coordinates; relations and ways without a highway tag are dropped.
            var completes = source.Where(osmGeo => osmGeo.Type == OsmGeoType.Node || (osmGeo.Type == OsmGeoType.Way 
                                                                                      && osmGeo.Tags != null 
                                                                                      && osmGeo.Tags.ContainsKey("highway")));

            // Completing gives each way its node objects, which the UTM lookup below reads through
            // Nodes[0].
            var completeSource = completes.ToComplete();
            
            Utility.UpdateEtoProgressBar(0.5);

            // If the stream holds no way at all, the loop finds nothing and utm stays null for the
            // steps that follow.
            if (utm == null)
            {
                foreach (var completeOsmGeo in completeSource)
                {
                    if (completeOsmGeo.Type != OsmGeoType.Way) continue;
                    
                    var node = ((CompleteWay)completeOsmGeo).Nodes[0];
                    var worldOrigin = new WorldOrigin(node.Longitude.Value, node.Latitude.Value, node.Longitude.Value);
                    utm = worldOrigin.Utm;
                    break;
                }
                // The loop leaves the stream part-way; the passes below read it from the start.
                completeSource.Reset();
            }
            
            // Metadata is read from the unfiltered source. The dictionary is handed to the way
            // extraction and is later replaced by the stream source's own RouteMetaDict.
            streetRouteMetaDic = OsmExtension.ExtractStreetMetadatas(source, utm, srtmData);

            List<PrisarixWay> wayWithMetaDatas = PublicTransitExtension.ExtractStreetPrisarixWays(completeSource, utm, streetRouteMetaDic);

            Utility.UpdateEtoProgressBar(0.7);

            using (var osmStreamSource = new PrisarixOsmStreamSource(wayWithMetaDatas, utm, Key.OSM_WAY_ID, false))
            {
                streetNetworkDb = RoutingExtension.LoadRouterDb(osmStreamSource,null, srtmData);
                // Contracted graphs are added for each profile only when no elevation data was
                // given.
                if (srtmData == null) //if network does not have 3D info
                    foreach (var profile in RoutingExtension.GetAllProfiles())
                    {
                        streetNetworkDb.AddContracted(profile);
                    }

                // This is read inside the using block, after LoadRouterDb has consumed the stream
                // and before the source is disposed.
                streetRouteMetaDic = osmStreamSource.RouteMetaDict;
            }
            
            var result = (routerDb: streetNetworkDb, meta: streetRouteMetaDic, utm);
            return result;
        }

        /// <summary>
        /// The network is rebuilt with biases only when the list is non-null and has at least one
        /// entry; otherwise it is returned as built.
        /// </summary>
        public static StreetNetwork ExtractStreetNetwork(OsmStreamSource source, SRTMData srtmData = null, string utm = null, List<BiasedRoutingElement> biases = null)
        {
            var streetNetworkDb = new RouterDb();
            var streetRouteMetaDic = new Dictionary<long, Dictionary<string, string>>();

            var result = ExtractStreets(source, srtmData,utm);
            // The UTM zone chosen during extraction is kept so that the bias rebuild works in the
            // same zone.
            utm = result.utm;
            streetNetworkDb = result.routerDb;
            streetRouteMetaDic = result.meta;
           
            Utility.UpdateEtoProgressBar(0.9);

            var streetNetwork = new StreetNetwork(streetNetworkDb, streetRouteMetaDic);

            if (biases != null && biases.Count > 0) streetNetwork = streetNetwork.RebuildStreetNetworkWithBias(biases, utm);
            return streetNetwork;
        }

        public static StreetNetwork ExtractStreetNetwork(string osmFilePath, SRTMData srtmData = null, string utm = null, List<BiasedRoutingElement> biases = null)
        {
            var streetNetworkDb = new RouterDb();
            var streetRouteMetaDic = new Dictionary<long, Dictionary<string, string>>();

            // The file stays open until extraction has read everything it needs from it.
            using (var fs = new FileInfo(osmFilePath).OpenRead())
            {
                OsmStreamSource source = null;
                // Only ".osm.pbf" and ".osm" names, in any case, are recognised; any other
                // extension leaves the source null before extraction.
                if(osmFilePath.EndsWith(".osm.pbf", StringComparison.OrdinalIgnoreCase)) source = new PBFOsmStreamSource(fs);
                else if (osmFilePath.EndsWith(".osm", StringComparison.OrdinalIgnoreCase)) source = new XmlOsmStreamSource(fs);
                var result = ExtractStreets(source, srtmData, utm);
                utm = result.utm;
                streetNetworkDb = result.routerDb;
                streetRouteMetaDic = result.meta;
                Utility.UpdateEtoProgressBar(0.9);
            }

            var streetNetwork = new StreetNetwork(streetNetworkDb, streetRouteMetaDic);

            if (biases != null && biases.Count > 0) streetNetwork = streetNetwork.RebuildStreetNetworkWithBias(biases, utm);
            return streetNetwork;
        }

        public static StreetNetwork RebuildStreetNetworkWithBias(this StreetNetwork stNet, List<BiasedRoutingElement> biases, string utm)
        {
            
            // Only slots 0 through COUNT_OF_MODE-2 get a list, and the loops below visit only
            // those. For example, if COUNT_OF_MODE were 4, slots 0, 1 and 2 would be filled.
            var bias = new List<BiasedRoutingElement>[Key.COUNT_OF_MODE];
            for (int i = 0; i < Key.COUNT_OF_MODE-1; i++)
            {
                bias[i] = new List<BiasedRoutingElement>();
            }

            foreach (BiasedRoutingElement biasedRoutingElement in biases)
            {
                // Each bias goes into the list picked by its ModeIndex.
                bias[biasedRoutingElement.ModeIndex].Add(biasedRoutingElement);
            }

            for (var i = 0; i < Key.COUNT_OF_MODE-1; i++)
            {
                // Modes with no biases are skipped, so their metadata stays as it was.
                if(bias[i].Count == 0) continue;
                stNet.AddBiasedRouingFactorsToMeta(bias[i], i, elementCountKey: Key.BIAS_ELEMENT_KEYS[i]);
            }

            // The biased network is flattened to raw polylines and metadata, and a new
            // StreetNetwork is built from them, so the caller gets a new object rather than stNet.
            var (polylines, meta) = stNet.ExtractRaw(utm);
            return new StreetNetwork(polylines, meta, utm);
        }
    }
}
