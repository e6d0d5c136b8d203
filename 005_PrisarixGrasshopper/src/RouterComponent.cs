/*
 * Computes a trip between two geometries over a street network, optionally through a public
 * transit network. Each input is turned into a point, moved into UTM, projected to latitude and
 * longitude, and snapped to the network with Itinero. Routing uses a profile chosen from the mode
 * and metric inputs. In transit mode the trip becomes three legs: a street leg to a stop, the
 * transit leg, and a street leg from a stop. Their times and distances are summed. Outputs are
 * route curves, minutes and meters, with the coordinate reference passed through.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Itinero;
using Itinero.LocalGeo;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using static Prisarix.Core.Process.RoutingExtension;

namespace Prisarix.Grasshopper
{
    public class RouterComponent : GH_BeautifulComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.primary;

        public RouterComponent() : base("Router", "Router", "Find a trip between two places (buildings/points/curves) using the specified mode",
            PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Origin", "Orig", "Origin Point/Building", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Destination", "Dest", "Destination Point/Building", GH_ParamAccess.item);
            pManager.AddParameter(new ModeParam(this, modes: Key.ModeOptions.GetRange(0, Key.COUNT_OF_MODE)));
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new PublicTransitNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddParameter(new GH_DropdownParam(new List<string>() { "Comprehensive (Default)", "Aggressive Shortest", "Aggressive Fastest" },
                "Routing Metric", "Routing Metric", "Routing Metric", this));
            // Only the transit network input, index 4, is optional; the code asks for it later
            // only when the mode is transit.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Route", "Route", "Curve representing the route of the trip", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Travel Time", "Travel Time", "Travel time in minutes");
            pManager.Register_DoubleParam("Travel Distance", "Travel Distance", "Travel distance in meters");
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        /// <summary>
        /// SolveInstance is overridden here directly, not Solve, so the base class's
        /// outdated-version check does not run for this component.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            (string geoCoordSys, Transform xform_toUTM, Transform xform_toRhino) = (null, Transform.Unset, Transform.Unset);

            StreetNetwork streetNetwork = new StreetNetwork();
            GH_GeometricGooWrapper wrapperOrigin = null;
            GH_GeometricGooWrapper wrapperDestination = null;
            string mode = string.Empty;
            string routingMetric = string.Empty;
            double routeDistance = double.NaN;
            TransitNetwork publicTransitNetwork = new TransitNetwork();

            // A missing origin, destination or street network ends the solve silently and leaves
            // every output empty.
            if (!DA.GetData(0, ref wrapperOrigin))
            {
                return;
            }

            if (!DA.GetData(1, ref wrapperDestination))
            {
                return;
            }

            DA.GetData(2, ref mode);

            if (!DA.GetData(3, ref streetNetwork))
            {
                return;
            }

            bool usingPublicNetwork = false;
            int index = Key.ModeOptions.IndexOf(mode);
            // Transit mode is recognised by comparing the mode's position in ModeOptions with the
            // position of MODE_TRANSIT.
            if (index == Key.ParseModeIndex(Key.MODE_TRANSIT))
                usingPublicNetwork = true;

            if (usingPublicNetwork && !DA.GetData(4, ref publicTransitNetwork))
            {
                Error("Missing input of public transit network");
                return;
            }
            WorldOrigin worldCS = new WorldOrigin();
            // If no coordinate reference is connected, the default-constructed WorldOrigin stays
            // in use.
            DA.GetData(5, ref worldCS);
            // The returned tuple is unpacked in order into the zone string, the transform back to
            // Rhino, and the transform to UTM.
            var vectors = worldCS.GetUtmVector();
            (geoCoordSys, xform_toRhino, xform_toUTM) = (vectors.Item1, vectors.Item2, vectors.Item3);
            
            // The coordinate reference is written before any routing, so it is passed on even when
            // a later step returns early.
            DA.SetData(3, worldCS);

            DA.GetData(6, ref routingMetric);
            // The mode index picks the default profile, and only the two exact "Aggressive"
            // strings replace it. Any other text, including the default entry, keeps the mode's
            // profile.
            var profile = index.GetProfile();
            if (routingMetric == "Aggressive Shortest") profile = index.GetProfile(shortest: true);
            if (routingMetric == "Aggressive Fastest") profile = index.GetProfile(false, true);

            var routerDB = streetNetwork.RouterDb;
            var router = new Router(routerDB);
            
            // Both points must snap to the street network; with short-circuit ||, the destination
            // is resolved only after the origin succeeds.
            if (!TryParseRoutable(wrapperOrigin, router, profile, geoCoordSys, xform_toUTM, out var geometryOrigin) ||
                !TryParseRoutable(wrapperDestination, router, profile, geoCoordSys, xform_toUTM, out var geometryDestination)) {
                return;
            }
            
            if (!usingPublicNetwork)
            {
                var resultOfRoute = router.TryCalculate(profile, geometryOrigin, geometryDestination);
                if (!double.IsNaN(routeDistance))
                    resultOfRoute = router.TryCalculate(profile, new[] { geometryOrigin, geometryDestination }, (float)routeDistance);
                // If the calculation fails, every output except the coordinate reference stays
                // unset.
                if (!resultOfRoute.IsError)
                {
                    Itinero.Route route = resultOfRoute.Value;
                    DA.SetDataList(0, new List<Curve> { PrisarixGhHelpers.ToRhinoCurve(route, geoCoordSys, xform_toRhino) });
                    // TotalTime is in seconds, so dividing by 60 gives minutes; for example, 900 s
                    // becomes 15.
                    DA.SetData(1, route.TotalTime / 60);
                    DA.SetData(2, route.TotalDistance);
                }
            }
            else
            {
                var routerWithStopsDb = publicTransitNetwork.RouterDb;
                var routerWithStops = new Router(routerWithStopsDb);
                Prisarix.Core.Data.Point3f posOrigin;
                Prisarix.Core.Data.Point3f posDestination;
                Coordinate coordinateOrigin;
                Coordinate coordinateDestination;
                // In the transit branch both ends are projected again from the raw geometry to get
                // plain coordinates. A geometry that is neither a point nor a curve ends the
                // solve.
                if (TryGetPoint3dFromWrapper(wrapperOrigin, out Point3d originPoint))
                {
                    originPoint.Transform(xform_toUTM);
                    posOrigin = GeoProjector.UTMToLatLong(new Prisarix.Core.Data.Point3f((float)originPoint.X, (float)originPoint.Y, (float)originPoint.Z), geoCoordSys);
                    // Coordinate takes latitude first, so the projected Y goes before X.
                    coordinateOrigin = new Coordinate(posOrigin.Y, posOrigin.X);
                }
                else
                    return;

                if (TryGetPoint3dFromWrapper(wrapperDestination, out Point3d destinationPoint))
                {
                    destinationPoint.Transform(xform_toUTM);
                    posDestination = GeoProjector.UTMToLatLong(new Prisarix.Core.Data.Point3f((float)destinationPoint.X, (float)destinationPoint.Y, (float)destinationPoint.Z), geoCoordSys);
                    coordinateDestination = new Coordinate(posDestination.Y, posDestination.X);
                }
                else
                    return;

                float maxDistance = 500;
                // Both coordinates are resolved on the street router with the mode-0 profile
                // within 500 m, and if either one fails the solve ends.
                var routerPoints = router.TryResolve(0.GetProfile(), new Coordinate[] { coordinateOrigin, coordinateDestination }, maxDistance);
                if (routerPoints[0].IsError || routerPoints[1].IsError)
                    return;

                List<int> transitInternalRoadVertexSnappedTo = default;
                List<float> distanceBetweenStopAndInternalRoadVertex = default;
                List<RouterPoint> routerPointsOnTransitInternalRoad = default;

                (List<RouterPoint> routerPointsWithStops, TransitStop[] unSortedStops) =
                    routerWithStops.Resolve_ParallelResolveOnTransitNetwork(router, 
                    new List<RouterPoint>() { geometryOrigin, geometryDestination }.ToArray(), publicTransitNetwork.Stops.ToList(), maxDistance,
                    out transitInternalRoadVertexSnappedTo,
                    out distanceBetweenStopAndInternalRoadVertex,
                    out routerPointsOnTransitInternalRoad,
                    routeToTransitStops: true);
                // With fewer than two resolved points there are no ends for the transit leg, so
                // nothing is output.
                if (routerPointsWithStops.Count < 2)
                    return;
                
                // The first two transit-side points are the ends of the transit leg. The street
                // router points of the first two stops are where the first street leg ends and the
                // last one begins.
                var (rt1, rt2, rt3, rt4, rt5, rt6) =
                   (routerPointsWithStops[0],
                    routerPointsWithStops[1],
                    unSortedStops[0].StreetRouterPoint,
                    unSortedStops[1].StreetRouterPoint,
                   geometryOrigin, geometryDestination);

                // The transit leg uses the chosen profile on the transit router, while both street
                // legs use the mode-0 profile on the street router.
                var resultOfPublicTransitRoute = routerWithStops.TryCalculate(profile, rt1, rt2);
                var resultOfFirstMileRoute = router.TryCalculate(0.GetProfile(), rt5, rt3);
                var resultOfLastMileRoute = router.TryCalculate(0.GetProfile(), rt4, rt6);

                // All three legs must succeed; if any fails, the route, time and distance outputs
                // stay empty.
                if (!resultOfPublicTransitRoute.IsError && !resultOfFirstMileRoute.IsError && !resultOfLastMileRoute.IsError)
                {
                    var route = resultOfPublicTransitRoute.Value;
                    var routeA = resultOfFirstMileRoute.Value;
                    var routeB = resultOfLastMileRoute.Value;

                    PolylineCurve rhCurve1 = PrisarixGhHelpers.ToRhinoCurve(route, geoCoordSys, xform_toRhino);
                    PolylineCurve rhCurveA = PrisarixGhHelpers.ToRhinoCurve(routeA, geoCoordSys, xform_toRhino);
                    PolylineCurve rhCurveB = PrisarixGhHelpers.ToRhinoCurve(routeB, geoCoordSys, xform_toRhino);

                    // Curves come out in travel order: first street leg, transit leg, last street
                    // leg.
                    DA.SetDataList(0, new List<Curve> { rhCurveA, rhCurve1, rhCurveB });
                    // The seconds are summed before converting to minutes; for example, 300 + 1200
                    // + 240 s gives 29 minutes.
                    DA.SetData(1, (route.TotalTime + routeA.TotalTime + routeB.TotalTime) / 60);
                    DA.SetData(2, route.TotalDistance + routeA.TotalDistance + routeB.TotalDistance);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_RouterComponent;
        public override Guid ComponentGuid => new Guid("9A76C919-327A-412D-997F-E622C8A230D2");

        
        /// <summary>
        /// A point is used as it is, and a curve stands for the centroid of the area it encloses.
        /// Any other or invalid geometry yields Point3d.Unset and false.
        /// </summary>
        private static bool TryGetPoint3dFromWrapper(GH_GeometricGooWrapper wrapper, out Point3d point)
        {
            if (wrapper.InternalGoo is GH_Point ghPoint && ghPoint.IsValid)
            {
                point = ghPoint.Value;
                return true;
            }
            else if (wrapper.InternalGoo is GH_Curve ghCurve && ghCurve.IsValid)
            {
                var curve = ghCurve.Value;
                point = AreaMassProperties.Compute(curve).Centroid;
                return true;
            }
            else
            {
                point = Point3d.Unset;
                return false;
            }
        }

        /// <summary>
        /// Turns a wrapped geometry into an Itinero RouterPoint. It moves the point into UTM with
        /// fromOrigin, projects it to latitude and longitude in zone UTM, and snaps it to the
        /// network. If any step fails, it returns false and geometry stays null.
        /// </summary>
        private static bool TryParseRoutable
             (GH_GeometricGooWrapper wrapper, Router router, Itinero.Profiles.Profile profile, string UTM, Transform fromOrigin, out RouterPoint geometry)
        {
            geometry = null;

            if (!wrapper.IsValid)
            {
                return false;
            }

            if (!TryGetPoint3dFromWrapper(wrapper, out Point3d point)) return false;

            point.Transform(fromOrigin);
            Prisarix.Core.Data.Point3f position = GeoProjector.UTMToLatLong
                (new Prisarix.Core.Data.Point3f((float)point.X, (float)point.Y, (float)point.Z), UTM);

            // Latitude comes first, so Y precedes X; the snap radius here is 1000 m, compared with
            // 500 m in the transit branch.
            var result = router.TryResolve(profile, position.Y, position.X, 1000);
            if (!result.IsError)
            {
                geometry = result.Value;
                return true;
            }
            return false;
        }
    }
}
