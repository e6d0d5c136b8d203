/*
 * Talks to an account server over JSON HTTP and keeps the returned access token in a small binary
 * file under the user's profile folder. Login, registration and the password reset steps post
 * through one shared client. The reset steps are: request a code, verify it to get a reset token,
 * then send the new password. A failed call turns the server's error body into an exception
 * message through ExtractErrorMessage. LoginAsync only returns a TokenRecord, while
 * GetWalletBalanceAsync reads the token back with TryLoadToken, so a record has to go through
 * SaveToken before a balance can be fetched. Expiry comes from the server's expires_at field or
 * else the JWT exp claim, and IsExpired compares it with the current UTC time.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Prisarix.UserAuth
{
    public static class PrisarixAuth
    {
        /// <summary>
        /// Written as the first four bytes by SaveToken; TryLoadToken rejects any file whose first
        /// Int32 differs.
        /// </summary>
        private const int Magic = 0x55_52_42_54; // "URBT"
        private const int Version = 1;

        /// <summary>
        /// Recomputed on every access from the current user's profile folder, so it follows
        /// whatever profile the process runs under.
        /// </summary>
        public static string TokenFolderPath
        {
            get
            {
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".prisarix");
            }
        }

        /// <summary>
        /// Single fixed file name: SaveToken overwrites it, so only one token record is ever kept
        /// per profile.
        /// </summary>
        public static string TokenFilePath => Path.Combine(TokenFolderPath, "token.bin");

        /// <summary>
        /// The account server's address; the PRISARIX_ACCOUNT_SERVER environment variable points it
        /// at another server. The shared client reads it once, when it is created.
        /// </summary>
        public static string AccountServer =>
            Environment.GetEnvironmentVariable("PRISARIX_ACCOUNT_SERVER") ?? "https://api.prisarix.example/";

        /// <summary>
        /// Created once with the class, so its BaseAddress is fixed from AccountServer at that
        /// moment. Relative paths like "login" resolve against it by URI rules, so a base with a
        /// path but no trailing slash would lose its last segment.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient
        {
            BaseAddress = new Uri(AccountServer),
            Timeout = TimeSpan.FromSeconds(20)
        };

        /// <summary>
        /// The returned record is not persisted here; a caller must pass it to SaveToken for
        /// TryLoadToken and GetWalletBalanceAsync to see it.
        /// </summary>
        public static async Task<TokenRecord> LoginAsync(string userName, string password)
        {
            // IMPORTANT: Backend expects camelCase ("username", "password") even if C# is PascalCase.

            var payload = new
            {
                username = userName,
                password = password
            };

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload);
            var resp = await _http.PostAsync("login", new StringContent(json, Encoding.UTF8, "application/json"))
                .ConfigureAwait(false);

            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            // A 401 always gets the fixed credentials message. Any other failure status uses
            // whatever ExtractErrorMessage pulls from the body.
            if (!resp.IsSuccessStatusCode)
            {
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new Exception("Wrong username or password.");
                }

                // Show the message from the server
                string friendlyError = ExtractErrorMessage(body);
                throw new Exception("\n" + friendlyError);
            }

            // ParseTokenResponse throws if no expiry can be found. UserName is taken from the
            // argument, not from the token's claims.
            var record = ParseTokenResponse(body);
            record.UserName = userName;
            return record;
        }


        // Helper to parse the C# ASP.NET Core error format
        private static string ExtractErrorMessage(string jsonBody)
        {
            // Checks run in a fixed order and the first match wins: Unauthorized.errors, then
            // top-level errors, message, error_description, and finally error.
            if (string.IsNullOrWhiteSpace(jsonBody)) return "Unknown error.";
            try
            {
                // Any JSON shape the dynamic accesses below cannot handle throws and lands in the
                // catch, which falls back to the raw body.
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(jsonBody);
                if (obj == null) return jsonBody;

                // Errors wrapped in an "Unauthorized" object with an "errors" list
                if (obj.Unauthorized != null && obj.Unauthorized.errors != null)
                {
                    // Entries without a non-blank errorMessage are skipped. If none has one, the
                    // checks continue with the top-level lists.
                    foreach (var error in obj.Unauthorized.errors)
                    {
                        // We just take the first error message we find
                        string valStr = (string)error.errorMessage;
                        if (!string.IsNullOrWhiteSpace(valStr)) return valStr;
                    }
                }

                // Check for a top-level "errors" list
                if (obj.errors != null)
                {
                    var errors = obj.errors;
                    if (errors.Count > 0)
                    {
                        var first = errors[0];
                        // A top-level errors array may hold plain strings or objects with
                        // errorMessage; only the first element is looked at.
                        if (first.Type == Newtonsoft.Json.Linq.JTokenType.String) return (string)first;
                        if (first.errorMessage != null) return (string)first.errorMessage;
                    }
                }

                // Fallback: Check for "message"
                if (obj.message != null)
                {
                    return (string)obj.message;
                }

                // Fallback: Check for "error_description" (OAuth format)
                if (obj.error_description != null)
                {
                    return (string)obj.error_description;
                }

                // Fallback: Check for simple "error" key
                if (obj.error != null)
                {
                    return (string)obj.error;
                }

                // A short body is shown as is; a body of 200 characters or more is replaced, so a
                // 150-character body is returned whole.
                return jsonBody.Length < 200 ? jsonBody : "Server returned an error.";
            }
            catch
            {
                return jsonBody.Length < 200 ? jsonBody : "Server returned an error (parsing failed).";
            }
        }

        /// <summary>
        /// A non-success status throws, so every RegistrationResult this method returns has Success
        /// set to true.
        /// </summary>
        public static async Task<RegistrationResult> RegisterAsync(
            string userName,
            string password,
            string firstName,
            string lastName,
            string affiliation,
            string intendedUse,
            string community = "Prisarix")
        {
            // Accept: username, password, firstname, lastname, affiliation, intendedUse, community
            var payload = new
            {
                username = userName,
                password = password,
                firstname = firstName,
                lastname = lastName,
                community = community,
                affiliation = affiliation,
                intendedUse = intendedUse
            };

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload);
            var resp = await _http.PostAsync("register", new StringContent(json, Encoding.UTF8, "application/json"))
                .ConfigureAwait(false);

            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Success path (likely HTTP 201)
            if (resp.IsSuccessStatusCode)
            {
                // If server returns plain text like "User successfully created." handle it
                string msg = string.IsNullOrWhiteSpace(body) ? "User successfully created. Please check your email inbox for verification." : body.Trim();
                return new RegistrationResult
                {
                    Success = true,
                    Message = msg
                };
            }

            // Error path: surface server’s message
            // Many ASPx endpoints return { "errors": { ... } } or plain text
            string err = string.IsNullOrWhiteSpace(body) ? resp.ReasonPhrase : body.Trim();
            // Unlike the other calls, the raw trimmed body is used here rather than
            // ExtractErrorMessage. The reason phrase is used only when the body is blank.
            throw new Exception($"Register failed ({(int)resp.StatusCode}): {err}");
        }

        // --- PASSWORD RESET HELPERS ---
        public static async Task GenerateOtpAsync(string email)
        {
            var payload = new { email = email };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload);

            // First reset step. Only success or failure matters here, because the code itself is
            // not returned to the caller.
            var resp = await _http.PostAsync("otp/generate?purpose=password-reset", new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false);

            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!resp.IsSuccessStatusCode)
            {
                string friendlyError = ExtractErrorMessage(body);
                throw new Exception("\n" + friendlyError);
            }
        }

        /// <summary>
        /// Second reset step. Returns the token field of the response, or null if the body lacks
        /// it; that value is what ResetPasswordAsync expects.
        /// </summary>
        public static async Task<string> VerifyOtpAsync(string email, string otp)
        {
            var payload = new { email = email, otp = otp };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload);

            var resp = await _http.PostAsync("otp/verify?purpose=password-reset", new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false);

            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
            {
                string friendlyError = ExtractErrorMessage(body);
                throw new Exception("\n" + friendlyError);
            }

            var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<PWTokenResponse>(body);
            return obj?.token;
        }

        private class PWTokenResponse { public string token { get; set; } }

        /// <summary>
        /// Final reset step, sent as PUT with the token from VerifyOtpAsync and the new password.
        /// </summary>
        public static async Task ResetPasswordAsync(string token, string newPassword)
        {
            var payload = new { token = token, newPassword = newPassword };

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload);
            var resp = await _http.PutAsync("password", new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false);
            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!resp.IsSuccessStatusCode)
            {
                string friendlyError = ExtractErrorMessage(body);
                throw new Exception("\n" + friendlyError);
            }
        }
        public static async Task<Dictionary<string, double>> GetWalletBalanceAsync(string userName)
        {
            // Only the saved file is consulted, with no skew, so a token expiring a moment from
            // now still passes.
            var tokenRecord = TryLoadToken();
            if (tokenRecord == null || IsExpired(tokenRecord))
            {
                throw new Exception("No valid authentication token found. Please login first.");
            }

            // If we have a username in the token, it's safer to use that name
            if (!string.IsNullOrWhiteSpace(tokenRecord.UserName))
            {
                userName = tokenRecord.UserName;
            }

            var payload = new { userName = userName };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload);

            // Uses its own short-lived client with a 5-second timeout and a Bearer header. This
            // keeps the shared client free of per-user authorization headers.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(AccountServer);
                client.Timeout = TimeSpan.FromSeconds(5);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenRecord.AccessToken);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var resp = await client.PostAsync("wallet/balance", content).ConfigureAwait(false);
                var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!resp.IsSuccessStatusCode)
                {
                    string friendlyError = ExtractErrorMessage(body);
                    // Show raw body if friendly extraction failed, to help debugging 500 errors
                    throw new Exception($"API Error ({(int)resp.StatusCode} {resp.ReasonPhrase}): {friendlyError}\nSent User: {userName}\nRaw: {body}");
                }

                // A JSON object of name-to-number pairs parses directly. Any other shape throws
                // and falls through to the list form below.
                try
                {
                    // First, try to parse as a generic Dictionary (e.g. { "Prisarix": 100.0, "USDC": 500.0 })
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, double>>(body);
                }
                catch
                {
                    // If that fails, try to parse as a List of Objects (e.g. [{"tokenType": "PRISARIX", "quantity": 100.0}])
                    var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WalletItem>>(body);
                    // Duplicate or null TokenType values make ToDictionary throw, and that
                    // exception is not caught here.
                    return list.ToDictionary(x => x.TokenType, x => x.Quantity);
                }
            }
        }

        /// <summary>
        /// Matches the list form of the balance response. Newtonsoft's default case-insensitive
        /// matching maps "tokenType" and "quantity" onto these properties.
        /// </summary>
        public class WalletItem
        {
            public string TokenType { get; set; }
            public double Quantity { get; set; }
        }





        private static TokenRecord ParseTokenResponse(string body)
        {
            // Reads "access_token"; expiry comes from "expires_at" or else the JWT 'exp' claim.
            dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(body);
            // A missing access_token yields null, which leads to default expiry below and so to
            // the exception.
            string token = (string)obj.access_token;

            // Use expires_at if the server returns it.
            string expiresAt = null;
            // Read inside try so that an expires_at value that cannot convert to string is treated
            // as absent.
            try { expiresAt = (string)obj.expires_at; } catch { }

            DateTime exp = default;
            if (!string.IsNullOrWhiteSpace(expiresAt) && DateTime.TryParse(expiresAt, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var dt))
            {
                exp = dt.ToUniversalTime();
            }
            else
            {
                // Fallback: parse JWT 'exp'
                exp = TryGetJwtExpiryUtc(token);
            }

            // The default DateTime doubles as "not found" in both branches, so any failure to get
            // an expiry ends here.
            if (exp == default) throw new Exception("Could not determine token expiry.");

            return new TokenRecord
            {
                AccessToken = token,
                ExpiresAtUtc = exp
            };
        }

        private static DateTime TryGetJwtExpiryUtc(string jwt)
        {
            // Anything without a dot cannot hold a payload segment and is reported as default,
            // meaning no expiry.
            if (string.IsNullOrWhiteSpace(jwt) || !jwt.Contains(".")) return default;

            try
            {
                var parts = jwt.Split('.');
                var payload = parts[1];
                var json = Encoding.UTF8.GetString(Base64UrlDecode(payload));
                dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(json);
                // Epoch seconds, so an exp of 90 becomes 90 seconds after the Unix epoch in UTC. A
                // missing or non-numeric exp throws and returns default.
                long expSec = (long)obj.exp; // epoch seconds
                return DateTimeOffset.FromUnixTimeSeconds(expSec).UtcDateTime;
            }
            catch
            {
                return default;
            }
        }

        private static byte[] Base64UrlDecode(string input)
        {
            string s = input.Replace('-', '+').Replace('_', '/');
            // JWT segments drop base64 padding, so it is restored from the remainder: a
            // 10-character segment (10 % 4 = 2) gets "==". A remainder of 1 gets nothing and
            // Convert.FromBase64String throws.
            switch (s.Length % 4)
            {
                case 2: s += "=="; break;
                case 3: s += "="; break;
            }
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// Layout in order: magic Int32, version Int32, expiry ticks Int64, then access token and
        /// user name as length-prefixed UTF-8 strings. FileMode.Create truncates any older file.
        /// </summary>
        public static void SaveToken(TokenRecord record)
        {
            Directory.CreateDirectory(TokenFolderPath);
            using (var fs = new FileStream(TokenFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var bw = new BinaryWriter(fs, Encoding.UTF8, leaveOpen: false))
            {
                bw.Write(Magic);
                // TryLoadToken reads the trailing UserName string only when this value is 2.
                bw.Write(2); // Version 2 includes UserName
                bw.Write(record.ExpiresAtUtc.Ticks);
                bw.Write(record.AccessToken ?? string.Empty);
                bw.Write(record.UserName ?? string.Empty);
            }
        }

        public static TokenRecord TryLoadToken()
        {
            // Any read failure, including a truncated file, returns null through the catch, just
            // as a missing file does.
            if (!File.Exists(TokenFilePath)) return null;
            try
            {
                using (var fs = new FileStream(TokenFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var br = new BinaryReader(fs, Encoding.UTF8, leaveOpen: false))
                {
                    // Same order as SaveToken; a file in any other layout (e.g. poisoned at logout)
                    // reads as no token.
                    if (br.ReadInt32() != Magic) return null;
                    int version = br.ReadInt32();
                    // Version 1 files end after the access token, so their UserName stays null.
                    if (version != 1 && version != 2) return null;
                    var record = new TokenRecord
                    {
                        ExpiresAtUtc = new DateTime(br.ReadInt64(), DateTimeKind.Utc),
                        AccessToken = br.ReadString()
                    };
                    if (version == 2) record.UserName = br.ReadString();
                    return record;
                }
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Callers must pass a non-null record. With a 30-second skew, a token expiring at 12:00:00
        /// counts as expired from 11:59:30 on, since 11:59:30 &lt;= now.
        /// </summary>
        public static bool IsExpired(TokenRecord record, TimeSpan? skew = null)
        {
            return record.ExpiresAtUtc - (skew ?? TimeSpan.Zero) <= DateTime.UtcNow;
        }

        /// <summary>
        /// Fewer than two dot-separated parts gives "Unknown". Any exception, including a null
        /// token or bad base64, gives "User".
        /// </summary>
        public static string GetUserNameFromToken(string token)
        {
            try
            {
                // JWT is 3 parts separated by dots: Header.Payload.Signature
                var parts = token.Split('.');
                if (parts.Length < 2) return "Unknown";

                // The middle part contains the user info
                var payload = parts[1];

                // Convert Base64 chars to Bytes
                var bytes = Base64UrlDecode(payload);
                string json = Encoding.UTF8.GetString(bytes);

                // Use Newtonsoft to read the JSON directly (Dynamic is easier for this)
                dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(json);

                // Try to find username claim (Keycloak usually puts it in 'unique_name')
                string username = data?.unique_name;
                // The claims are tried in a fixed order, and the first non-blank one wins:
                // unique_name, email, sub, preferred_username, then name.
                if (!string.IsNullOrWhiteSpace(username)) return username;

                // Fallback to email if username is missing
                string email = data?.email;
                if (!string.IsNullOrWhiteSpace(email)) return email;

                // Fallback to sub
                string sub = data?.sub;
                if (!string.IsNullOrWhiteSpace(sub)) return sub;

                // Fallback to preferred_username
                string pref = data?.preferred_username;
                if (!string.IsNullOrWhiteSpace(pref)) return pref;

                // Fallback to name
                string name = data?.name;
                if (!string.IsNullOrWhiteSpace(name)) return name;

                // Schema URIs
                var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (dict.TryGetValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", out var claimName))
                    return claimName?.ToString();

                if (dict.TryGetValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", out var claimEmail))
                    return claimEmail?.ToString();

                // Reached when none of the checked claims is present.
                return "User";
            }
            catch
            {
                return "User";
            }



        }


    }
}
