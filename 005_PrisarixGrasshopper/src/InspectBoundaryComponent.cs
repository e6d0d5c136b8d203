/*
 * Reads a geographic bounding box given as comma-separated text. It turns the box into a closed
 * rectangle curve in model coordinates and also outputs its four edge values. The numbers are
 * placed with longitude on X and latitude on Y. PrisarixGhHelpers.ToRhinoCurve carries the
 * rectangle into the model using the UTM zone and the toOrigin transform from the coordinate
 * reference. The edge outputs repeat the parsed numbers unchanged.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using System.Linq;

using Rhino;
using Rhino.UI;
using Eto.Forms;

namespace Prisarix.Grasshopper
{
    public class InspectBoundaryComponent : GH_BeautifulComponent
    {
        #region Properties
        public override GH_Exposure Exposure => GH_Exposure.primary;
        #endregion

        #region Constructor
        public InspectBoundaryComponent() : base(
            "Deconstruct Boundary", //path
            "Deconstruct Boundary", //NickName
            "Deconstruct Boundary", //Description
            PrisarixDefault.Category,
            PrisarixDefault.SubCateogryCreateEdit)
        {
        }
        #endregion

        #region Override methods
        /// <summary>
        /// Input 0 is the boundary text and input 1 the coordinate reference.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Boundary", "Boundary", "A string representing geographical boundary", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Geometry", "Geometry", "Geometry", GH_ParamAccess.item);
            pManager.AddNumberParameter("Left", "Left", "Minimum longitude, left boundary.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Top", "Top", "Maximum latitude, top boundary.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Right", "Right", "Maximum longitude, right boundary.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Bottom", "Bottom", "Minimum latitude, bottom boundary.", GH_ParamAccess.item);
            pManager.AddParameter(new CoordinateReferenceParam());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Receive input data
            WorldOrigin utmOrigin = new();
            DA.GetData(1, ref utmOrigin);
            (string utm, Transform toOrigin, Transform fromOrigin) = PrisarixGhHelpers.GetUtmVector(utmOrigin);
            // The reference goes to output 5 right after it is read.
            DA.SetData(5, utmOrigin);

            string boundary = string.Empty;
            DA.GetData(0, ref boundary);

            float[] vals;
            // Expects at least four comma-separated numbers in the order top, bottom, right, left;
            // fewer throw on indexing and non-numeric text throws on conversion. Parsing uses the
            // invariant culture.
            vals = boundary.Split(',').Select(x => Convert.ToSingle(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();

            // For "10,0,5,1" this gives top 10, bottom 0, right 5 and left 1; any values past the
            // fourth are ignored.
            float top = vals[0];
            float bottom = vals[1];
            float right = vals[2];
            float left = vals[3];

            // The corners run left-top, right-top, right-bottom, left-bottom and back to left-top,
            // so the polyline is closed with five points. With the example above they are (1,10),
            // (5,10), (5,0), (1,0), (1,10).
            Prisarix.Core.Data.Polyline pline = new(new List<Prisarix.Core.Data.Point3f>
                    {
                        new(left, top, 0),
                        new(right, top, 0),
                        new(right, bottom, 0),
                        new(left, bottom, 0),
                        new(left, top, 0),
                    });

            PolylineCurve geometry = PrisarixGhHelpers.ToRhinoCurve(pline, utm, toOrigin);

            DA.SetData(0, geometry);
            DA.SetData(1, left);
            DA.SetData(2, top);
            DA.SetData(3, right);
            DA.SetData(4, bottom);
        }
        #endregion

        #region Icon and Guid
        protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_InspectProjectBoundaryComponent;
        public override Guid ComponentGuid => new Guid("EDE7F0ED-E129-4081-BB03-50C882329E68");
        #endregion
    }
}
