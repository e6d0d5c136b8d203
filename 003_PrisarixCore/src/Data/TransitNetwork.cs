/*
 * Holds a transit network: an Itinero RouterDb of vehicle paths, a list of stops and per-route
 * metadata. Serialize writes the RouterDb with its own serializer and the rest with protobuf into
 * two temporary files, packs both into one zip and then deletes them. Deserialize reverses this by
 * extracting the entries by name. Because RouterDb is excluded from the protobuf contract, it
 * travels only as its own zip entry.
 */
#nullable disable warnings
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Itinero;
using ProtoBuf;

namespace Prisarix.Core.Data
{
    [ProtoContract(SkipConstructor = true)]
    public class TransitNetwork
    {
        // just to check if there's data
        [ProtoIgnore] public bool IsEmpty => RouterDb == null;
        /// <summary>
        /// Set by Initiate Blocks once the blocks' initial relations are built on this network.
        /// </summary>
        [ProtoIgnore] public bool Initiated { get; set; }

        /// <summary>
        /// Stays null until it is assigned; IsEmpty reports on this field alone.
        /// </summary>
        [ProtoIgnore] public RouterDb RouterDb = null; // path for all vehicles

        [ProtoMember(1)] public List<TransitStop> Stops = new List<TransitStop>();

        [ProtoMember(2)] public Dictionary<long, Dictionary<string, string>> RouteMetaDict;

        /// <summary>
        /// Stops and stopMetas are matched by position, and each stop takes its index as its Id.
        /// stopMetas needs at least as many entries as there are stops, or the indexer throws.
        /// </summary>
        public TransitNetwork(RouterDb network, Dictionary<long, Dictionary<string, string>> routeMetaDict,
                              IEnumerable<Point3f> stops, List<Dictionary<string, string>> stopMetas)
        {
            RouterDb = network;
            RouteMetaDict = routeMetaDict;
            Stops = stops.Select((x, i) => new TransitStop(x, i, stopMetas[i])).ToList();
        }

        public TransitNetwork()
        {
        }

        /// <summary>
        /// The copy shares the same RouterDb, Stops list and metadata dictionary with the source.
        /// Initiated is not copied and starts false.
        /// </summary>
        public TransitNetwork(TransitNetwork transitNetwork)
        {
            this.RouterDb = transitNetwork.RouterDb;
            this.Stops = transitNetwork.Stops;
            this.RouteMetaDict = transitNetwork.RouteMetaDict;
        }

        public void Serialize(string zipPath)
        {
            // remove ".ptNet" at the end of file
            string tempZipDir = zipPath.Substring(0, zipPath.Length - Key.PT_NET_EXTENSION.Length);

            var routerDbFilePath = tempZipDir + Key.ROUTERDB_FILE_EXTENSION;
            var transNetFilePath = tempZipDir + Key.TRANSNET_FILE_EXTENSION;

            // Save router db into temp file
            using (var fileStream = File.Create(routerDbFilePath))
            {
                // RouterDb must be set before saving, because it is written through its own
                // serializer.
                RouterDb.Serialize(fileStream);
            }

            using (var file = File.Create(transNetFilePath))
            {
                Serializer.Serialize(file, this);
            }

            // ZipFile.Open in Create mode throws if the file already exists, so the old archive is
            // removed first.
            if (File.Exists(zipPath))
            {
                // Overwrite existing file
                File.Delete(zipPath);
            }

            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(routerDbFilePath, Key.ROUTERDB_ZIP_ENTRY_NAME);
                zip.CreateEntryFromFile(transNetFilePath, Key.TRANSNET_ZIP_ENTRY_NAME);
            }

            // delete temp files
            File.Delete(routerDbFilePath);
            File.Delete(transNetFilePath);
        }

        public static TransitNetwork Deserialize(string zipPath)
        {
            // The last four characters are dropped, so "city.zip" gives the base "city" for the
            // temporary files.
            string tempZipDir = zipPath.Substring(0, zipPath.Length - 4);

            var routerDbFilePath = tempZipDir + Key.ROUTERDB_FILE_EXTENSION;
            var transNetFilePath = tempZipDir + Key.TRANSNET_FILE_EXTENSION;

            var res = new TransitNetwork();
            using (var f = File.OpenRead(zipPath))
            using (var zip = new ZipArchive(f))
            {
                // Entries are matched by name and any others are ignored. A missing RouterDb entry
                // leaves IsEmpty true, and a missing network entry leaves Stops empty and
                // RouteMetaDict null.
                foreach (var entry in zip.Entries)
                {
                    if (entry.Name == Key.ROUTERDB_ZIP_ENTRY_NAME)
                    {
                        entry.ExtractToFile(routerDbFilePath, true);

                        // The using var disposes the stream at the end of this block, so the file
                        // is closed before it is deleted below.
                        using var routerDbStream = File.OpenRead(routerDbFilePath);
                        res.RouterDb = RouterDb.Deserialize(routerDbStream);
                    }
                    else if (entry.Name == Key.TRANSNET_ZIP_ENTRY_NAME)
                    {
                        entry.ExtractToFile(transNetFilePath, true);
                        using var transNetStream = File.OpenRead(transNetFilePath);
                        // Only Stops and RouteMetaDict are taken from the protobuf result, because
                        // RouterDb is never part of that payload.
                        TransitNetwork temp = Serializer.Deserialize<TransitNetwork>(transNetStream);
                        res.Stops = temp.Stops;
                        res.RouteMetaDict = temp.RouteMetaDict;
                    }
                }
            }

            // File.Delete does not throw when the file is missing, so an archive that lacked an
            // entry still cleans up.
            File.Delete(routerDbFilePath);
            File.Delete(transNetFilePath);
            return res;
        }
    }
}
