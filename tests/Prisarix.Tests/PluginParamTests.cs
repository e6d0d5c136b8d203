using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Prisarix.Grasshopper;
using Key = Prisarix.Core.Data.Key;
using Metadata = Prisarix.Core.Metadata;
using Xunit;

namespace Prisarix.Tests
{
    public class PluginParamTests
    {
        static IGH_Goo[] Solve(GH_Component component, int output)
        {
            var doc = new GH_Document();
            doc.AddObject(component, false);
            doc.NewSolution(false);
            Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            return component.Params.Output[output].VolatileData.AllData(true).ToArray();
        }

        // Transit Metadata: the transit type picked in its dropdown is the type written out.
        [Fact]
        public void DropdownPickIsTheComponentsValue()
        {
            var component = new TransitMetadataComponent();
            var dropdown = (GH_DropdownParam)component.Params.Input[0];
            dropdown.ToggleItem("tram");
            ((global::Grasshopper.Kernel.Parameters.Param_Integer)component.Params.Input[1]).SetPersistentData(7);

            var meta = (Metadata)((GH_Metadata)Solve(component, 0).Single()).Value;

            Assert.Equal("tram", meta[Key.PRISARIX_TRANSIT_TYPE]);
        }

        // The "all" option and the single options exclude each other, so the filters never get
        // "all" together with a narrower pick.
        [Fact]
        public void AllOptionAndSingleOptionsExcludeEachOther()
        {
            var all = Key.TimeOfDayOptions.Last();
            var param = new TimeOfDayParam(null, all, true);

            param.ToggleItem(Key.TimeOfDayOptions[0]);
            param.ToggleItem(Key.TimeOfDayOptions[1]);
            Assert.Equal(new[] { Key.TimeOfDayOptions[0], Key.TimeOfDayOptions[1] }, param.SelectedItems);

            param.ToggleItem(all);
            Assert.Equal(new[] { all }, param.SelectedItems);
        }

        // Street Metadata: switching the walking toggle off writes "no" for foot access.
        [Fact]
        public void ToggleOffRevokesStreetPermission()
        {
            var component = new StreetMetadataComponent();
            ((GH_ToggleParam)component.Params.Input[1]).SetToggle(false);

            var meta = (Metadata)((GH_Metadata)Solve(component, 0).Single()).Value;

            Assert.Equal(Key.META_DEFAULT_VALUE_NO, meta[Key.META_KEY_FOOT]);
        }

        // A saved definition keeps the dropdown's picks: written and read back, the picks are the
        // same and a further pick builds on them.
        [Fact]
        public void DropdownPicksSurviveSavingAndLoading()
        {
            var all = Key.TimeOfDayOptions.Last();
            var saved = new TimeOfDayParam(null, all, true);
            saved.ToggleItem(Key.TimeOfDayOptions[1]);
            var chunk = new GH_IO.Serialization.GH_LooseChunk("param");
            saved.Write(chunk);

            var loaded = new TimeOfDayParam(null, all, true);
            loaded.Read(chunk);
            loaded.ToggleItem(Key.TimeOfDayOptions[2]);

            Assert.Equal(new[] { Key.TimeOfDayOptions[1], Key.TimeOfDayOptions[2] }, loaded.SelectedItems);
        }
    }
}
