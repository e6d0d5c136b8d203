/*
 * Splits a set of curves wherever any two of them cross, and each piece keeps the metadata of the
 * curve it came from. Solve reads the curves, the optional metadata and the optional tolerance,
 * then passes them to CleanStreetCurves. CleanStreetCurves first gathers every pairwise
 * intersection as a curve parameter, stored per curve, and then splits each curve at the
 * parameters it has gathered. The two outputs are parallel lists, so piece k in the curve output
 * belongs with item k in the metadata output.
 */
using Grasshopper.Kernel;
using Rhino.Geometry.Intersect;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Grasshopper
{
    public class IntersectStreetCurvesComponent : GH_BeautifulComponent
    {
        public IntersectStreetCurvesComponent()
          : base("Street Clean", "Street Clean", "Cleans multiple street curves that may otherwise cross eachother", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Shared default tolerance, 2^-32 (about 2.3e-10). It is the registered default for the
        /// Tolerance input and also the fallback when that input gives no value.
        /// </summary>
        static double tol = System.Math.Pow(2, -32);

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            _ = pManager.AddCurveParameter("Street Layout", "Streets", "Street Layout", GH_ParamAccess.list);
            // Flattening means curves from any tree shape arrive as one list, so curve index i
            // lines up with metadata index i.
            pManager[0].DataMapping = GH_DataMapping.Flatten;
            var metaParam = new MetadataParam { Access = GH_ParamAccess.list };
            metaParam.DataMapping = GH_DataMapping.Flatten;
            metaParam.Optional = true;
            pManager.AddParameter(metaParam);
            pManager.AddNumberParameter("Tolerance", "Tol", "The tolerance for which two points are considered to be the same. This input defaults to around the thickness of an atom in meters, which is too high of an integer fidelity to reasonably expect to reproduce with modern computing. However this component finds the closest point on the neighboring line in the case of an intersection so 3+ decimal places should usually be fine.", GH_ParamAccess.item, tol);
            // Index 2 is the Tolerance input. Metadata, at index 1, was already made optional on
            // its own param object.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Cleaned Streets", "StrC", "Streets", GH_ParamAccess.list);
            pManager.RegisterParam(new MetadataParam());
        }

        protected override void Solve(IGH_DataAccess DA)
        {

            var streetLayout = new List<Curve>();
            var metadataLayout = new List<Metadata>();
            double tolerance = 0;

            _ = DA.GetDataList(0, streetLayout);
            // With no metadata supplied, one AsStreet value is made per curve, so both lists have
            // the same length. When metadata is supplied, it must have at least as many items as
            // there are curves, because CleanStreetCurves reads metadata[i] for each curve.
            if (!DA.GetDataList(1, metadataLayout))
            {
                metadataLayout.AddRange(streetLayout.Select(_ => _.AsStreet()));
            }
            if (!DA.GetData(2, ref tolerance))
            {
                tolerance = tol;
            }

            var result = CleanStreetCurves(streetLayout, metadataLayout, tolerance);


            // The curve and metadata outputs come from the same tuple sequence, which keeps them
            // in matching order.
            DA.SetDataList(0, result.Select(_ => _.curve));
            DA.SetDataList(1, result.Select(_ => _.meta));
        }

        public static IEnumerable<(Curve curve, Metadata meta)> CleanStreetCurves(List<Curve> rawStreets, List<Metadata> metadata, double tolerance)
        {

            // Slot i collects every parameter on rawStreets[i] where another curve meets it.
            var parameterPairs = new List<List<double>>();

            for (int i = 0; i < rawStreets.Count; i++)
            {
                parameterPairs.Add(new List<double>());
            }

            for (int i = 0; i < rawStreets.Count; i++)
            {
                // Starting j at i + 1 tests each unordered pair once, and both curves of a pair
                // receive their own parameter from that single test. A curve is never tested
                // against itself.
                for (int j = i + 1; j < rawStreets.Count; j++)
                {
                    // The same value serves as both the intersection tolerance and the overlap
                    // tolerance. Only ParameterA and ParameterB of each event are recorded.
                    foreach (var rpe in Intersection.CurveCurve(rawStreets[i], rawStreets[j], tolerance, tolerance))
                    {
                        parameterPairs[i].Add(rpe.ParameterA);
                        parameterPairs[j].Add(rpe.ParameterB);
                    }
                }
            }

            var trimmedStreetCurves = new List<(Curve curve, Metadata meta)>();
            for (int i = 0; i < rawStreets.Count; i++)
            {
                var curveToSplit = rawStreets[i];
                var intersectionParameterPairs = parameterPairs[i];
                // Every piece is paired with the metadata of its source curve. For example, a
                // curve crossed at t = 0.3 and t = 0.7 gives three pieces that all carry
                // metadata[i].
                trimmedStreetCurves.AddRange(from curve in curveToSplit.Split(intersectionParameterPairs) select (curve, metadata[i]));
            }

            return trimmedStreetCurves;

        }
        protected override System.Drawing.Bitmap Icon => GrasshopperResources.IntCurves;


        public override Guid ComponentGuid => new Guid("E7543128-2589-45BE-9E07-844A3F110217");
    }
}
