/*
 * Declares the Apple sign-in contract: an availability flag, a credential-state lookup by user id,
 * and a sign-in call that yields the account's id, email and name.
 */
using System.Threading.Tasks;

public enum AppleSignInCredentialState
{
    Authorized, Revoked, NotFound, Unknown
}

public interface IAppleSignInService 
{
    bool IsAvailable { get; }
    Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);

    Task<AppleAccount> SignInAsync();
}

public class AppleAccount
{
    public string UserId { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
}
