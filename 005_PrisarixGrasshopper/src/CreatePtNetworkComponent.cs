/*
 * Turns route curves and stop points, each paired with metadata, into a routable public transit
 * network. SolveInstance reads the coordinate reference, keeps only routes with a non-link transit
 * type, numbers them, and converts each route in parallel into a UTM polyline with string tags.
 * Stops are moved into UTM, snapped onto those routes one at a time and linked to each other, and
 * the links join the routes as extra ways. An OSM stream source builds the router database from
 * the ways. The network then pairs that database with the route tags, the stops in longitude and
 * latitude, and the stop metadata.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Prisarix.Core.Data;
using SRTM;
using Prisarix.Core.Process;
using System.Linq;
using OsmSharp.Streams;
using OsmSharp;
using Itinero;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Prisarix.Grasshopper
{
    public class CreatePtNetworkComponent : GH_BeautifulComponent
    {
        #region Properties
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        #endregion

        #region Constructor
        public CreatePtNetworkComponent() : base(
            "Create Public Transit Network", //path
            "Create Public Transit Network", //NickName
            "Create Public Transit Network", //Description
            PrisarixDefault.Category,
            PrisarixDefault.SubCateogryCreateEdit)
        {
        }
        #endregion

        #region Override methods
        /// <summary>
        /// Input order fixes the indices SolveInstance reads: 0 route curves, 1 route metadata, 2
        /// stop points, 3 stop metadata, 4 coordinate reference. Curves and points each need a
        /// metadata list of equal length, matched item by item.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Route Polylines", "Polylines", "Route Polylines", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Route Meta", "RouteMeta", "Route Meta", GH_ParamAccess.list);
            pManager.AddPointParameter("Stop Points", "Points", "Stop Points", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Stop Meta", "StopMeta", "Stop Meta", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new PublicTransitNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Receive input data
            WorldOrigin utmOrigin = new();
            DA.GetData(4, ref utmOrigin);
            (string utm, Transform toOrigin, Transform fromOrigin) = PrisarixGhHelpers.GetUtmVector(utmOrigin);
            // The reference is written to output 1 before any check below can return.
            DA.SetData(1, utmOrigin);

            List<Rhino.Geometry.Curve> inputCurves = new();
            List<Metadata> inputMetas = new();
            DA.GetDataList(0, inputCurves);
            DA.GetDataList(1, inputMetas);

            // Raw counts are compared before filtering, because the filter drops a curve and its
            // metadata together and keeps the pairs aligned.
            if (inputCurves.Count != inputMetas.Count)
            {
                Error("The number of input polylines and metadata do not match.");
                return;
            }

            // Clean route curves - skip those with PRISARIX_TRANSIT_TYPE == "link"
            List<Rhino.Geometry.Curve> curves = new List<Rhino.Geometry.Curve>();
            List<Metadata> metas = new List<Metadata>();
            for (int i = 0; i < inputCurves.Count; i++)
            {
                // A route whose metadata has no PRISARIX_TRANSIT_TYPE key is dropped as well, not
                // only those marked "link".
                if (inputMetas[i].TryGetString(Key.PRISARIX_TRANSIT_TYPE, out string transitType))
                {
                    if (transitType == "link")
                        continue;
                    else
                    {
                        curves.Add(inputCurves[i]);
                        metas.Add(inputMetas[i]);
                    }
                }
            }

            // Receive stop points and metadata
            List<Rhino.Geometry.Point3d> ptUtms = new();
            List<Metadata> ptMetas = new();
            DA.GetDataList(2, ptUtms);
            DA.GetDataList(3, ptMetas);

            if (ptUtms.Count != ptMetas.Count)
            {
                Error("The number of input points and metadata do not match.");
                return;
            }

            // Assign edge ids to the route metadata
            for (int i = 0; i < metas.Count; i++)
            {
                // EDGE_ID is the position among the kept routes, so for routes A (link), B and C
                // the ids are B=0 and C=1. It is set before the tags are copied below, so each way
                // carries it.
                metas[i][Key.EDGE_ID] = i;
            }

            // Generate route and preparing metaDict
            Console.WriteLine($"Extracting transit routes ...");
            PrisarixWay[] PrisarixWays = new PrisarixWay[curves.Count];
            ConcurrentDictionary<long, Dictionary<string, string>> concurrentMetaDict = new();

            // Each iteration writes only its own slot of PrisarixWays, so the array needs no
            // locking; the shared dictionary is concurrent.
            Parallel.For(0, curves.Count, i =>
            {
                // route meta
                metas[i].TryGetString(Key.OSM_ROUTE_ID, out string osmId);

                // Convert.ToInt64 returns 0 for a null string, which is what a missing
                // OSM_ROUTE_ID leaves. It throws on text that is not a whole number, and that
                // fails the whole parallel loop.
                long routeId = Convert.ToInt64(osmId);
                Dictionary<string, string> tags = new();
                // Every metadata value is flattened with ToString, so the tag dictionaries hold
                // text only.
                foreach (KeyValuePair<string, object> tag in metas[i])
                {
                    tags[tag.Key] = tag.Value.ToString();
                }

                concurrentMetaDict[routeId] = tags;

                // routes
                if (!curves[i].TryGetPolyline(out Rhino.Geometry.Polyline pline))
                    pline = curves[i].ToPolyline(DocumentTolerance(), DocumentAngleTolerance(), 0, 0).ToPolyline();
                // A curve that is not already a polyline is approximated with the document's
                // distance and angle tolerances. Each vertex is then moved by fromOrigin from
                // model coordinates into UTM. Point3d is a struct, so the lambda changes its own
                // copy and returns it.
                Rhino.Geometry.Polyline pline2 = new Rhino.Geometry.Polyline(pline.Select(x =>
                {
                    x.Transform(fromOrigin);
                    return x;
                }));

                PrisarixWays[i] = new PrisarixWay(pline2.ToPrisarixPolyline(), tags, null);
            });

            // Unpack for further processing
            List<PrisarixWay> Ways = PrisarixWays.ToList();
            Console.WriteLine($"Successfully extracted {Ways.Count} routes.");
            // The progress bar steps through fixed fractions: 0.4 after routes, 0.6 after stops,
            // 0.7 after matching, 0.9 after links and 1 before the router is built.
            Utility.UpdateEtoProgressBar(0.4);

            // Generate stops and preparing metaDict
            Console.WriteLine($"Extracting transit stops ...");
            Prisarix.Core.Data.Point3f[] prisarixPtsLonLat = new Prisarix.Core.Data.Point3f[ptUtms.Count];
            Prisarix.Core.Data.Point3f[] prisarixPtsUtm = new Prisarix.Core.Data.Point3f[ptUtms.Count];
            Dictionary<string, string>[] prisarixStopMetas = new Dictionary<string, string>[ptUtms.Count];

            Parallel.For(0, ptUtms.Count, i =>
            {
                // stop points
                Rhino.Geometry.Point3d ptUtm = ptUtms[i];
                ptUtm.Transform(fromOrigin);

                prisarixPtsUtm[i] = ptUtm.ToPoint3f();
                (double lat, double lon) = GeoProjector.UTMToLatLong(ptUtm.X, ptUtm.Y, utm);
                // This point stores longitude as X and latitude as Y, the reverse of the order in
                // which UTMToLatLong returns them.
                prisarixPtsLonLat[i] = new Prisarix.Core.Data.Point3f((float)lon, (float)lat, 0);

                // stop metas
                Dictionary<string, string> tags = new();
                foreach (KeyValuePair<string, object> tag in ptMetas[i])
                {
                    tags[tag.Key] = tag.Value.ToString();
                }

                prisarixStopMetas[i] = tags;
            });

            List<Prisarix.Core.Data.Point3f> prisarixPtsUtmList = prisarixPtsUtm.ToList();
            Console.WriteLine($"Successfully extracted {prisarixPtsUtmList.Count} stops.");
            Utility.UpdateEtoProgressBar(0.6);

            // Match stop onto routes
            Console.WriteLine($"Projecting stops onto the routes ...");
            // Stops are snapped onto the route geometry in UTM, where distances are in metres. A
            // stop too far from every route is dropped together with its metadata.
            List<Prisarix.Core.Data.Point3f> points = new();
            List<Dictionary<string, string>> stopMetaDict = new();
            // MatchStops is called once per stop, not on the whole list, so each returned point
            // can be paired with that stop's metadata. Points and stopMetaDict stay the same
            // length and order, and a stop whose call returns nothing adds to neither.
            for (int i = 0; i < prisarixPtsUtmList.Count; i++)
                foreach (var point in Ways.MatchStops(new[] { prisarixPtsUtmList[i] })) { points.Add(point); stopMetaDict.Add(prisarixStopMetas[i]); }
            Console.WriteLine($"Successfully projected {points.Count} stops"); // this should be the same.
            Utility.UpdateEtoProgressBar(0.7);

            // Generate links
            Console.WriteLine($"Generating links between nearby stops ...");
            // The links are built from the snapped UTM points and appended to Ways, so they enter
            // the router as ordinary ways next to the routes.
            var linkWays = PublicTransitExtension.GenerateLinks(points, points, 200);
            Console.WriteLine($"Generated {linkWays.Count()} links.");
            Ways.AddRange(linkWays);
            Utility.UpdateEtoProgressBar(0.9);

            // Convert to long-lat
            List<Prisarix.Core.Data.Point3f> points2 = GeoProjector.UTMToLatLong(points, utm).ToList();

            Utility.UpdateEtoProgressBar(1);

            // Generate Router
            Console.WriteLine($"Generating routable network for public transit ...");
            Dictionary<long, Dictionary<string, string>> routeMetaDict = new();
            RouterDb routerDb;
            // The source reads Ways, now routes followed by links, in UTM with the zone string and
            // uses OSM_ROUTE_ID as the route key.
            using (PrisarixOsmStreamSource source = new PrisarixOsmStreamSource(Ways, utm, Key.OSM_ROUTE_ID, true))
            {
                // load the network into a routing db.
                routerDb = source.LoadRouterDb();
                // RouteMetaDict is copied out inside the using block, before the source is
                // disposed.
                routeMetaDict = source.RouteMetaDict;
            }

            // The stops passed in are the snapped UTM points converted to longitude and latitude,
            // and they line up index by index with stopMetaDict.
            TransitNetwork transitNetwork = new(
                routerDb,
                routeMetaDict,
                points2,
                stopMetaDict
                );

            DA.SetData(0, transitNetwork);
        }
        #endregion

        #region Icon and Guid
        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_CratePtNetComponent;
        public override Guid ComponentGuid => new Guid("5A196005-9F1A-4EA9-B4FB-B3F6176F60A2");
        #endregion
    }
}
