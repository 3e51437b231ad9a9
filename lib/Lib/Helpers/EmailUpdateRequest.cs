/*
 * Carries the address to store and whether it comes from signing up.
 */
namespace Welrodex.Lib.Helpers;

/// <summary>Body of Profile/SetEmail.</summary>
public class EmailUpdateRequest
{
    public string Email { get; set; }
    public bool SignUp { get; set; }
}
