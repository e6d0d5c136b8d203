using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    public class HostSolveTests
    {
        // Edit Block solved as Grasshopper would: a block wired in from a parameter, the change
        // type (population) and the number set as the inputs' own values.
        [Fact]
        public void EditBlockAddsToPopulationThroughTheSolver()
        {
            var block = new Location { Pt = new Point3f(5, 5, 0) };
            block.Polygon = new Polyline(new[] { new Point3f(0, 0, 0), new Point3f(10, 0, 0), new Point3f(10, 10, 0), new Point3f(0, 0, 0) });
            block.UrbanFeatures.TotalPopulation = 100;
            var source = new BlockParam();
            source.AddVolatileData(new GH_Path(0), 0, block);

            var component = new EditBlockComponent();
            component.Params.Input[0].AddSource(source);
            ((GH_PersistentParam<GH_String>)component.Params.Input[1]).SetPersistentData(Key.BLOCK_CHANGE_TYPE_OPTIONS[0]);
            ((Param_Number)component.Params.Input[2]).SetPersistentData(2.9);

            var doc = new GH_Document();
            doc.AddObject(source, false);
            doc.AddObject(component, false);
            doc.NewSolution(false);

            Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            var result = (GH_Block)component.Params.Output[0].VolatileData.AllData(true).Single();
            Assert.Equal(102, result.Value.UrbanFeatures.TotalPopulation);
            Assert.Equal(100, block.UrbanFeatures.TotalPopulation);
        }
    }
}
