/*
 * Loads a shapefile's features or selected attribute columns, reprojects coordinates to WGS 1984
 * when the file's coordinate system differs, turns OSM route relations into line features, and
 * writes feature collections back to shapefiles. A Shapefile opens its reader and looks up its
 * projection in the constructor, and each Read variant consumes and then closes that reader. The
 * extension methods work on their own inputs and share no state with a Shapefile, except that
 * ReProjectToLatLon reads its Reproject flag and ProjectionInfo.
 */
using DotSpatial.Projections;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using OsmSharp.Streams;
using OsmSharp.Streams.Complete;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OsmSharp;
using CsvHelper;
using System.Data.Common;
using Octree;
using OsmSharp.Complete;

namespace Prisarix.Core.Process
{
    public class Shapefile
    {
        /// <summary>
        /// Opened once in the constructor and closed at the end of any read, so a second Read on
        /// the same instance finds it closed and returns an empty result.
        /// </summary>
        private ShapefileDataReader _Reader;
        public string Path { get; set; }
        public ProjectionInfo ProjectionInfo;
        public bool Reproject = false;

        public Shapefile(string path)
        {
            Path = path;
            _Reader = new ShapefileDataReader(path, GeometryFactory.Default);
            // The result may be null, in which case Reproject stays false and coordinates pass
            // through ReProjectToLatLon unchanged.
            ProjectionInfo = GeoProjector.FindShpCoordinateSystem(path);
            if (ProjectionInfo != null)
            {
                if (ProjectionInfo != KnownCoordinateSystems.Geographic.World.WGS1984) Reproject = true;
            }
        }

        /// <summary>
        /// All-or-nothing lookup: if any requested name is missing from the dbase header, the list
        /// is cleared and false is returned. Found positions follow the request order, so header
        /// fields [A, B, C] and a request [C, A] give [2, 0].
        /// </summary>
        private bool TryFindFeatureIndices(List<string> featureNames, out List<int> foundIndices)
        {
            DbaseFileHeader shpHeader = _Reader.DbaseHeader;
            List<string> names = shpHeader.Fields.Select(x => x.Name).ToList();
            foundIndices = new List<int>();

            foreach (string name in featureNames)
            {
                // IndexOf is case-sensitive and returns the first match.
                int index = names.IndexOf(name);
                if (index != -1)
                {
                    foundIndices.Add(index);
                }
                else
                {
                    foundIndices = new List<int>();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads every record, copying all dbase fields under their header names, then closes the
        /// reader.
        /// </summary>
        public FeatureCollection Read()
        {
            DbaseFileHeader shpHeader = _Reader.DbaseHeader;
            List<string> names = shpHeader.Fields.Select(x => x.Name).ToList();

            FeatureCollection features = new FeatureCollection();
            while (!_Reader.IsClosed && _Reader.Read())
            {
                var f = new Feature();
                var atts = new AttributesTable();
                Geometry geom = _Reader.Geometry;
                for (int i = 0; i < names.Count; i++)
                {
                    string name = names[i];
                    // Column zero of the data reader holds the geometry, so dbase field i is read
                    // from column i + 1.
                    var thing = _Reader[i + 1];
                    atts.Add(name, thing);
                }
                f.Geometry = geom;
                f.Attributes = atts;
                features.Add(f);
            }
            if (!_Reader.IsClosed) _Reader.Close();
            return features;
        }

        /// <summary>
        /// Same as Read(), but keeps only the named fields. If any name is not found, it prints a
        /// message and returns an empty collection without reading any record.
        /// </summary>
        public FeatureCollection Read(List<string> selectedFeatureNames)
        {
            FeatureCollection features = new FeatureCollection();
            bool flag = TryFindFeatureIndices(selectedFeatureNames, out var foundIndices);
            if (!flag)
            {
                Console.WriteLine("feature name does not exist!");
                return features;
            }
            while (!_Reader.IsClosed && _Reader.Read())
            {
                var f = new Feature();
                var atts = new AttributesTable();
                Geometry geom = _Reader.Geometry;
                for (int i = 0; i < foundIndices.Count; i++)
                {
                    // Names and indices share a position, so entry i of the request is stored
                    // under its own name with the value found at foundIndices[i] + 1.
                    string name = selectedFeatureNames[i];
                    var thing = _Reader[foundIndices[i] + 1];
                    atts.Add(name, thing);
                }
                f.Geometry = geom;
                f.Attributes = atts;
                features.Add(f);
            }
            if (!_Reader.IsClosed) _Reader.Close();
            return features;
        }

        /// <summary>
        /// Reads the same selected fields as Read(List&lt;string&gt;) but returns only the
        /// attribute tables, one for each record, in file order.
        /// </summary>
        public List<AttributesTable> ReadAttributesOnly(List<string> selectedFeatureNames)
        {
            List<AttributesTable> attCollection = new List<AttributesTable> ();
            bool flag = TryFindFeatureIndices(selectedFeatureNames, out var foundIndices);
            if (!flag)
            {
                Console.WriteLine("feature name does not exist!");
                return attCollection;
            }
            while (!_Reader.IsClosed && _Reader.Read())
            {
                var atts = new AttributesTable();
                Geometry geom = _Reader.Geometry;
                for (int i = 0; i < foundIndices.Count; i++)
                {
                    string name = selectedFeatureNames[i];
                    var thing = _Reader[foundIndices[i] + 1];
                    atts.Add(name, thing);
                }
                attCollection.Add(atts);
            }
            if (!_Reader.IsClosed) _Reader.Close();
            return attCollection;
        }

    }

    public static class ShpExtension
    {
        /// <summary>
        /// Returns the input array itself when no reprojection is needed. Otherwise it builds a new
        /// array in which each point is converted from the file's projection to WGS 1984 and keeps
        /// only X and Y.
        /// </summary>
        public static Coordinate[] ReProjectToLatLon(this Shapefile shp, Coordinate[] coordinates)
        {
            if (shp.Reproject)
            {
                coordinates = coordinates.Select(x =>
                {
                    var result = GeoProjector.CustomProjection(x.X, x.Y, shp.ProjectionInfo, KnownCoordinateSystems.Geographic.World.WGS1984);
                    return new Coordinate(result.Item1, result.Item2);
                }
                ).ToArray();
            }
            return coordinates;
        }

        /// <summary>
        /// Walks the complete OSM stream and handles only relations. Each relation yields one line
        /// for every way member with an empty role, and all of those lines carry the same attribute
        /// table.
        /// </summary>
        public static FeatureCollection ExtractRouteFeatures(this OsmCompleteStreamSource routesCompleteOsmSource)
        {
            List<Geometry> geos = new List<Geometry>();
            List<AttributesTable> attributes = new List<AttributesTable>();

            var geometryFactory = NetTopologySuite.NtsGeometryServices.Instance.CreateGeometryFactory();
            foreach (var osmgeo in routesCompleteOsmSource)
            {
                var t = osmgeo.Type;
                switch(t)
                {
                    case OsmGeoType.Relation:  //access only relation-typed OsmGeo
                        {
                            var id = osmgeo.Id;
                            var name = osmgeo.Tags.GetValue("name");
                            var typeKey = osmgeo.Tags.GetValue("type");
                            // The value of the "type" tag is used as a second key, so type=route
                            // together with route=bus stores "bus" as the type.
                            var type = osmgeo.Tags.GetValue(typeKey);

                            List<LineString> lines = new List<LineString>(); //line collectors
                            var atts = new AttributesTable(); // Id, Name and Type fields of the table
                            {
                                atts.Add("route_id", id);
                                atts.Add("name", name);
                                atts.Add("type", type);
                            }

                            //Find members
                            var members = (osmgeo as CompleteRelation).Members;
                            foreach (var member in members)
                            {
                                var role = member.Role;
                                var memberComp = member.Member;

                                switch(memberComp.Type)
                                {
                                    case OsmGeoType.Way:    //access only relation-member-typed OsmGeo
                                        {
                                            // Only ways with an empty role are kept, so ways with
                                            // any other role are skipped.
                                            if (role == "")
                                            {
                                                // Longitude becomes X and latitude becomes Y,
                                                // following the usual NTS x/y order for geographic
                                                // data.
                                                var coords = (memberComp as CompleteWay).Nodes.Select(x => new Coordinate((double)x.Longitude.Value, (double)x.Latitude.Value));
                                                lines.Add(geometryFactory.CreateLineString(coords.ToArray()));
                                            }
                                            break;
                                        }
                                }
                            }

                            // Repeat reuses the single table instance, so every line of a relation
                            // refers to the same attributes object. A relation with no qualifying
                            // ways adds nothing to either list, which keeps geos and attributes
                            // the same length.
                            IEnumerable<AttributesTable> repeatedAtts = Enumerable.Repeat(atts, lines.Count);
                            attributes.AddRange(repeatedAtts);
                            geos.AddRange(lines);

                            break;
                        }
                }
            }

            FeatureCollection catchment = ToFeatures(geos, attributes);
            return catchment;
        }

        /// <summary>
        /// Pairs geometries and attribute tables by index, which relies on both lists being built
        /// in step as above.
        /// </summary>
        private static FeatureCollection ToFeatures(List<Geometry> geos, List<AttributesTable> attributes)
        {
            FeatureCollection features = new FeatureCollection();
            for (int i = 0; i < geos.Count; i++)
            {
                features.Add(new Feature(geos[i], attributes[i]));
            }
            return features;
        }

        public static void WriteToShp(this FeatureCollection featureCollection, string shpFilePath)
        {
            // The dbase schema comes from the first feature's attributes alone, so every feature
            // is expected to share its fields. An empty collection makes First throw
            // InvalidOperationException.
            DbaseFileHeader dbaseHeader = ShapefileDataWriter.GetHeader(featureCollection.First(), featureCollection.Count);
            ShapefileDataWriter writer = new ShapefileDataWriter(shpFilePath, new GeometryFactory()) { Header = dbaseHeader };
            writer.Write(featureCollection);
        }
    }
}
