/*
 * Converts a single point between latitude/longitude and the UTM frame of a chosen coordinate
 * reference, in the direction picked from a dropdown. The reference is first resolved into a UTM
 * zone plus transforms to and from the model origin, and it is passed straight through to the
 * second output. The forward path projects and then moves the point into model space; the reverse
 * path moves it out of model space and then unprojects it.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;
using Prisarix.Core.Process;
using Prisarix.Grasshopper;

namespace Prisarix.Grasshopper;

/// <summary>
/// Component to project geographics points to and from latlong-utm coordintes
/// </summary>
public class GeoProjecterComponent : GH_BeautifulComponent
{
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    public GeoProjecterComponent()
        : base("Project Geographic Point", "ProjPt",
            "Project geographic points between WSG84 (lat,long) and UTM coords",
              PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities)
    {
    }

    /// <summary>
    /// The first entry is the default and selects the forward direction; any other dropdown value
    /// falls through to the reverse branch.
    /// </summary>
    static string[] projectionParamOptions = { "WSG84 -> UTM", "UTM -> WSG84" };

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
        pManager.AddPointParameter("Point", "Pt", "Point to project", GH_ParamAccess.item);
        pManager.AddParameter(new GH_DropdownParam(projectionParamOptions, "Projection", "Proj",
            "Project geograhic points from Lat-long (WSG84) to UTM and vice-versa", this, null, projectionParamOptions[0]));
        pManager.AddParameter(new CoordinateReferenceParam());
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
        pManager.Register_PointParam("Out", "Out", "Projected Point", GH_ParamAccess.item);
        pManager.AddParameter(new CoordinateReferenceParam());
    }

    /// <summary>
    /// Solve function
    /// </summary>
    protected override void Solve(IGH_DataAccess DA)
    {
        var defaultOrigin = new WorldOrigin();
        DA.GetData(2, ref defaultOrigin);
        // need to get the UTM coordinate string corresponding to the origin so that we can reuse
        // the Geoprojection functions for this UTM zone
        var(utm, fromUTM, fromOrigin) = PrisarixGhHelpers.GetUtmVector(defaultOrigin);
        // This is set before the point is read, so the reference output is filled even when the
        // point input fails.
        DA.SetData(1, defaultOrigin);

        var pt= Point3d.Unset;
        var proj = string.Empty;

        if (!DA.GetData(0, ref pt))
        {
            Error("Invalid point"); return;
        }
        DA.GetData(1, ref proj);

        var ptNew = new Point3d(pt);
        
        // The point's Y is passed as latitude and its X as longitude; Z is carried over unchanged
        // because ptNew is a copy of pt.
        if (proj == projectionParamOptions[0])
        {
            // to UTM
            (ptNew.X, ptNew.Y) = (GeoProjector.LatLongToUTM(pt.Y, pt.X, utm).dx,
                GeoProjector.LatLongToUTM(pt.Y, pt.X, utm).dy);

            ptNew.Transform(fromUTM);

            DA.SetData(0, ptNew);
            
        }

        else
        {
            // The input is in model space, so it is moved back to UTM coordinates before
            // unprojecting; only the local pt changes, and ptNew keeps the original Z.
            pt.Transform(fromOrigin);
            // from UTM - default origin
            (ptNew.X, ptNew.Y) = GeoProjector.UTMToLatLong(pt.X, pt.Y, utm); // x=lat, y=lon
            (ptNew.Y, ptNew.X) = (ptNew.X, ptNew.Y); // --> x = lon, y = lat

            DA.SetData(0, ptNew);
        }

    }
    protected override System.Drawing.Bitmap Icon => Resources.prisarix2_icon_GeoProjectComponent;

    public override Guid ComponentGuid => new Guid("971125DF-8EDE-4DEB-8FC0-F75FF3C559C6");
}
