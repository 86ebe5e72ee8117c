/*
 * Contract for an asynchronous sign-in that takes OAuth client settings and yields an
 * ActiveDirectory AuthenticationResult.
 */
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using CalleRo.Domain.Entidades.Auth;

namespace CalleRo.PCL.Dependency
{
    public interface IAuthenticator
    {
        Task<AuthenticationResult> Authenticate(OAuthSettingsClient OAuthSettings);
    }
}
