using System.Collections.Generic;
using System.Linq;
using Itinero.LocalGeo;
using Rhino.Geometry;

namespace Prisarix.Core
{
    public static class RouterExtensions
    {
        /// <summary>
        /// Turns a route shape (lat/lon coordinates) into a polyline in model space through the
        /// router's coordinate transformer.
        /// </summary>
        public static Curve ShapeToPolylineCurve(this Router router, IEnumerable<Coordinate> shape)
        {
            return new PolylineCurve(shape.Select(coordinate => router.CoordinateTransformer.LatLongToUTM(coordinate)));
        }
    }
}
