/*
 * Writes arrays of NetTopologySuite geometries to a GeoJSON file as a FeatureCollection, with
 * either empty or caller-supplied attribute tables. It also merges several GeoJSON files into one
 * JSON string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Prisarix.Core.Process;

public static class GeoJsonExtension
{
    public static void WriteToGeoJson(this Geometry[] geometries, string filePath)
    {
        var geojson = new GeoJsonWriter();
        FeatureCollection fC = new FeatureCollection();
        foreach (var geom in geometries)
        {
            fC.Add(new Feature(geom, new AttributesTable()));
        }

        var json = geojson.Write(fC);
        File.WriteAllText(filePath, json);
    }

    public static void WriteToGeoJson(this Geometry[] geometries, AttributesTable[] attributes, string filePath)
    {
        var geojson = new GeoJsonWriter();
        FeatureCollection fC = new FeatureCollection();
        // Geometries and attribute tables are paired by index, so attributes needs at least as
        // many entries as geometries, or the indexer throws.
        for (int i = 0; i < geometries.Length; i++)
        {
            fC.Add(new Feature(geometries[i], attributes[i]));
        }

        var json = geojson.Write(fC);
        File.WriteAllText(filePath, json);
    }

    public static string MergeGeoJsonFiles(List<string> jsonFiles)
    {
        // An empty list throws here, and a single file comes back as its exact text without being
        // parsed.
        string jsonResult = File.ReadAllText(jsonFiles[0]);
        if (jsonFiles.Count > 1)
        {
            JObject obj = JObject.Parse(jsonResult);
            for (int i = 1; i < jsonFiles.Count; i++)
            {
                JObject add = JObject.Parse(File.ReadAllText(jsonFiles[i]));
                // Later files are merged into the first one. Union adds array items, such as
                // features, only when no equal item is already present, while later scalar values
                // replace earlier ones.
                obj.Merge(add, new JsonMergeSettings() { MergeArrayHandling = MergeArrayHandling.Union });
            }

            // Finally, serialize your merged JSON:
            jsonResult = JsonConvert.SerializeObject(obj);
        }

        return jsonResult;
    }
}
