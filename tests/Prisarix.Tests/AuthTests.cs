using System.IO;
using System.Runtime.CompilerServices;
using AccountServer;
using Prisarix.UserAuth;
using Xunit;

namespace Prisarix.Tests
{
    internal static class AuthSetup
    {
        internal static RefusingAccountServer Server;

        // Runs before any test code, so PrisarixAuth's shared client is created pointing at the
        // stand-in on this machine, never at the real account server.
        [ModuleInitializer]
        internal static void StartAccountServer()
        {
            Server = new RefusingAccountServer();
            System.Environment.SetEnvironmentVariable("PRISARIX_ACCOUNT_SERVER", Server.Address);
        }

        // Prisarix.runsettings gives the test process a temporary HOME; this refuses to go on if
        // the token file is not under it.
        internal static string TokenFile()
        {
            Assert.StartsWith("/tmp/prisarix-tests-home/", PrisarixAuth.TokenFilePath);
            return PrisarixAuth.TokenFilePath;
        }
    }

    [Collection("token file")]
    public class AuthTests
    {
        [Fact]
        public void ExpiredTokenReadsBackExpiredWithItsUserName()
        {
            var expires = new DateTime(2024, 5, 1, 8, 30, 0, DateTimeKind.Utc);
            AuthSetup.TokenFile();
            PrisarixAuth.SaveToken(new TokenRecord { AccessToken = "a.b.c", ExpiresAtUtc = expires, UserName = "ada" });

            var token = PrisarixAuth.TryLoadToken();

            Assert.Equal("ada", token.UserName);
            Assert.Equal("a.b.c", token.AccessToken);
            Assert.Equal(expires, token.ExpiresAtUtc);
            Assert.True(PrisarixAuth.IsExpired(token));
        }

        [Fact]
        public void SkewCountsAgainstTheExpiry()
        {
            var record = new TokenRecord { ExpiresAtUtc = DateTime.UtcNow.AddMinutes(5) };
            Assert.True(PrisarixAuth.IsExpired(record, TimeSpan.FromMinutes(10)));
        }

        [Fact]
        public void MissingOrPoisonedFileReadsAsNoToken()
        {
            string path = AuthSetup.TokenFile();
            File.Delete(path);
            Assert.Null(PrisarixAuth.TryLoadToken());

            // What the License component's logout writes over the file.
            PrisarixAuth.SaveToken(new TokenRecord { AccessToken = "a.b.c", ExpiresAtUtc = new DateTime(2024, 5, 1), UserName = "ada" });
            File.WriteAllText(path, "{\"_status\":\"logged_out\",\"_ts\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
            Assert.Null(PrisarixAuth.TryLoadToken());
        }

        [Fact]
        public async Task RegistrationSurfacesTheRefusal()
        {
            var ex = await Assert.ThrowsAsync<Exception>(() => PrisarixAuth.RegisterAsync("ada", "secret", "Ada", "L", "Uni", "Research"));
            Assert.StartsWith("Register failed (401): ", ex.Message);
            Assert.Contains(RefusingAccountServer.Refusal, ex.Message);
        }

        [Fact]
        public async Task OneTimeCodeSurfacesTheRefusal()
        {
            var ex = await Assert.ThrowsAsync<Exception>(() => PrisarixAuth.GenerateOtpAsync("ada@example.org"));
            Assert.Equal("\n" + RefusingAccountServer.Refusal, ex.Message);
        }

        // The wallet asks the server only with an unexpired token, which no test writes: with an
        // expired one the call is refused before it is sent.
        [Fact]
        public async Task WalletIsRefusedWithAnExpiredToken()
        {
            AuthSetup.TokenFile();
            PrisarixAuth.SaveToken(new TokenRecord { AccessToken = "a.b.c", ExpiresAtUtc = new DateTime(2024, 5, 1), UserName = "ada" });
            var ex = await Assert.ThrowsAsync<Exception>(() => PrisarixAuth.GetWalletBalanceAsync("ada"));
            Assert.Equal("No valid authentication token found. Please login first.", ex.Message);
        }
    }
}
