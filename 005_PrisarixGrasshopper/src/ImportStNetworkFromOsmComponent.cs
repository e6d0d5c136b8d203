/*
 * Imports a street network from the project's OSM file, dropping ways whose highway type was left
 * unpicked, and outputs the network and its curves in model space. Once the import toggle is on,
 * the file is read as PBF or XML and filtered element by element. The result is handed to
 * ImportStNetworkFromOsm.Run along with the UTM zone, the optional SRTM data and any routing
 * preferences. The network's raw polylines are then moved into model space, and each one receives
 * its metadata.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Prisarix.Core;
using Prisarix.Core.Data;
using Prisarix.Core.Engine;

namespace Prisarix.Grasshopper
{
    public class ImportStNetworkFromOsmComponent : GH_BeautifulComponent
    {
        public ImportStNetworkFromOsmComponent()
          : base("Import Street Network", "Import Street Network", "Import Street Network", PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Input indices: 0 is the project, 1 the street-type filter, 2 the elevation toggle, 3 the
        /// routing preferences and 4 the import toggle. Inputs 1 and 3 are optional.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new GH_DropdownParam(Key.STREET_CHANGE_HIGHWAY_TYPES, "Filter by Street Types to Import",
                "", "Import Street Network from OSM, with filter", this, null, null, null, true, null, null, true, false, GH_ParamAccess.list, false, true, false));
            pManager[1].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Include Elevation", "Include Elevation", "", this, false));
            pManager.AddParameter(new RoutingBiasParam(), "OSM Routing Preference", "RB", "", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Toggle to Import", "Toggle", "", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new StreetNetworkParam(), "Street Network", "Street Network", "Street Network", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curves", "Curves", "Curves", GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            bool toggle = false;
            DA.GetData(4, ref toggle);
            // Nothing is read or output while the toggle is off.
            if (!toggle) return;

            PrisarixProjectSetting prisarixProject = null;
            DA.GetData(0, ref prisarixProject);
            string osmFilePath = prisarixProject.OsmFilePath;
            (var utmZone, Transform utmVector, Transform reverseUtmVector) = PrisarixGhHelpers.GetUtmVector(prisarixProject.CoordinateReference);

            List<BiasedRoutingElement> routingRules = new List<BiasedRoutingElement>();
            DA.GetDataList(3, routingRules);

            SRTM.SRTMData srtmData = null;
            bool includeElevation = false;
            DA.GetData(2, ref includeElevation);
            if (includeElevation)
            {
                srtmData = prisarixProject.SrtmData;
            }

            // Street types the filter offers but are not picked are left out.
            List<string> streetTypes = new List<string>();
            DA.GetDataList(1, streetTypes);
            // The using declaration keeps the file open until the method ends, which is after Run
            // and the curve extraction.
            using var fs = System.IO.File.OpenRead(osmFilePath);
            // Only the .osm.pbf suffix selects the PBF reader, and any other path is read as XML.
            OsmSharp.Streams.OsmStreamSource source = osmFilePath.EndsWith(".osm.pbf") ? new OsmSharp.Streams.PBFOsmStreamSource(fs) : new OsmSharp.Streams.XmlOsmStreamSource(fs);
            // Elements other than ways, and ways without tags or without a highway tag, always
            // pass. A way is removed only when its highway value is offered but not picked. For
            // example, if {primary, residential} is offered and {primary} picked,
            // highway=residential is dropped while highway=primary and highway=service are kept.
            // With nothing picked, every offered highway type is dropped.
            var result = Core.Engine.ImportStNetworkFromOsm.Run(new OsmSharp.Streams.OsmEnumerableStreamSource(source.Where(g => g.Type != OsmSharp.OsmGeoType.Way || g.Tags == null
                || !g.Tags.TryGetValue("highway", out var h) || !Key.STREET_CHANGE_HIGHWAY_TYPES.Except(streetTypes).Contains(h))), utmZone, srtmData, routingRules);
            (var polylines, var metaDatas) = result.ExtractRaw(utmZone);
            // ExtractRaw returns polylines in UTM coordinates. Each one becomes a PolylineCurve,
            // and utmVector moves it into model space.
            var formNotes = polylines.Select(pline =>
            {
                var curve = new PolylineCurve(pline.Points.Select(pt => (pt.ToPoint3d())));
                curve.Transform(utmVector);
                return curve;
            }).ToList();
            var metaPoints = metaDatas.Select(meta => new Metadata(meta)).ToList();

            // Curves and metadata from the same ExtractRaw call are paired by index.
            for (int i = 0; i < formNotes.Count; i++)
            {
                formNotes[i].UserDictionary.Set(Key.METADATA_GH, metaPoints[i].Clone());
            }


            // assign into output
            DA.SetData(0, prisarixProject);
            // The network object and its curves go out on separate outputs.
            DA.SetData(1, result);
            DA.SetDataList(2, formNotes);

        }

        protected override Bitmap Icon
        {
            get
            {
                return PrisarixIcon.ST_Import;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("DF98B808-97DC-42AD-ABBB-EF613AA98001"); }
        }
    }
}
