/*
 * Declares the signed-in user's lifecycle: trading an authorisation response for tokens,
 * refreshing them, fetching the user and minimum version, and removing stored user data.
 */
using System.Threading.Tasks;
using IdentityModel.Client;
using DorvoTia.Wallet.Models.Api.Ticketing.Responses;

namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface IUserService
    {
        Task<object> ExchangeCodeForAccessToken(AuthorizeResponse response);
        Task<TokenResponse> RefreshAccessToken(string refreshToken);
        void RemoveUserData();
        Task<GetUserResponse> GetCurrentUser();
        Task<GetMinimumVersionResponse> GetMinVersion();
    }
}
