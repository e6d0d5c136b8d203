// Stands in for NetTopologySuite.IO.ShapeFile's ShapefileDataReader, ShapefileDataWriter and
// DbaseFileHeader: reading and writing are handed on to NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace NetTopologySuite.IO
{
    public class DbaseFieldDescriptor
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    public class DbaseFileHeader
    {
        public DbaseFieldDescriptor[] Fields { get; set; } = new DbaseFieldDescriptor[0];
        public int NumRecords { get; set; }
    }

    /// <summary>
    /// Reads a shapefile forward, one record at a time; column 0 is the geometry and column i the
    /// dBase field i - 1.
    /// </summary>
    public class ShapefileDataReader : IDisposable
    {
        private readonly ShapefileReader reader;

        public ShapefileDataReader(string filename, GeometryFactory geometryFactory)
        {
            reader = Shapefile.OpenRead(filename, new ShapefileReaderOptions { Factory = geometryFactory });
            DbaseHeader = new DbaseFileHeader
            {
                Fields = reader.Fields.Select(f => new DbaseFieldDescriptor { Name = f.Name }).ToArray(),
                NumRecords = reader.RecordCount,
            };
        }

        public DbaseFileHeader DbaseHeader { get; }

        public Geometry Geometry => reader.Geometry;

        public bool Read() => reader.Read();

        public bool IsClosed { get; private set; }

        public void Close()
        {
            reader.Dispose();
            IsClosed = true;
        }

        public object this[int i] => i == 0 ? reader.Geometry : reader.Fields[i - 1].Value;

        public void Dispose() => reader.Dispose();
    }

    public class ShapefileDataWriter
    {
        private readonly string filename;

        public ShapefileDataWriter(string filename, GeometryFactory geometryFactory)
        {
            this.filename = filename;
        }

        public DbaseFileHeader Header { get; set; }

        /// <summary>A header with one field per attribute of the given feature.</summary>
        public static DbaseFileHeader GetHeader(IFeature feature, int count)
        {
            var atts = feature.Attributes;
            return new DbaseFileHeader
            {
                Fields = atts.GetNames().Select(n => new DbaseFieldDescriptor { Name = n, Type = atts[n]?.GetType() ?? typeof(string) }).ToArray(),
                NumRecords = count,
            };
        }

        /// <summary>Writes the .shp, .shx and .dbf files; the shape type follows the first geometry.</summary>
        public void Write(IEnumerable<IFeature> features)
        {
            var list = features.ToList();
            var fields = (Header?.Fields ?? new DbaseFieldDescriptor[0]).Select(f => DbfField.Create(f.Name, f.Type)).ToArray();
            var shapeType = Shapefile.GetShapeType(list.First().Geometry);
            using (var writer = Shapefile.OpenWrite(filename, new ShapefileWriterOptions(shapeType, fields)))
            {
                writer.Write(list);
            }
        }
    }
}
