/*
 * Defines plain data carriers for authentication: a registration outcome with a success flag and
 * message, and an access token with its UTC expiry and user name.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using Rhino;
using Encoding = System.Text.Encoding;

namespace Prisarix.UserAuth
{
  // ---------- DTOs ----------
  public sealed class RegistrationResult
  {
    public bool Success { get; set; }
    public string Message { get; set; }
  }

  public sealed class TokenRecord
  {
    public string AccessToken { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public string UserName { get; set; }
  }
}
