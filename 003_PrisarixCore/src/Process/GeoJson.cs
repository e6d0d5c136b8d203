/*
 * Loads a GeoJSON feature collection from a string, exposes its geometries and attribute tables,
 * removes features whose center lies outside a rectangle, and writes what remains back to a file.
 * Every member works on the one collection held in _featureCollection, so Crop changes what
 * Geometries, Attributes, ExtractAttributes and WriteToGeoJson return afterwards.
 */
using System.Runtime.CompilerServices;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Prisarix.Core.Data;
using static Prisarix.Core.Process.GeoProcessing;

namespace Prisarix.Core.Process;

public class GeoJson
{
    private FeatureCollection _featureCollection;

    public FeatureCollection FeatureCollection => _featureCollection;

    public IEnumerable<Geometry> Geometries => _featureCollection.Select(x => x.Geometry);
    public IEnumerable<IAttributesTable> Attributes => _featureCollection.Select(x => x.Attributes);

    public GeoJson(string jsonString)
    {
        var geojson = new GeoJsonReader();
        _featureCollection = geojson.Read<FeatureCollection>(jsonString);
    }

    public void Crop(double left, double right, double top, double bottom, string utmZone)
    {
        // Runs from the last index down so RemoveAt never shifts a feature that has not been
        // checked yet.
        for (int i = _featureCollection.Count - 1; i >= 0; i--)
        {
            var currFeature = _featureCollection[i];
            var center = new Polyline(currFeature.Geometry).Center;
            // The bounds are inclusive: with left 0 and right 10, a center at X 10 is kept and one
            // at X 10.5 is removed.
            if (center.X > right || center.X < left || center.Y > top || center.Y < bottom)
            {
                _featureCollection.RemoveAt(i);
            }
        }
    }

    public void WriteToGeoJson(string filePath)
    {
        var geojson = new GeoJsonWriter();
        var json = geojson.Write(_featureCollection);
        File.WriteAllText(filePath, json);
    }

    public IEnumerable<string> ExtractAttributes(string key)
    {
        return Attributes.Select(x => x.GetOptionalValue(key).ToString());
    }
}
