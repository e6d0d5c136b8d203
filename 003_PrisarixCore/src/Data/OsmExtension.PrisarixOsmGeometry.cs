/*
 * Turns a stream of OSM elements into geometries limited to the requested tags and geometry types.
 * Elements are first filtered by tag and rebuilt into complete features, so ways and relations
 * carry their member data. ToOsmGeometry then splits each feature into geometries, and each
 * geometry is tag- and type-checked again before being yielded lazily.
 */
using OsmSharp;
using OsmSharp.Streams;
using OsmSharp.Complete;
using OsmSharp.Tags;
using System;
using System.Collections.Generic;
using System.Linq;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    public static partial class OsmExtension
    {
        public static IEnumerable<OsmGeometry> ToPrisarixOsmGeometry(
            this IEnumerable<OsmGeo> osmDataStorage,
            string tags,
            params GeometryType[] geoRequest
        )
        {
            var ns = tags.ParseTagStrings();
            foreach (var feature in osmDataStorage.Where(x => x.Tags.HasAnyTag(ns)).ToComplete())
            {
                if (feature.ToOsmGeometry() is { } features)
                {
                    foreach (var geometry in features)
                    {
                        if (geometry == null)
                            continue;
                        if (!geometry.Tags.HasAnyTag(ns))
                            continue;
                        // Only an explicit null array lets every type through; calling with no
                        // types gives an empty params array, which matches none.
                        if (geoRequest == null)
                        {
                            yield return geometry;
                            continue;
                        }

                        if (geoRequest.Contains(geometry.Type))
                        {
                            yield return geometry;
                        }
                    }
                }
            }
        }
        
    }
}
