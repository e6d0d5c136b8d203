/*
 * Builds a single Traveler from six integer inputs (age, household size, child flag, education,
 * vehicle count and job index) and outputs it through AgentParam. Each value is read by position
 * into a local that starts at 0, so an input that yields no data leaves 0 in the matching Traveler
 * property.
 */
using Grasshopper.Kernel;
using System;
using Grasshopper.Kernel.Parameters;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;
namespace Prisarix.Grasshopper
{
    public class CreateAgentComponent : GH_BeautifulComponent
    {
        public CreateAgentComponent()
          : base(Key.CREATE_AGENT, Key.CREATE_AGENT, Key.CREATE_AGENT, PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        {
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }
        protected override void RegisterInputParams(
            GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter(Key.AGE2, Key.AGE2, Key.AGE2, GH_ParamAccess.item);
            // Name and nickname here are literal strings and the description is a Key constant;
            // SolveInstance reads inputs by index, so only their order matters to it.
            pManager.AddIntegerParameter("Household_Size", "Household_Size", Key.HOUSEHOLD_SIZE, GH_ParamAccess.item);
            // Input 2 reaches Traveler.HaveChild through the local childcount, passed through
            // unchanged.
            pManager.AddIntegerParameter("Have_Child", Key.HAVE_CHILD, Key.HAVE_CHILD, GH_ParamAccess.item);
            pManager.AddIntegerParameter("Education", "Education", Key.EDUCATION, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Key.VEHICLE_COUNT, Key.VEHICLE_COUNT, Key.VEHICLE_COUNT, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Key.JOB_INDEX, Key.JOB_INDEX, Key.JOB_INDEX, GH_ParamAccess.item);
           
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // AgentParam is the same parameter type that CreatePopulationComponent takes as a list
            // input.
            pManager.AddParameter(new AgentParam());

        }

        // This is the method that actually does the work.
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
            var age = 0;
            DA.GetData<int>(0, ref age);
            int householdsize = 0;
            DA.GetData<int>(1, ref householdsize);
            int childcount = 0;
            DA.GetData<int>(2, ref childcount);
            var education = 0;
            DA.GetData<int>(3, ref education);
            var vehiclecount = 0;
            DA.GetData<int>(4, ref vehiclecount);
            var jobindex = 0;
            DA.GetData<int>(5, ref jobindex);


            var newAgent = new Traveler();
            newAgent.Age = age;
            newAgent.HouseholdSize = householdsize;
            newAgent.HaveChild = childcount;
            newAgent.Education = education;
            newAgent.VehicleCount = vehiclecount;
            // The job index input becomes OccupationIndex, the property CreatePopulationComponent
            // passes on as the occupation feature.
            newAgent.OccupationIndex = jobindex;
            // One agent is produced per solve; Grasshopper repeats the solve for each item when
            // lists are wired to these item inputs.
            DA.SetData(0, newAgent);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("2042260D-F837-4253-B406-F422AE58517D"); }
        }
    }
}
