using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Prisarix.Grasshopper;
using Xunit;

namespace Prisarix.Tests
{
    [Collection("token file")]
    public class AuthComponentTests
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

        [Fact]
        public void ProjectSettingWithoutATokenStopsWithAnError()
        {
            File.Delete(AuthSetup.TokenFile());
            var setting = new ProjectSettingComponent();
            setting.CollectData();
            setting.ComputeData();

            Assert.Contains(NoToken, setting.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(0, setting.Params.Output[0].VolatileDataCount);
        }
    }
}
