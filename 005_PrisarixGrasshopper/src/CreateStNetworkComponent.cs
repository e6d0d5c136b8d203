/*
 * Builds a street network from street curves paired with metadata. SolveInstance reads the
 * coordinate reference, curves, metadata, cleaning toggle and optional routing biases, and can
 * clean the curves together with their metadata. The remaining metadata is numbered and each curve
 * is converted to a polyline in UTM. The polylines and string-valued metadata then build a
 * StreetNetwork for the UTM zone. When biases are given, the network is rebuilt with them before
 * it is output.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using System.Linq;
using Rhino;
using System.Collections.Concurrent;

namespace Prisarix.Grasshopper
{
    public class CreateStNetworkComponent : GH_BeautifulComponent
    {
        #region Properties
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        #endregion

        #region Constructor
        public CreateStNetworkComponent() : base(
            "Create Street Network", //path
            "Create Street Network", //NickName
            "Create Street Network", //Description
            PrisarixDefault.Category,
            PrisarixDefault.SubCateogryCreateEdit)
        {
        }
        #endregion

        #region Override methods
        /// <summary>
        /// Indices: 0 curves, 1 metadata, 2 coordinate reference, 3 cleaning toggle, 4 routing
        /// biases. Inputs 3 and 4 are optional: an unset toggle leaves CleanStreets false, and no
        /// biases leave the list empty.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Street Polylines", "Polylines", "Street Polylines", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Street Meta", "Meta", "Street Meta", GH_ParamAccess.list);
            pManager.AddParameter(new CoordinateReferenceParam());
            pManager.AddParameter(new GH_ToggleParam("Clean Streets", "Clean Streets", "Clean Streets", this, false));
            pManager.AddParameter(new RoutingBiasParam(), "Route Biases", "Route Biases", "Route Biases", GH_ParamAccess.list);
            pManager[3].Optional = true; // This is an I/O input UI element for the CleanStreets
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new StreetNetworkParam());
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Receive input data
            WorldOrigin utmOrigin = new();
            DA.GetData(2, ref utmOrigin);
            (string utm, Transform toOrigin, Transform fromOrigin) = PrisarixGhHelpers.GetUtmVector(utmOrigin);
            // The reference is passed to output 1 before anything below can return.
            DA.SetData(1, utmOrigin);

            // Receive curves and metadata
            List<Rhino.Geometry.Curve> curves = new();
            List<Metadata> metas = new();
            DA.GetDataList(0, curves);
            DA.GetDataList(1, metas);
            bool CleanStreets = false;
            DA.GetData(3, ref CleanStreets);
            List<BiasedRoutingElement> biases = new();
            DA.GetDataList(4, biases);

            // Counts are compared before cleaning; cleaning returns curves and metadata as pairs,
            // so they stay aligned afterwards.
            if (curves.Count != metas.Count)
            {
                Error("The number of input polylines and metadata do not match.");
                return;
            }

            // Clean the network using cleaning tool box
            List<Rhino.Geometry.Curve> processedCurves = curves;
            List<Metadata> processedMetas = metas;
            if (CleanStreets)
            {
                // Cleaning uses the active Rhino document's absolute tolerance rather than the
                // component's DocumentTolerance.
                IEnumerable<(Rhino.Geometry.Curve, Metadata)> curvesWithMeta = PrisarixGhHelpers.CleanStreetCurves(curves, metas, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                processedCurves = (from s in curvesWithMeta
                                   select s.Item1).ToList();

                processedMetas = (from s in curvesWithMeta
                                  select s.Item2).ToList();
            }


            // Set id to value pair for further matching the metadata
            for (int i = 0; i < processedMetas.Count; i++)
            {
                // EDGE_ID is the index after cleaning, so it matches the position of the same
                // curve in waysPrep.
                processedMetas[i][Key.EDGE_ID] = i;
            }

            // The Prisarix data structure
            PrisarixWay[] PrisarixWays = new PrisarixWay[processedCurves.Count];
            ConcurrentDictionary<long, Dictionary<string, string>> metaDictionary = new();
            ConcurrentDictionary<(float, float), short?> heightDictionary = new();

            List<Prisarix.Core.Data.Polyline> waysPrep = new();
            // Convert the curves to polylines in UTM coordinates
            foreach (var curve in processedCurves)
            {
                // A curve that is not already a polyline is approximated with the document
                // tolerances, and each vertex is moved by fromOrigin into UTM.
                if (!curve.TryGetPolyline(out Rhino.Geometry.Polyline pline))
                    pline = curve.ToPolyline(DocumentTolerance(), DocumentAngleTolerance(), 0, 0).ToPolyline();

                var pline2 = new Rhino.Geometry.Polyline(pline.Select(x =>
                {
                    x.Transform(fromOrigin);
                    return x;
                }));

                // waysPrep keeps the order of processedCurves, and the StreetNetwork constructor
                // below pairs it with processedMetas, whose values are flattened to strings.
                waysPrep.Add(pline2.ToPrisarixPolyline());
            }

            // transform edge input to StreetNetwork
            var network = new StreetNetwork(waysPrep, processedMetas.Select(x => x.ToDictionary(c => c.Key, e => e.Value.ToString())).ToList(), utm);


            // The biased rebuild runs only when at least one bias arrives; otherwise the network
            // built from the curves is output as it is.
            if (biases.Count > 0) network = network.RebuildStreetNetworkWithBias(biases, utm);

            DA.SetData(0, network);
        }
        #endregion

        #region Icon and Guid
        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_CreateStNetComponent;
        public override Guid ComponentGuid => new Guid("77C5E127-302B-4C7D-81FE-C6917E816D4D");
        #endregion
    }
}
