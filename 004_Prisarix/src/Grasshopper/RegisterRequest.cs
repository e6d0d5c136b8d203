/*
 * Holds the fields of a user registration form as plain settable string properties, with no
 * validation of its own.
 */
namespace Prisarix.Grasshopper
{
  public class RegisterRequest
  {
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string Affiliation { get; set; }
    public string IntendedUse { get; set; }
  }
}
