// Stands in for DotSpatial.Projections: coordinate systems and point reprojection, handed on to
// ProjNET.
using System;
using System.Collections.Concurrent;
using System.IO;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ProjNet.IO.CoordinateSystems;

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        public ProjectionInfo(CoordinateSystem coordinateSystem)
        {
            CoordinateSystem = coordinateSystem;
        }

        public CoordinateSystem CoordinateSystem { get; }

        /// <summary>Reads the WKT of a .prj file.</summary>
        public static ProjectionInfo Open(string prjFilename)
        {
            return new ProjectionInfo((CoordinateSystem)CoordinateSystemWktReader.Parse(File.ReadAllText(prjFilename).Trim()));
        }

        public override string ToString() => CoordinateSystem.WKT;
    }

    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static readonly ProjectionInfo WGS1984 = new ProjectionInfo(GeographicCoordinateSystem.WGS84);
            }
        }

        public static class Projected
        {
            public static class UtmWgs1984
            {
                /// <summary>Takes a name like "WGS1984UTMZone33N" (zone 1 to 60, N or S).</summary>
                public static ProjectionInfo GetProjection(string name) => Zones.GetOrAdd(name ?? "", Create);

                private static readonly ConcurrentDictionary<string, ProjectionInfo> Zones = new ConcurrentDictionary<string, ProjectionInfo>();

                private static ProjectionInfo Create(string name)
                {
                    const string prefix = "WGS1984UTMZone";
                    if (name == null || !name.StartsWith(prefix) || name.Length < prefix.Length + 2
                        || !int.TryParse(name.Substring(prefix.Length, name.Length - prefix.Length - 1), out int zone)
                        || zone < 1 || zone > 60 || (name[name.Length - 1] != 'N' && name[name.Length - 1] != 'S'))
                        throw new ArgumentException("Unknown projection: " + name, nameof(name));
                    return new ProjectionInfo(ProjectedCoordinateSystem.WGS84_UTM(zone, name[name.Length - 1] == 'N'));
                }
            }
        }
    }

    public static class Reproject
    {
        private static readonly ConcurrentDictionary<(ProjectionInfo, ProjectionInfo), MathTransform> Transforms =
            new ConcurrentDictionary<(ProjectionInfo, ProjectionInfo), MathTransform>();

        /// <summary>
        /// Reprojects numPoints x,y pairs of xy in place, from startIndex on; z is left as it is.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            var transform = Transforms.GetOrAdd((source, dest), p => new CoordinateTransformationFactory()
                .CreateFromCoordinateSystems(p.Item1.CoordinateSystem, p.Item2.CoordinateSystem).MathTransform);
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                double x = xy[2 * i], y = xy[2 * i + 1];
                transform.Transform(ref x, ref y);
                xy[2 * i] = x;
                xy[2 * i + 1] = y;
            }
        }
    }
}
