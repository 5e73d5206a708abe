/*
 * Signs the user in against the identity server and reads user data from the ticketing API,
 * keeping the results in the app's properties through IPropertiesService. Sign-in exchanges the
 * authorization code for tokens and stores them. It then reads the userinfo endpoint and the
 * ticketing API's current user with the new access token, stores both and registers the push token
 * under that user's id. StoreTokens is shared by sign-in and refresh, so the access token, its
 * expiry and the refresh token are written together. RemoveUserData deletes every key written
 * here, along with others such as the cached orders and the selected item.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;
using DorvoTia.Wallet.Infrastructure;
using DorvoTia.Wallet.Models.Api.Authentication;
using DorvoTia.Wallet.Models.Api.Ticketing.Responses;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;
using Xamarin.Forms;

namespace DorvoTia.Wallet.Services
{
    public class UserService : BaseService, IUserService
    {
        /// <summary>
        /// Resolved once in the constructor, so IPropertiesService must be registered with
        /// DependencyService before a UserService is created.
        /// </summary>
        IPropertiesService _propertiesService;

        public UserService()
        {
            _propertiesService = DependencyService.Resolve<IPropertiesService>();
        }

        /// <summary>
        /// Stores the tokens, the user's e-mail and name and the current user; null when any step
        /// fails.
        /// </summary>
        public async Task<object> ExchangeCodeForAccessToken(AuthorizeResponse response)
        {
            // Every failure, including thrown HTTP, JSON or storage exceptions, ends as null, so
            // callers cannot tell which step failed.
            try
            {
                using (var client = new HttpClient())
                {
                    // The code verifier must be the one whose challenge went into the authorize
                    // request, so TempData.LastCodeVerifier has to be set before this call.
                    var tokenResponse = await client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
                    {
                        Address = Constants.AccessTokenUrl,
                        ClientId = Constants.AuthClientId,
                        ClientSecret = Constants.AuthClientSecret,
                        Code = response.Code,
                        RedirectUri = Constants.AuthRedirectUrl,
                        CodeVerifier = TempData.LastCodeVerifier
                    });
                    if (tokenResponse.IsError)
                    {
                        return null;
                    }

                    // Tokens are stored before the later calls because GetCurrentUser reads the
                    // access token from properties. If a later step fails, they stay stored even
                    // though null is returned.
                    StoreTokens(tokenResponse);

                    var userInfoResponse = await client.GetUserInfoAsync(new UserInfoRequest
                    {
                        Address = Constants.UserInfoUrl,
                        Token = tokenResponse.AccessToken
                    });
                    if (userInfoResponse.IsError)
                    {
                        return null;
                    }

                    // The raw JSON body is deserialized into UserInfo, so only its sub, email and
                    // name fields are kept.
                    var userInfo = JsonConvert.DeserializeObject<UserInfo>(userInfoResponse.Raw);
                    _propertiesService.Store(userInfo.Email, UserDataKeys.UserEmail);
                    _propertiesService.Store(userInfo.Name, UserDataKeys.UserName);

                    var currentUser = await GetCurrentUser();
                    if (currentUser == null)
                    {
                        return null;
                    }

                    _propertiesService.Store(currentUser, UserDataKeys.CurrentUser);
                    // DependencyService.Get gives null when no notification service is registered,
                    // and the push is then skipped.
                    DependencyService.Get<INotificationService>()?.PushToken(currentUser.Id);

                    // Returned as object; a caller needs a cast to TokenResponse to read it.
                    return tokenResponse;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike sign-in, exceptions are not caught here. An error response is returned as it is,
        /// with nothing stored, so callers must check IsError.
        /// </summary>
        public async Task<TokenResponse> RefreshAccessToken(string refreshToken)
        {
            using (var client = new HttpClient())
            {
                var tokenResponse = await client.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = Constants.AccessTokenUrl,
                    ClientId = Constants.AuthClientId,
                    ClientSecret = Constants.AuthClientSecret,
                    RefreshToken = refreshToken
                });
                if (!tokenResponse.IsError)
                {
                    StoreTokens(tokenResponse);
                }

                return tokenResponse;
            }
        }

        public void RemoveUserData()
        {
            foreach (var key in new[] { UserDataKeys.AccessToken, UserDataKeys.AccessTokenExpires, UserDataKeys.RefreshToken,
                UserDataKeys.RefreshTokenExpires, UserDataKeys.UserEmail, UserDataKeys.UserName, UserDataKeys.CurrentUser,
                UserDataKeys.Orders, UserDataKeys.UserOrders, UserDataKeys.SelectedItem })
            {
                _propertiesService.Remove(key);
            }
        }

        public async Task<GetUserResponse> GetCurrentUser()
        {
            // The refresh token is read once, before the request, so the refresh step always sends
            // the token that was stored when GetCurrentUser was called.
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);

            // DoRequest gets the request, a step that refreshes the access token, and 3.
            return await DoRequest<GetUserResponse>(async () =>
            {
                using (var client = new WebClient())
                {
                    // The access token is read each time the request runs, so a token stored by
                    // the refresh step is used on the next run.
                    client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + _propertiesService.Get<string>(UserDataKeys.AccessToken));
                    // WebClient throws a WebException for a non-success status such as 401.
                    var response = await client.DownloadStringTaskAsync(Constants.SeeTicketingApiBaseUrl + "/v1/user");
                    return JsonConvert.DeserializeObject<GetUserResponse>(response);
                }
            }, async () =>
            {
                await RefreshAccessToken(refreshToken);
            }, 3);
        }

        /// <summary>
        /// An unreachable server gives MinVersion 0, so the version gate passes.
        /// </summary>
        public async Task<GetMinimumVersionResponse> GetMinVersion()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Sent without an authorization header, so this works before sign-in.
                    var response = await client.DownloadStringTaskAsync(Constants.SeeTicketingApiBaseUrl + "/v1/digitalwallet/minimumversion");
                    return JsonConvert.DeserializeObject<GetMinimumVersionResponse>(response);
                }
            }
            catch (WebException)
            {
                // Only WebException is caught; a malformed body still throws from JsonConvert to
                // the caller.
                return new GetMinimumVersionResponse();
            }
        }

        void StoreTokens(TokenResponse tokenResponse)
        {
            _propertiesService.Store(tokenResponse.AccessToken, UserDataKeys.AccessToken);
            // ExpiresIn counts seconds from now: 3600 stores the UTC instant one hour ahead as an
            // ISO 8601 round-trip string ending in Z.
            _propertiesService.Store(DateTime.UtcNow.AddSeconds(tokenResponse.ExpiresIn).ToString("o"), UserDataKeys.AccessTokenExpires);
            _propertiesService.Store(tokenResponse.RefreshToken, UserDataKeys.RefreshToken);
        }
    }
}
