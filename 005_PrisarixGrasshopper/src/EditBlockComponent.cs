/*
 * Builds a new Location from an input block and changes one urban feature chosen from a dropdown.
 * The options are to add to the total population, replace the cluster distribution, or add to one
 * job count. The branch is picked by the option's position in Key.BLOCK_CHANGE_TYPE_OPTIONS.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;

using Prisarix.Core.Data;
namespace Prisarix.Grasshopper
{
    public class EditBlockComponent : GH_BeautifulComponent
    {

        public EditBlockComponent()
          : base(DictionaryEn.ChangeAndCheckPoints, DictionaryEn.ChangeAndCheckPoints, DictionaryEn.ChangeAndCheckPoints, PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        // Set up the input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam());
            pManager.AddParameter(new GH_DropdownParam(
                Key.BLOCK_CHANGE_TYPE_OPTIONS,
                DictionaryEn.BlockChangeType, DictionaryEn.BlockChangeType, DictionaryEn.BlockChangeType,
                this, null, DictionaryZh.BlockChangeType, null, true));
            // Population and job changes call Single, so they need exactly one number and throw
            // otherwise; the distribution change takes the whole list.
            pManager.AddNumberParameter(DictionaryEn.New_TotalPopulation, DictionaryEn.New_TotalPopulation, DictionaryEn.New_TotalPopulation, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new BlockParam(), DictionaryEn.UpdatedBlock, DictionaryEn.UpdatedBlock, DictionaryEn.UpdatedBlock, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Location location = null;
            string qq = string.Empty;
            var value = new System.Collections.Generic.List<double>();

            DA.GetData(0, ref location);
            DA.GetData(1, ref qq);
            DA.GetDataList(2, value);
            // Any text that is not one of the options stops with an error before a new block is
            // built.
            if (!Key.BLOCK_CHANGE_TYPE_OPTIONS.Contains(qq))
            {
                Error(DictionaryEn.BlockChangeTypeNotAllowed);
                return;
            }
            var newb = new Location(location);

            if (Key.BLOCK_CHANGE_TYPE_OPTIONS.IndexOf(qq) == 0)
            {
                // The value is truncated before adding, so 2.7 adds 2.
                newb.UrbanFeatures.TotalPopulation += (int)value.Single();

            }
            else if (Key.BLOCK_CHANGE_TYPE_OPTIONS.IndexOf(qq) == 1)
            {
                // Replaces the distribution with all given values in input order.
                newb.UrbanFeatures.ClusterDistribution = value.ToArray();
            }
            else
            {
                // Option index k adds to JobCounts[k - 1], so the option at index 2 changes
                // JobCounts[1].
                newb.UrbanFeatures.JobCounts[Key.BLOCK_CHANGE_TYPE_OPTIONS.IndexOf(qq) - 1] += (int)value.Single();
            }

            DA.SetData(0, newb);



        }

        protected override System.Drawing.Bitmap Icon => DownloadImportIcons.ChangeCheckPts;


        public override Guid ComponentGuid => new Guid(DictionaryEn.EditBlockLocationGuid);
    }
}
