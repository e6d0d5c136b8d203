using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    [Collection("token file")]
    public class AuthLicenseComponentTests
    {
        const string NoToken = "No token found. Click the button to Login/Register.";

        [Fact]
        public void LicenseWithoutATokenSaysNoTokenFound()
        {
            File.Delete(AuthSetup.TokenFile());
            var license = new LicenseComponent();
            license.CollectData();
            license.ComputeData();

            Assert.Equal(NoToken, license.Params.Output[0].VolatileData.AllData(true).Single().ToString());
            Assert.Contains(NoToken, license.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
        }
    }
}
