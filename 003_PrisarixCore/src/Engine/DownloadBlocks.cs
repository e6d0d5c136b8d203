/*
 * Turns Census geography, downloaded one county at a time, into Location records.
 * DownloadBlockGeojson groups the requested codes by state, fetches one GeoJSON file per distinct
 * county code into the given directory and merges them into one string. A CreateBlocks overload
 * then walks the merged features, splits multi-part geometries and keeps one ring per part. Each
 * closed polyline becomes a Location with a GEOID, a running index, a centre, land area and
 * population. The box overload of Run keeps only parts lying strictly inside the box, while the
 * code-list overload filters by GEOID and can crop by centre.
 */
using Microsoft.Data.Analysis;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine;

public static class DownloadBlocks
{
    /// <summary>
    /// Bounds are inclusive and eps widens the box on every side: with top 40 and eps 0.5, a point
    /// at Y 40.5 passes while Y 40.6 fails.
    /// </summary>
    private static bool InsideBBox(Point3f p, double top, double bottom, double right, double left, double eps = 0.0)
    {
        return p.Y <= top + eps && p.Y >= bottom - eps &&
               p.X <= right + eps && p.X >= left - eps;
    }

    /// <summary>
    /// A null or point-less polyline counts as not inside, so an empty shape never passes;
    /// otherwise the loop returns false at the first vertex outside.
    /// </summary>
    private static bool PolylineFullyWithinBBox(Polyline poly, double top, double bottom, double right, double left, double eps = 0.0)
    {
        if (poly == null || poly.Points == null || poly.Points.Count == 0) return false;
        for (int i = 0; i < poly.Points.Count; i++)
        {
            if (!InsideBBox(poly.Points[i], top, bottom, right, left, eps)) return false;
        }
        return true;
    }
    
    /// <summary>
    /// cropBound, when given, is read as four comma-separated numbers in the order top, bottom,
    /// right, left, and fewer than four throws. Features are kept by comparing their GEOID with the
    /// normalized codes, and cropping tests each block's centre, not its outline.
    /// </summary>
    private static List<Location> CreateBlocks(string jsonString, IEnumerable<string> rawFipsList, string granularity, string? cropBound = null)
    {
        bool cropExists = cropBound != null;
        double top=0, bottom=0, right=0, left=0;
        if (cropExists)
        {
            var cropValues = cropBound!.Split(',').ToList();
            // Parsing uses single precision and the invariant culture, so a decimal point is
            // required whatever the machine locale, and only float precision survives the widening
            // to double.
            top = System.Convert.ToSingle(cropValues[0], System.Globalization.CultureInfo.InvariantCulture);
            bottom = System.Convert.ToSingle(cropValues[1], System.Globalization.CultureInfo.InvariantCulture);
            right = System.Convert.ToSingle(cropValues[2], System.Globalization.CultureInfo.InvariantCulture);
            left = System.Convert.ToSingle(cropValues[3], System.Globalization.CultureInfo.InvariantCulture);
        }

        bool isPartialFips;
        // Only the first raw code sets isPartialFips, and that mode then applies to every feature.
        // An empty list throws here.
        _ = USGeoCoder.GetFips(rawFipsList.First(), granularity, out isPartialFips);
        // This query is lazy, so each Contains below re-runs GetFips over every raw code. Distinct
        // collapses raw codes that normalize to the same value.
        IEnumerable<string> fipsList = rawFipsList
            .Select(x =>
            {
                bool _;
                return USGeoCoder.GetFips(x, granularity,out _);
            })
            .Distinct();
        
        // In the non-partial mode each GEOID is cut to the length of the first normalized code
        // before the lookup. For example, a 5-character code compares the first 5 characters of
        // each GEOID, and a shorter GEOID throws.
        int countyFipsLength = fipsList.First().Count();
        List<Location> blocks = new List<Location>();
        
        var geojson = new GeoJson(jsonString);
        var features = geojson.FeatureCollection;
        // index advances only when a block is added, so the result's Index values run 0, 1, 2 in
        // list order with no gaps from skipped parts.
        int index = 0;
        for (int i = 0; i < features.Count; i++)
        {
            var feature = features[i];
            // For county granularity 
            if(isPartialFips && !fipsList.Contains(feature.Attributes.GetOptionalValue(Key.TIGERKEY_GEOID).ToString())) continue;
            // For census block, tract, blockgroup granularity
            // Note that census tract and census block group in State are corresponded from State and County FIPS codes
            if(!isPartialFips && !fipsList.Contains(feature.Attributes.GetOptionalValue(Key.TIGERKEY_GEOID).ToString().Substring(0, countyFipsLength))) continue;
            var keys = feature.Attributes.GetNames().ToList();
            var values = new List<string>();
            foreach (var key in keys)
            {
                object? value = feature.Attributes[key];
                if (value != null) values.Add(value.ToString()); else values.Add(null);
            }
            var attributes = keys.Zip(values, (key, value) => new { key, value })
                .ToDictionary(x => x.key, x=>x.value);
            // Each part of a multi-part geometry becomes its own Location sharing the feature's
            // GEOID, and area and population are divided evenly among the parts.
            for (int j = 0; j < feature.Geometry.NumGeometries; j++)
            {
                var geo = feature.Geometry.GetGeometryN(j);
                // With several boundary rings, the loop keeps the first ring whose Area is
                // strictly larger than every earlier one. If all areas are zero or tied, index 0
                // is used.
                if (geo.Boundary.NumGeometries > 1)
                {
                    // 找出最大面积的 Geometry
                    int maxIndex = 0;
                    double maxArea = 0.0;
                    for (int k = 0; k < geo.Boundary.NumGeometries; k++)
                    {
                        var subGeometry = geo.Boundary.GetGeometryN(k);
                        double area = subGeometry.Area;
                        if (area > maxArea)
                        {
                            maxArea = area;
                            maxIndex = k;
                        }
                    }
                
                    // 返回面积最大的 Geometry
                    geo = geo.Boundary.GetGeometryN(maxIndex);
                }

                var ptArray = geo.Coordinates;
                if (ptArray.Count() == 0)
                {
                    continue;       // JSON does not exist in Census Bureau
                }
                // Coordinates are narrowed to float, with Z carried over.
                var points = ptArray.Select(pt => new Point3f(
                        System.Convert.ToSingle(pt.X),
                        System.Convert.ToSingle(pt.Y),
                        System.Convert.ToSingle(pt.Z)))
                    .ToList();
                var polygon = new Polyline(points);
                
                // Parts whose polyline is not closed are dropped without a log.
                if (polygon.IsClosed)
                {
                    var block = new Location();
                    block.Polygon = polygon;
                    block.Pt = polygon.Center;
                    if (cropExists)
                    {
                        // Edges are inclusive, so a block whose centre is inside is kept even if
                        // its outline crosses the box. The skip happens before an index is taken.
                        if (block.Pt.Y > top || block.Pt.Y < bottom || block.Pt.X > right || block.Pt.X < left) continue;
                    }
                    // The GEOID attribute must be present, or the dictionary lookup throws.
                    block.ID = attributes[Key.TIGERKEY_GEOID].ToString()!;
                    block.Index = index;
                    index++;
                    // Integer division splits the land area: 1000 over 3 parts gives 333 each. A
                    // null, non-integer or out-of-range value reaches the catch, which sets the
                    // field to Int32.MaxValue.
                    try
                    {
                        block.UrbanFeatures.AreaLandSqm = System.Convert.ToInt32(attributes[Key.TIGERKEY_AREALAND].ToString()!)/feature.Geometry.NumGeometries;
                    }
                    catch
                    {
                        block.UrbanFeatures.AreaLandSqm = Int32.MaxValue;
                    }
                    // Population has no fallback, so a missing or non-integer value throws out of
                    // CreateBlocks.
                    block.UrbanFeatures.TotalPopulation = System.Convert.ToInt32(attributes[Key.TIGERKEY_POP].ToString()!)/feature.Geometry.NumGeometries;
                    blocks.Add(block);
                }
            }
        }
        return blocks;
    }
    
    /// <summary>
    /// No code filtering is done here. A part survives only if every vertex lies strictly inside
    /// the box, checked on the raw double coordinates before the conversion to float.
    /// </summary>
    private static List<Location> CreateBlocks(string jsonString, double top, double bottom, double right, double left)
    {
        List<Location> blocks = new List<Location>();
        
        var geojson = new GeoJson(jsonString);
        var features = geojson.FeatureCollection;
        int index = 0;
        for (int i = 0; i < features.Count; i++)
        {
            var feature = features[i];
            var keys = feature.Attributes.GetNames().ToList();
            var values = new List<string>();
            foreach (var key in keys)
            {
                object? value = feature.Attributes[key];
                if (value != null) values.Add(value.ToString()); else values.Add(null);
            }
            var attributes = keys.Zip(values, (key, value) => new { key, value })
                .ToDictionary(x => x.key, x=>x.value);
            for (int j = 0; j < feature.Geometry.NumGeometries; j++)
            {
                var geo = feature.Geometry.GetGeometryN(j);
                if (geo.Boundary.NumGeometries > 1)
                {
                    // 找出最大面积的 Geometry
                    int maxIndex = 0;
                    double maxArea = 0.0;
                    for (int k = 0; k < geo.Boundary.NumGeometries; k++)
                    {
                        var subGeometry = geo.Boundary.GetGeometryN(k);
                        double area = subGeometry.Area;
                        if (area > maxArea)
                        {
                            maxArea = area;
                            maxIndex = k;
                        }
                    }
                
                    // 返回面积最大的 Geometry
                    geo = geo.Boundary.GetGeometryN(maxIndex);
                }

                var ptArray = geo.Coordinates;
                if (ptArray.Count() == 0)
                {
                    continue;       // JSON does not exist in Census Bureau
                }
                
                // The comparisons are exclusive: a vertex with Y exactly equal to top fails, and
                // one such vertex drops the whole part.
                int withinBoundCount = ptArray.Where(x => x.Y<top && x.Y>bottom && x.X<right && x.X>left).Count();
                if (withinBoundCount < ptArray.Count()) continue;
                
                var points = ptArray.Select(pt => new Point3f(
                        System.Convert.ToSingle(pt.X),
                        System.Convert.ToSingle(pt.Y),
                        System.Convert.ToSingle(pt.Z)))
                    .ToList();
                var polygon = new Polyline(points);
                
                if (polygon.IsClosed)
                {
                    var block = new Location();
                    block.Polygon = polygon;
                    block.Pt = polygon.Center;
                    block.ID = attributes[Key.TIGERKEY_GEOID].ToString()!;
                    block.Index = index;
                    index++;
                    try
                    {
                        block.UrbanFeatures.AreaLandSqm = System.Convert.ToInt32(attributes[Key.TIGERKEY_AREALAND].ToString()!)/feature.Geometry.NumGeometries;
                    }
                    catch
                    {
                        block.UrbanFeatures.AreaLandSqm = Int32.MaxValue;
                    }
                    block.UrbanFeatures.TotalPopulation = System.Convert.ToInt32(attributes[Key.TIGERKEY_POP].ToString()!)/feature.Geometry.NumGeometries;
                    blocks.Add(block);
                }
            }
        }
        return blocks;
    }

    /// <summary>
    /// Codes are grouped by their state-level form, read through US_County and deduplicated with a
    /// HashSet, so a county listed twice is fetched once. Each file goes to
    /// directory/&lt;code&gt;.geojson, and the paths are merged in download order.
    /// </summary>
    public static string DownloadBlockGeojson(List<string> fipsList, string directory, string granularity)
    {
        var fipsGroup = fipsList.GroupBy(x => {
            bool _;
            return USGeoCoder.GetFips(x, Key.BLOCK_GRANULARITY_STATE, out _);
        });
        List<string> files = new List<string>();
        foreach (var stateGroup in fipsGroup)
        {
            var groupedFips = stateGroup.ToList();
            var stateFipsList = groupedFips.Select(x => new US_County(x).Fips).ToList();
            var countyFips = (new HashSet<string>(stateFipsList)).ToList();
            foreach (var fips in countyFips)
            {
                var filePath = Path.Combine(directory, fips + ".geojson");
                string url = string.Empty;
                // The first two characters of the code go as the state part and the rest as the
                // county part. Any other granularity value leaves url empty.
                if (granularity == Key.BLOCK_GRANULARITY_BLOCK)
                    url = DownloadExtension.GenTigerCbUrl(fips.Substring(0,2), fips.Substring(2));
                else if (granularity == Key.BLOCK_GRANULARITY_BLOCKGROUP)
                    url = DownloadExtension.GenTigerCbgUri(fips.Substring(0,2), fips.Substring(2));
                else if (granularity == Key.BLOCK_GRANULARITY_TRACT)
                    url = DownloadExtension.GenTigerCTractUrl(fips.Substring(0,2), fips.Substring(2));
                PrisarixDownload prisarixDownload = new PrisarixDownload(url);
                prisarixDownload.StartDownloadToFile(filePath);
                files.Add(filePath);    // Save json for merging
            }
        }
        // Merge geojson
        string geojson = GeoJsonExtension.MergeGeoJsonFiles(files);
        return geojson;
    }

    /// <summary>
    /// Only counties intersecting the box are fetched, and their codes are deduplicated. Clipping
    /// to the box is left to CreateBlocks.
    /// </summary>
    public static List<Location> Run(double top, double bottom, double right, double left, string directory, string granularity)
    {
        // Get intersect counties to the boundary
        var counties = USGeoCoder.GetCounties(top, bottom, right, left);
        string geojson = DownloadBlockGeojson(counties.Select(x=>x.Fips).Distinct().ToList(), directory, granularity);
        var blocks = CreateBlocks(geojson, top, bottom, right, left);
        return blocks;
    }
    
    public static List<Location> Run(List<string> fipsList, string directory, string granularity, string? cropBound = null)
    {
        string geojson = DownloadBlockGeojson(fipsList, directory, granularity);
        var blocks = CreateBlocks(geojson, fipsList, granularity, cropBound);
        return blocks;
    }
}
