using System.Runtime.CompilerServices;
using Xunit;

namespace Prisarix.Tests
{
    internal static class DataServerSetup
    {
        internal static DataServer.Program Server;

        // Every outside data request of the tests goes to the stand-in on this machine.
        [ModuleInitializer]
        internal static void StartDataServer()
        {
            Server = new DataServer.Program();
            System.Environment.SetEnvironmentVariable("PRISARIX_DATA_SERVER", Server.Address);
        }
    }

    public class DataServiceTests
    {
    }
}
