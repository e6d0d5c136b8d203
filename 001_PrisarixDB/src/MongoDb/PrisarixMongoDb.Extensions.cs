/*
 * Wraps one MongoDB collection of a generic document type on a local server's "Tiles" database,
 * and adds an aggregation that turns nearby tile populations into a density figure. The
 * constructor opens both a typed view and a BsonDocument view of the same collection. The insert,
 * upsert and find methods use the typed view, while the density extension runs a four-stage
 * pipeline on the untyped view. If the client or database cannot be opened, the error is logged
 * and both collection fields stay unset. Every geo query takes longitude before latitude.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.GeoJsonObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prisarix;
using Prisarix.Core.Data;
using Prisarix.DB.MongoDb;

namespace Prisarix.DB.MongoDb
{
    public static class PrisarixMongoDBExtensions
    {
        /// <summary>
        /// Returns population per acre for all tiles within the radius. For example, two tiles with
        /// 300 and 200 people on 40 and 10 acres give 500 / 50 = 10. If no tile lies in range,
        /// $group emits no document and Single throws.
        /// </summary>
        public static double PopulationDensity(this PrisarixMongoDB<Prisarix.Core.Data.Tile> mongodDb, double lon, double lat, double? maxDistanceInMeter = 500.0)
        {
            // $geoNear must be the first pipeline stage and needs a geospatial index. GeoJSON
            // coordinates are [lon, lat], and maxDistance is in meters. The added "distance" field
            // is not read by later stages.
            var geoNearDoc = new BsonDocument
    {
        { "$geoNear",
            new BsonDocument
            {
                { "near", 
                    new BsonDocument
                    {
                        { "type", "Point" },
                        { "coordinates", new BsonArray{ lon, lat } }
                    }
                },
                { "maxDistance", maxDistanceInMeter },
                { "distanceField", "distance" }
            }
        }
    };

            // A null _id folds every matched tile into one document. $sum skips missing or
            // non-numeric values.
            var groupDoc = new BsonDocument
    {
        { "$group",
            new BsonDocument
            {
                { "_id", BsonNull.Value },
                { "totalPopulation", new BsonDocument
                    {
                        { "$sum", "$PopulationAcres.TotalPopulation" }
                    }
                },
                { "sumAcres", new BsonDocument
                    {
                        { "$sum", "$PopulationAcres.LandAcres" }
                    }
                }
            }
        }
    };

            // The divisor is clamped to at least 1, so zero acres cannot divide by zero. For
            // example, 500 people on 0.5 acres yields 500, not 1000.
            var densityDoc = new BsonDocument
{
    {
        "$addFields",
        new BsonDocument
        {
            {
                "density",
                new BsonDocument
                {
                    {
                        "$divide",
                        new BsonArray
                        {
                            "$totalPopulation",
                            new BsonDocument
                            {
                                {
                                    "$max",
                                    new BsonArray { "$sumAcres", 1 }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
};

            // Drops the helper fields so only "density" remains for the projection below.
            var cleanupDoc = new BsonDocument
{
    {
        "$unset",
        new BsonArray { "totalPopulation", "sumAcres", "_id" }
    }
};

            var finalResult = mongodDb.BsonCollection.Aggregate()
                .AppendStage<BsonDocument>(geoNearDoc)
                .AppendStage<BsonDocument>(groupDoc)
                .AppendStage<BsonDocument>(densityDoc)
                .AppendStage<BsonDocument>(cleanupDoc)
                .ToList()
                .Select(doc => doc.GetValue("density").ToDouble())
                .Single();

            return finalResult;
        }
    }

    public class PrisarixMongoDB<T>
    {
        public MongoDB.Driver.IMongoCollection<T> Collection;
        public MongoDB.Driver.IMongoCollection<BsonDocument> BsonCollection;

        public string CollectionName = "us-tiles"; 
        /// <summary>
        /// The default "us-tiles" is kept unless a non-null name is passed.
        /// </summary>
        public PrisarixMongoDB(string? collectionName = null)
        {
            if (collectionName!=null)
            {
                CollectionName = collectionName;
            }

            MongoDB.Driver.IMongoDatabase? db = null;
            try
            {
                MongoDB.Driver.MongoClient? dbClient = null;
                try
                {
                    dbClient = new MongoDB.Driver.MongoClient("mongodb://localhost:27017");
                }

                catch (Exception ex)
                { Core.SingletonLogger.Instance.Log("MONGO client instantiation error: " + ex.Message); }

                try
                {
                    // If client creation failed, dbClient is null here. The resulting exception is
                    // caught by the outer handler and logged as a general DB error.
                    db = dbClient!.GetDatabase("Tiles");
                }

                catch (Exception ex)
                { Core.SingletonLogger.Instance.Log("MONGO get database error: " + ex.Message); }

            }

            catch (Exception ex)
            {
                Core.SingletonLogger.Instance.Log("MONGO DB Error: "+ex.Message);
            }


            if (db!=null)
            {
            // The listed names are used only for the console count.
            var collectionList = db.ListCollectionNames().ToList();

            Console.WriteLine(string.Format("Mongo Tiles Collection Name Count: {0}", collectionList.Count));
                BsonCollection = db.GetCollection<BsonDocument>(name: CollectionName);

                Collection = db.GetCollection<T>(name: CollectionName);
            }
        }

        #region Insert-Edit-Upsert

        public void InsertMany(IEnumerable<T> dataItems)
        {
            Collection.InsertMany(dataItems);
        }

        /// <summary>
        /// Replaces whole documents matched by _id, inserting when none match, all in one
        /// BulkWrite. The selector must return the value stored as _id.
        /// </summary>
        public void UpsertMany<IDType>(List<T> newDataItems,
            Func<T, IDType> idPropertySelector)
        {
            var lstReplaceOn = newDataItems.Select(_i =>
            new ReplaceOneModel<T>(Builders<T>.Filter.Eq("_id", idPropertySelector(_i)), _i)
            { IsUpsert = true })
                    .ToList();

            var result = Collection.BulkWrite(lstReplaceOn);
        }

        /// <summary>
        /// Sets only the named field. An upsert with no match creates a document holding just _id
        /// and that field. ModifiedCount counts changed existing documents, not upserted inserts.
        /// </summary>
        public void UpsertMany<IDType, FieldType>(List<T> newDataItems,
            Func<T, IDType> idPropertySelector, string? fieldNameOnMongoDb,
            Func<T, FieldType> fieldPropertySelector)
        {
            var lstReplaceOn = newDataItems.Select(_i =>
             new UpdateOneModel<T>(Builders<T>.Filter.Eq("_id", idPropertySelector(_i)),
             Builders<T>.Update.Set(fieldNameOnMongoDb, fieldPropertySelector(_i)))
             { IsUpsert = true })
                     .ToList();

            var result = Collection.BulkWrite(lstReplaceOn);

            Console.WriteLine(string.Format("Modified Count: {0}", result.ModifiedCount));
        }
        #endregion
        /// <summary>
        /// $near returns matches sorted nearest first and needs a geospatial index on the field. A
        /// null distance leaves the search unbounded.
        /// </summary>
        public List<T> FindNear(string pointFieldName, double lon, double lat, double? maxDistanceInMeter = null, int? limit=null)
        {
            var point = Builders<T>.Filter.Near
                (pointFieldName, GeoJson.Point(GeoJson.Geographic(lon, lat)), maxDistanceInMeter);

            List<T> toReturn = new List<T>();
            if (limit==null)
            {
                toReturn = Collection.Find(point).ToList();
            }

            else
            {
                toReturn = Collection.Find(point).Limit(limit).ToList<T>();
            }

            return toReturn;
        }

        public T FindOne<IDType>(IDType targetId)
        {
            // Single throws when no document has this _id. Since _id is unique, more than one
            // match cannot occur.
            var newtile =  Collection.Find(Builders<T>.Filter.Eq("_id", targetId)).ToList().Single();
            return newtile;
        }

        public List<T> FindMany<IDType>(List<IDType> fips)
        {
            // Ids with no document are simply absent from the result, and order follows the
            // server, not the input list.
            var result = Collection.Find(Builders<T>.Filter.In("_id", fips)).ToList();
            return result;
        }

        //[ Longitude Latitude ]
        public List<T> FindWithinBox(string pointFieldName, double top, double bottom, double right, double left)
        {
            // GeoWithinBox takes the lower-left corner (left, bottom) and then the upper-right
            // corner (right, top). That is why the arguments are reordered from the method's top,
            // bottom, right, left parameters.
            var results =  Collection.Find(Builders<T>.Filter.GeoWithinBox(
                pointFieldName,
                 left, bottom, right, top)).ToList();
            return results;
        }

        public Task<IAsyncCursor<T>> FindWithinBoxAsync(System.Threading.CancellationToken ct, string pointFieldName, double top, double bottom, double right, double left)
        {
            // The task is returned unawaited, so the caller must iterate and dispose the cursor.
            var result = Collection.FindAsync(Builders<T>.Filter.GeoWithinBox(
                pointFieldName,
                 left, bottom, right, top),
                 null,
                 ct);

            return result;
        }
    }
}
