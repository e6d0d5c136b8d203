/*
 * Program entry point and OSM helpers: at start it loads the transit network, and other code can
 * convert OSM XML to PBF or build an Itinero router database for car and pedestrian routing.
 */
namespace Prisarix.Core
{
    public class Program
    {
        public static void Main(string[] args)
        {
            TransitNetwork.Load();
            
        }

        /// <summary>
        /// Converts an OSM XML stream into PBF at the given path; an existing file is truncated
        /// and replaced.
        /// </summary>
        public static void WriteAsPBF(OsmSharp.Streams.XmlOsmStreamSource stream, string filePath)
        {
            using (var outputStream = System.IO.File.Create(filePath))
            {
                var target = new OsmSharp.Streams.PBFOsmStreamTarget(outputStream);
                
                // The target reads only when pulled, so the source must be registered before Pull
                // streams every object into the file.
                target.RegisterSource(stream);
                target.Pull();
                // Close finishes the target before the using block disposes the underlying file
                // stream.
                target.Close();

            }
        }

        public static Itinero.RouterDb LoadRouterDbFromStream(OsmSharp.Streams.OsmStreamSource stream)
        {
            // 5000 is passed to Itinero as the router database's maximum edge distance.
            var routerDb = new Itinero.RouterDb(5000f);

            var lSettings = new Itinero.IO.Osm.LoadSettings
            {
                AllCore = true,
                KeepNodeIds = true,
                KeepWayIds = true,
                NetworkSimplificationEpsilon = 5
            };

            // Loading both car and pedestrian profiles lets routes be found for either vehicle.
            routerDb.LoadOsmData(stream,
                Itinero.Osm.Vehicles.Vehicle.Car,
                Itinero.Osm.Vehicles.Vehicle.Pedestrian);

            return routerDb;
        }
    }
}
