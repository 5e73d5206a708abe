/*
 * Calls the ticketing REST API for the signed-in user. It lists digital ticket orders, shares
 * tickets and revokes shares, looks up users by email, uploads a push notification token, and
 * generates or validates access codes. Each method reads the stored refresh token once and hands a
 * WebClient operation to DoRequest from BaseService. The operation sets a bearer header from the
 * stored access token. On a protocol error, the retry action asks the user service to refresh the
 * token, and the next attempt reads the stored access token again through AddAuthHeader. Responses
 * are parsed into the response models with Json.NET.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using DorvoTia.Wallet.Infrastructure;
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Models.Api.Ticketing.Requests;
using DorvoTia.Wallet.Models.Api.Ticketing.Responses;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DorvoTia.Wallet.Services
{
    public class TicketApiService : BaseService, ITicketApiService
    {
        IPropertiesService _propertiesService;
        IUserService _userService;

        /// <summary>
        /// Both services are resolved from the Xamarin.Forms DependencyService, so they must be
        /// registered before this class is created.
        /// </summary>
        public TicketApiService()
        {
            _propertiesService = DependencyService.Resolve<IPropertiesService>();
            _userService = DependencyService.Resolve<IUserService>();
        }

        public async Task<GetDigitalBarcodeTicketsResponse> GetOrders()
        {
            // The refresh token is read once before the first attempt, and the retry lambda reuses
            // this captured value on every retry.
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);

            return await DoRequest<GetDigitalBarcodeTicketsResponse>(async () =>
            {
                var url = Constants.SeeTicketingApiBaseUrl + "/v1/user/orders/digitaltickets";
                using (var client = new WebClient())
                {
                    // A new WebClient is made for each attempt, so AddAuthHeader reads the stored
                    // access token each time and a retry uses whatever token the refresh left in
                    // storage.
                    AddAuthHeader(client);
                    var ordersResponse = await client.DownloadStringTaskAsync(new Uri(url));
                    var ordersItems = JsonConvert.DeserializeObject<GetDigitalBarcodeTicketsResponse>(ordersResponse);

                    if (ordersItems != null)
                    {
                        return ordersItems;
                    }
                }

                // This is reached when the body deserializes to null, such as an empty body or the
                // JSON literal null.
                return null;
            }, async () =>
            {
                await _userService.RefreshAccessToken(refreshToken);
            }, 3);
        }

        /// <summary>
        /// Sends the same request as GetOrders but returns only the Items list, or null when the
        /// body parses to null.
        /// </summary>
        public async Task<List<Item>> RefreshOrders()
        {            
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);

            return await DoRequest<List<Item>>(async () =>
            {
                var url = Constants.SeeTicketingApiBaseUrl + "/v1/user/orders/digitaltickets";
                using (var client = new WebClient())
                {
                    AddAuthHeader(client);
                    var ordersResponse = await client.DownloadStringTaskAsync(new Uri(url));
                    var ordersItems = JsonConvert.DeserializeObject<GetDigitalBarcodeTicketsResponse>(ordersResponse);

                    if (ordersItems != null)
                    {
                        return ordersItems.Items;
                    }
                }

                return null;
            }, async () =>
            {
                await _userService.RefreshAccessToken(refreshToken);
            }, 3);
        }

        public async Task<bool> ShareTickets(int orderId, List<string> barcodeIds, int shareUserId)
        {
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);

            return await DoRequest(async () =>
            {
                // The order id goes in the path, while the barcode ids and the target user id go
                // in the JSON body.
                var url = $"{Constants.SeeTicketingApiBaseUrl}/v1/user/orders/{orderId}/digitaltickets/shares";

                var request = new ShareDigitalBarcodeTicketsRequest
                {
                    BarcodeIds = barcodeIds,
                    ShareUserId = shareUserId
                };

                using (var client = new WebClient())
                {
                    AddAuthHeader(client);

                    var jsonData = JsonConvert.SerializeObject(request);
                    if (jsonData != null)
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json-patch+json";
                        // UploadStringTaskAsync without a method argument sends POST; an error
                        // status surfaces as a WebException, so true means the server accepted the
                        // share.
                        await client.UploadStringTaskAsync(url, jsonData);
                        return true;
                    }

                    return false;
                }
            }, async () =>
            {
                await _userService.RefreshAccessToken(refreshToken);
            }, 3);
        }

        public async Task<bool> RevokeShareTickets(int orderId, List<string> barcodeIds)
        {
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);

            return await DoRequest(async () =>
            {
                var url = $"{Constants.SeeTicketingApiBaseUrl}/v1/user/orders/{orderId}/digitaltickets/shares";

                var request = new RevokeDigitalBarcodeTicketsRequest
                {
                    BarcodeIds = barcodeIds
                };

                using (var client = new WebClient())
                {
                    AddAuthHeader(client);

                    client.Headers[HttpRequestHeader.ContentType] = "application/json-patch+json";
                    var jsonData = JsonConvert.SerializeObject(request);

                    if (jsonData != null)
                    {
                        // This UploadString call is synchronous and sends DELETE with a JSON body,
                        // so it blocks the calling thread until the server answers.
                        client.UploadString(url, "DELETE", jsonData);
                        // The order list is fetched again after the delete and its result is
                        // discarded; a WebException from it propagates into this operation, where
                        // DoRequest handles it like a failure of the revoke itself.
                        await RefreshOrders();

                        return true;
                    }
                }

                return false;
            }, async () =>
            {
                await _userService.RefreshAccessToken(refreshToken);
            }, 3);
        }

        public async Task<GetUsersResponse> GetUser(string emailAddress)
        {
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);

            return await DoRequest<GetUsersResponse>(async () =>
            {
                // The email is escaped for the query string and null becomes empty; for example,
                // a+b is sent as a%2Bb.
                var url = Constants.SeeTicketingApiBaseUrl + "/v1/users?emailAddress=" + Uri.EscapeDataString(emailAddress ?? "");
                using (var client = new WebClient())
                {
                    AddAuthHeader(client);
                    var response = await client.DownloadStringTaskAsync(url);
                    if (response != null)
                    {
                        return JsonConvert.DeserializeObject<GetUsersResponse>(response);
                    }
                }

                return null;
            }, async () =>
            {
                await _userService.RefreshAccessToken(refreshToken);
            }, 3);
        }

        /// <summary>
        /// async void, so a failed upload is dropped here rather than escaping to the caller's thread.
        /// </summary>
        public async void PushNotificationToken(UpdateNotificationTokenRequest request)
        {
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);
            // Only WebException is swallowed, which covers what DoRequest rethrows after its
            // attempts; other exceptions, such as a serialization error, still escape this async
            // void method.
            try
            {
                await DoRequest(async () =>
                {
                    var url = Constants.SeeTicketingApiBaseUrl + "/v1/user/digitalwallet/pushnotificationtokens";
                    using (var client = new WebClient())
                    {
                        AddAuthHeader(client);
                        // Headers.Add appends rather than replaces, which is harmless here because
                        // each attempt gets a fresh client.
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        var jsonData = JsonConvert.SerializeObject(request);
                        await client.UploadStringTaskAsync(url, jsonData);
                    }
                }, async () =>
                {
                    await _userService.RefreshAccessToken(refreshToken);
                }, 3);
            }
            catch (WebException)
            {
            }
        }

        public async Task<bool> GenerateAccessCode(AccessCodeRequest request)
        {
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);
            return await DoRequest(async () =>
            {
                var url = Constants.SeeTicketingApiBaseUrl + "/v1/user/digitalwallet/accesscodes";

                using (var client = new WebClient())
                {
                    AddAuthHeader(client);

                    client.Headers[HttpRequestHeader.ContentType] = "application/json+json";

                    // An OrderId of 0 counts as no order, so no request is sent and the method
                    // returns false without any network call.
                    if (request.OrderId != 0)
                    {
                        var jsonData = JsonConvert.SerializeObject(request);
                        await client.UploadStringTaskAsync(url, "POST", jsonData);
                        return true;
                    }
                }

                return false;
            }, async () =>
            {
                await _userService.RefreshAccessToken(refreshToken);
            }, 3);
        }

        public async Task<bool> ValidAccessCode(AccessCodeRequest request)
        {
            var refreshToken = _propertiesService.Get<string>(UserDataKeys.RefreshToken);
            return await DoRequest(async () =>
            {
                var url = Constants.SeeTicketingApiBaseUrl + "/v1/user/digitalwallet/accesscodes/validate";

                using (var client = new WebClient())
                {
                    AddAuthHeader(client);

                    client.Headers[HttpRequestHeader.ContentType] = "application/json+json";

                    if (request.OrderId != 0)
                    {
                        var jsonData = JsonConvert.SerializeObject(request);
                        var response = await client.UploadStringTaskAsync(url, "POST", jsonData);
                        if (response != null)
                        {
                            // The result is the server's AccessCodeIsValid flag, so a rejected
                            // code is a normal false, while an error status throws through
                            // DoRequest.
                            return JsonConvert.DeserializeObject<ValidateAccessCodeResponse>(response).AccessCodeIsValid;
                        }
                    }

                }

                return false;
            }, async () =>
            {
                await _userService.RefreshAccessToken(refreshToken);
            }, 3);
        }


        /// <summary>
        /// Reads the access token each time it is called; when none is stored, Get returns null and
        /// the header becomes "Bearer " with nothing after it.
        /// </summary>
        void AddAuthHeader(WebClient client)
        {
            var accessToken = _propertiesService.Get<string>(UserDataKeys.AccessToken);
            var reqHeader = "Bearer " + accessToken;
            client.Headers.Add(HttpRequestHeader.Authorization, reqHeader);
        }
    }
}
