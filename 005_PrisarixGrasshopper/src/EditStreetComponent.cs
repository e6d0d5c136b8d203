/*
 * Copies a street curve and its edge metadata, optionally sets a new highway type, and writes
 * foot, bicycle and vehicle permissions into the copy from three revoke toggles. Before each
 * solve, BeforeSolveInstance reads the dropdown early and, for a link or major road type, pushes
 * preset values into the bicycle or pedestrian toggle and the vehicle toggle. SolveInstance then
 * reads all inputs, applies the same presets again to the permission flags, and outputs the
 * duplicated curve with the updated metadata. The three boolean fields hold the toggle defaults at
 * registration and are overwritten by each solve.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Geometry;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public class EditStreetComponent : GH_BeautifulComponent
    {
        // Permission settings
        private bool _revokeFootPermission = true;
        /// <summary>
        /// Defaults also become the initial state of the matching toggle inputs when parameters are
        /// registered.
        /// </summary>
        private bool _revokeBikePermission = true;
        private bool _revokeVehiclePermission = true;

        public EditStreetComponent() : base("Edit Street", "EditStr", "Edit edges in a network",
                                            PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        { }

        /// <summary>
        /// Places the component in the third exposure group of its subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Streets", "C", "Curves representing streets", GH_ParamAccess.item);
            pManager.AddParameter(new MetadataParam(), "Edge Metadata", "Meta", "Existing edge metadata", GH_ParamAccess.item);
            pManager.AddParameter(new GH_DropdownParam(Key.STREET_CHANGE_HIGHWAY_TYPES, "Make street", "Make street",
                                    "Automatically change street permission to link-based or major road",
                                     this, new string[0], null, null, false, null, null, false, false,
                                     GH_ParamAccess.item, false, true, false));
            // Optional so the highway type can be left empty, which keeps the existing highway
            // value in the metadata.
            pManager[2].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Pedestrian Revoke", "P Revoke", "Revoke pedestrian permissions", this, _revokeFootPermission));
            pManager.AddParameter(new GH_ToggleParam("Bicycle Revoke", "B Revoke", "Revoke cycling permissions", this, _revokeBikePermission));
            pManager.AddParameter(new GH_ToggleParam("Vehicle Revoke", "V Revoke", "Revoke vehicular permissions", this, _revokeVehiclePermission));
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Streets", "S", "Curves representing streets", GH_ParamAccess.item);
            pManager.AddParameter(new MetadataParam(), "Edge Metadata", "Meta", "Updated edge metadata", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {   
            // Collects the dropdown's data ahead of the solve so the toggles below can be updated
            // before SolveInstance reads them.
            Params.Input[2].CollectData();
            if (Params.Input[2].VolatileData.DataCount == 0) { return; }

            string typeToMake;
            var data = Params.Input[2].VolatileData.AllData(true);
            // Only the first item is used when the dropdown supplies several.
            data.First().CastTo(out typeToMake);

            if (typeToMake == Key.HIGHWAY_TYPE_LINK)
            {
                // Update the bool and toggle the parameter
                Params.Input[4].ClearData();
                // Input 4 is the bicycle toggle, so a link revokes cycling; the visible toggle is
                // also flipped so the canvas matches the injected data.
                Params.Input[4].AddVolatileData(new global::Grasshopper.Kernel.Data.GH_Path(0), 0, true);
                (Params.Input[4] as GH_ToggleParam).SetToggle(true);

                Params.Input[5].ClearData();
                Params.Input[5].AddVolatileData(new global::Grasshopper.Kernel.Data.GH_Path(0), 0, false);
                (Params.Input[5] as GH_ToggleParam).SetToggle(false);
            }

            // Input 3 is the pedestrian toggle, so a major road revokes walking while input 5
            // keeps vehicles allowed.
            if (typeToMake == Key.HIGHWAY_TYPE_MAJOR_ROAD)
            {
                // Update the bool and toggle the parameter
                Params.Input[3].ClearData();
                Params.Input[3].AddVolatileData(new global::Grasshopper.Kernel.Data.GH_Path(0), 0, true);
                (Params.Input[3] as GH_ToggleParam).SetToggle(true);

                Params.Input[5].ClearData();
                Params.Input[5].AddVolatileData(new global::Grasshopper.Kernel.Data.GH_Path(0), 0, false);
                (Params.Input[5] as GH_ToggleParam).SetToggle(false);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve _street = null;
            Metadata _metaIn = new Metadata();
            Metadata _meta;
            var _type = string.Empty;

            DA.GetData(0, ref _street);
            DA.GetData(1, ref _metaIn);
            DA.GetData(2, ref _type);
            // Reading into the fields keeps the latest toggle values on the component between
            // solves.
            DA.GetData(3, ref _revokeFootPermission);
            DA.GetData(4, ref _revokeBikePermission);
            DA.GetData(5, ref _revokeVehiclePermission);

            Curve newCurve = _street.DuplicateCurve();

            // Duplicate the metadata
            _meta = new Metadata(_metaIn);


            // Update metadata
            if (_type != string.Empty)
            {
                // Update _revokeBikePermission for link-based street or _revokeFootPermission for major road procedure
                if (_type == Key.HIGHWAY_TYPE_LINK)
                {
                    // Repeats the presets from BeforeSolveInstance so the permissions hold even if
                    // the toggle inputs carry other values.
                    _revokeBikePermission = true;
                    _revokeVehiclePermission = false;
                }

                if (_type == Key.HIGHWAY_TYPE_MAJOR_ROAD)
                {
                    _revokeFootPermission = true;
                    _revokeVehiclePermission = false;
                }

                // The highway key is written only when a type was chosen, otherwise the copied
                // value is kept.
                _meta[Key.META_KEY_HIGHWAY] = _type;
            }

            // A revoke flag maps to the no value, a kept permission to yes; for example a link
            // with the pedestrian toggle off gives foot yes, bicycle no, vehicle yes.
            string footPermission = _revokeFootPermission ? Key.META_VALUE_NO : Key.META_VALUE_YES;
            string bikePermission = _revokeBikePermission ? Key.META_VALUE_NO : Key.META_VALUE_YES;
            string vehiclePermission = _revokeVehiclePermission ? Key.META_VALUE_NO : Key.META_VALUE_YES;

            _meta[Key.META_KEY_FOOT] = footPermission;
            _meta[Key.META_KEY_BICYCLE] = bikePermission;
            _meta[Key.META_KEY_VEHICLE] = vehiclePermission;

            DA.SetData(0, newCurve);
            DA.SetData(1, _meta);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.EditStreetThicc;

        /// <summary>
        /// Grasshopper matches saved definitions to the component by this GUID, so changing it
        /// stops existing files from loading this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C8EF8167-F244-4DF9-8D7D-9E1E8BA7D000");
    }
}
