/*
 * Loads map tiles whose coordinates lie inside a latitude/longitude bounding box from MongoDB and
 * wraps each one in a Location. Each Location gets its position in the result as its Index. Both
 * the blocking and the async variant return null when the licence check fails. The async variant
 * counts matching tiles first so it can report progress per converted tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.DB.MongoDb;
using static Prisarix.Core.DebugHelper;
using static Prisarix.Core.SignatureBlock;
using static Prisarix.Core.Data.Key;

// logical chunk of processes to be executed in order to accomplish a goal

namespace Prisarix.Engine
{
    public static class DownloadBlocks
    {
        public static List<Location> Run(double top, double bottom, double right, double left)
        {

            if (!SingletonLic.Instance.IsLicensed)
            {
                return null;
            }
            var mongo = new PrisarixMongoDB<Tile>();
            var points = mongo.FindWithinBox(TILE_COORDINATE_FIELD, top, bottom, right, left)
                .Select(x => new Location(x)).ToList();
            for (int i = 0;i<points.Count;i++)
            {
                // Index matches the location's position in the returned list.
                points[i].Index = i;
            }
            return points;
        }

         public static async Task<List<Location>> RunAsync(CancellationToken ct, IProgress<(int current, int total)> progress,
            double top, double bottom, double right, double left)
        {
            if (!SingletonLic.Instance.IsLicensed)
            {
                return null;
            }
            var mongo = new PrisarixMongoDB<Tile>();
            // GeoWithinBox takes the lower-left corner (left, bottom) and then the upper-right
            // corner (right, top).
            var geoWithin = Builders<Tile>.Filter.GeoWithinBox(TILE_COORDINATE_FIELD, left, bottom, right, top);
            // The count is a separate query, so the total can differ from the number of tiles
            // actually fetched.
            var total = (int)await mongo.Collection.CountDocumentsAsync(geoWithin);
            // The cancellation token reaches only this query; the count and the conversion loop do
            // not observe it.
            var tiles = await mongo.Collection.FindAsync(geoWithin, null, ct);
            var tilesList = await tiles.ToListAsync();

            var points = new List<Location>();

            int i = 0;
            foreach (var tile in tilesList)
            {
                points.Add(new Location(tile) { Index = i });
                i++;
                // Reports after each tile, so the first report is (1, total); progress must be
                // non-null.
                progress.Report((i, total));
            }
            return points;
        }
        

        
            
    }
}
