/*
 * Loads line and polygon features from a Parquet file whose geometry column holds WKB. The file is
 * read one row group at a time: each column is read on its own, the geometry is decoded with
 * NetTopologySuite and flattened into coordinate paths, and the other columns become a
 * case-insensitive property map per feature. Columns that fail to read are logged and dropped, a
 * row group without its geometry column is skipped whole, and rows with absent, unparsable or
 * pathless geometry produce no record.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Parquet;
using Parquet.Data;
using Parquet.Schema;
using System.Text.Json;

namespace Prisarix.Core.Data;

public static class GeoParquetReader
{
    /// <summary>
    /// Matched case-insensitively against the schema; the first schema field that matches any of
    /// these wins, so schema order, not the order of this array, decides when several are present.
    /// </summary>
    private static readonly string[] GeometryNames = { "geometry", "wkb_geometry", "geom" };

    public static async Task<List<FeatureRecord>> ReadFeaturesAsync(
        string parquetPath,
        Action<string>? log = null,
        string? geometryColumnOverride = null)
    {
        var results = new List<FeatureRecord>();
        var wkbReader = new WKBReader();


        using var reader = await ParquetReader.CreateAsync(parquetPath);
        var dataFields = reader.Schema.GetDataFields().ToList();


        DataField? geomField = null;
        // An override replaces the default names entirely, with no fallback to them; an empty
        // override counts as none.
        if (!string.IsNullOrEmpty(geometryColumnOverride))
            geomField = dataFields.FirstOrDefault(f => f.Name.Equals(geometryColumnOverride, StringComparison.OrdinalIgnoreCase));
        else
            geomField = dataFields.FirstOrDefault(f => GeometryNames.Any(n => n.Equals(f.Name, StringComparison.OrdinalIgnoreCase)));
        if (geomField is null)
            throw new InvalidOperationException("No geometry column found. Tried: " + (geometryColumnOverride ?? string.Join('/', GeometryNames)));

        // Every other field becomes a candidate attribute, compared by name without case so the
        // geometry never reappears as a property.
        var attrFields = dataFields.Where(f => !f.Name.Equals(geomField.Name, StringComparison.OrdinalIgnoreCase)).ToList();

        for (int rg = 0; rg < reader.RowGroupCount; rg++)
        {
            using var rgReader = reader.OpenRowGroupReader(rg);

            // Read geometry & attributes generically; let unsupported types be skipped.
            var colByName = new Dictionary<string, DataColumn>(StringComparer.OrdinalIgnoreCase);
            var skipped = new List<string>();

            // Geometry is read first and each column in its own try block, so an unreadable type
            // loses only that column; the dictionary ignores case to match the later lookups by
            // field name.
            foreach (var f in new[] { geomField }.Concat(attrFields))
            {
                try
                {
                    var col = await rgReader.ReadColumnAsync(f);
                    colByName[f.Name] = col;
                }
                catch (Exception ex)
                {
                    skipped.Add($"{f.Name} ({f.ClrType.Name}) -> {ex.Message}");
                }
            }

            if (skipped.Count > 0)
                log?.Invoke($"[RowGroup {rg}] Skipped columns:\n - " + string.Join("\n - ", skipped));

            // Without decoded geometry no row in this group can become a feature, so the whole
            // group is dropped.
            if (!colByName.TryGetValue(geomField.Name, out var geomCol))
            {
                log?.Invoke($"[RowGroup {rg}] Geometry column '{geomField.Name}' not available, skipping row group.");
                continue;
            }

            var geomData = geomCol.Data;
            // The geometry column sets the row count; a longer attribute column has its extra
            // values ignored and a shorter one yields null through SafeGet, e.g. 100 geometries
            // against 98 values give null for rows 98 and 99. The loop below only logs such
            // mismatches.
            int rowCount = geomData.Length;

            foreach (var f in attrFields)
            {
                if (colByName.TryGetValue(f.Name, out var col))
                {
                    if (col.Data.Length != rowCount)
                    {
                        log?.Invoke($"[RowGroup {rg}] Column '{f.Name}' length mismatch: {col.Data.Length} vs {rowCount}. Will align to geometry length.");
                    }
                }
            }

            for (int i = 0; i < rowCount; i++)
            {
                // Geometry -> WKB -> NTS
                var wkb = GetWkbElement(geomData, i);
                // GetWkbElement also returns null for values that are not byte arrays or byte
                // memory, so a geometry column of another type yields no features and no log line.
                if (wkb is null || wkb.Length == 0) continue;

                Geometry geom;
                try
                {
                    geom = wkbReader.Read(wkb);
                }
                catch (Exception ex)
                {
                    log?.Invoke($"[RowGroup {rg}, Row {i}] WKB parse failed: {ex.Message}");
                    continue;
                }

                if (geom is null || geom.IsEmpty) continue;

                // Convert to polyline paths (x=lon, y=lat) — no simplification here.
                var polylines = GeometryToPolylines(geom, keepHoles: false);
                // Points and other types GeometryToPolylines ignores leave no paths and are
                // dropped here; with keepHoles false, polygons contribute only their outer rings.
                if (polylines.Count == 0) continue;

                // Attributes -> Dictionary<string, object?>
                var props = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                foreach (var f in attrFields)
                {
                    // A column that failed to read leaves its key absent, not null.
                    if (!colByName.TryGetValue(f.Name, out var col)) continue;

                    // Use Data.GetValue(i) to safely fetch any T (byte[] WKB, DateTimeOffset, Decimal, Guid, etc.)
                    var raw = SafeGet(col.Data, i);

                    // Normalize any non-JSON-primitive objects
                    props[f.Name] = NormalizeValue(raw);
                }

                // Optional “height” support
                double? height = null;
                if (props.TryGetValue("height", out var hv))
                    height = ToDouble(hv);

                results.Add(new FeatureRecord
                {
                    Polylines = polylines,
                    Height = height,
                    Properties = props
                });
            }
        }

        return results;
    }

    // ---- helpers ----

    private static object? SafeGet(Array data, int index) =>
        index >= 0 && index < data.Length ? data.GetValue(index) : null;

    // byte[] / Memory<byte> / ReadOnlyMemory<byte> -> byte[]
    private static byte[]? GetWkbElement(Array data, int index)
    {
        // A byte[] is returned as is; Memory and ReadOnlyMemory values are copied into a new array
        // by ToArray.
        var v = SafeGet(data, index);
        return v switch
        {
            null => null,
            byte[] b => b,
            ReadOnlyMemory<byte> rom => rom.ToArray(),
            Memory<byte> mem => mem.ToArray(),
            _ => null
        };
    }

    /// <summary>
    /// Widens small integers to int, uint to long, and float and decimal to double, e.g. (byte)200
    /// becomes 200 and 1.5f becomes 1.5; decimal to double can lose digits. Any other type, such as
    /// ulong or Guid, passes through unchanged.
    /// </summary>
    private static object? NormalizeValue(object? v)
    {
        if (v is null) return null;

        // Map Parquet .NET CLR types to something JSON-safe and easier to use downstream
        return v switch
        {
            sbyte   x  => (int)x,
            byte    x  => (int)x,
            short   x  => (int)x,
            ushort  x  => (int)x,
            int     x  => x,
            uint    x  => (long)x,
            long    x  => x,
            float   x  => (double)x,
            double  x  => x,
            decimal x  => (double)x,
            bool    x  => x,
            string  x  => x,
            DateTime dt => dt,
            DateTimeOffset dto => dto,
            byte[]  blob => blob,
            _ => v
        };
    }

    // robust numeric cast for height
    private static double? ToDouble(object? v) => v switch
    {
        null => null,
        double d => d,
        float f => f,
        decimal m => (double)m,
        int i => i,
        long l => l,
        string s when double.TryParse(s, System.Globalization.NumberStyles.Float,
                                      System.Globalization.CultureInfo.InvariantCulture, out var x) => x,
        string s when double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Any,
                                      System.Globalization.CultureInfo.InvariantCulture, out var y) => y,
        _ => null
    };

    // NetTopologySuite.Geometry -> List<polyline(paths)> (X=lon, Y=lat)
    private static List<List<(double X, double Y)>> GeometryToPolylines(Geometry geom, bool keepHoles)
    {
        var result = new List<List<(double, double)>>();
        // Case order matters: in NetTopologySuite MultiLineString and MultiPolygon derive from
        // GeometryCollection, so they must be matched before it, and LinearRing, being a
        // LineString, falls into the first case.
        switch (geom)
        {
            case LineString ls:
                result.Add(LineToPath(ls));
                break;
            case MultiLineString mls:
                for (int i = 0; i < mls.NumGeometries; i++)
                    result.Add(LineToPath((LineString)mls.GetGeometryN(i)));
                break;
            case Polygon poly:
                result.Add(LineToPath(poly.ExteriorRing));
                if (keepHoles)
                    for (int h = 0; h < poly.NumInteriorRings; h++)
                        result.Add(LineToPath(poly.GetInteriorRingN(h)));
                break;
            case MultiPolygon mpoly:
                for (int i = 0; i < mpoly.NumGeometries; i++)
                    result.AddRange(GeometryToPolylines((Polygon)mpoly.GetGeometryN(i), keepHoles));
                break;
            case GeometryCollection gc:
                for (int i = 0; i < gc.NumGeometries; i++)
                    result.AddRange(GeometryToPolylines(gc.GetGeometryN(i), keepHoles));
                break;
            default:
                // skip Points/Empty etc.
                break;
        }
        return result;
    }

    /// <summary>
    /// Only X and Y are kept; any Z or M value is dropped, and a closed ring keeps its repeated
    /// closing point.
    /// </summary>
    private static List<(double X, double Y)> LineToPath(LineString ls) =>
        ls.Coordinates.Select(c => (c.X, c.Y)).ToList();
}
