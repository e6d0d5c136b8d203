/*
 * Holds the six integer features an ONNX classifier reads, each bound to a model input name by
 * ColumnName. The constructor widens its int arguments to the long properties and copies them
 * unchanged, with no offset or range check. Callers must therefore already pass the codes the
 * model expects.
 */
using Microsoft.ML.Data;

namespace Prisarix.Core.Data
{
    public class TravelerClassificationOnnxInput
    {
        [ColumnName("r_age_imp")]
        public long Age { get; set; }
        [ColumnName("educ")]
        public long Education { get; set; }
        [ColumnName("occat")]
        public long Occupation { get; set; }
        [ColumnName("hhsize")]
        public long HouseholdMembers { get; set; }
        [ColumnName("hhvehcnt")]
        public long Vehicles { get; set; }
        [ColumnName("hhchild")]
        public long HaveChild { get; set; }

        public TravelerClassificationOnnxInput(int ageInput,
            int educInput, 
            int occatInput, 
            int hhsizeInput, 
            int hhvehcntInput, 
            int hhchildInput)
        {
            Age = ageInput;
            Education = educInput;
            Occupation = occatInput;
            HouseholdMembers = hhsizeInput;
            Vehicles = hhvehcntInput;
            HaveChild = hhchildInput;
        }
    }
}
