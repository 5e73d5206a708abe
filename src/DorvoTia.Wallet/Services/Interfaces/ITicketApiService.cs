/*
 * Declares calls to the ticketing API: fetching orders and users, sharing tickets by barcode ids
 * with another user or revoking that share, refreshing orders into items, pushing a notification
 * token, and generating or validating an access code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Models.Api.Ticketing.Requests;
using DorvoTia.Wallet.Models.Api.Ticketing.Responses;

namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface ITicketApiService
    {
        Task<GetDigitalBarcodeTicketsResponse> GetOrders();
        Task<GetUsersResponse> GetUser(string emailAddress);
        Task<bool> RevokeShareTickets(int orderId, List<string> barcodeIds);
        Task<bool> ShareTickets(int orderId, List<string> barcodeIds, int shareUserId);
        Task<List<Item>> RefreshOrders();
        /// <summary>
        /// This is the only call that is not awaitable, so callers cannot observe its completion.
        /// </summary>
        void PushNotificationToken(UpdateNotificationTokenRequest request);
        Task<bool> GenerateAccessCode(AccessCodeRequest request);
        Task<bool> ValidAccessCode(AccessCodeRequest request);
    }
}
