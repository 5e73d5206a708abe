/*
 * Request bodies sent to the ticketing API: sharing digital barcode tickets with a user by id,
 * revoking shares, registering a user's notification token, and checking an order's access code.
 */
using System.Collections.Generic;

namespace DorvoTia.Wallet.Models.Api.Ticketing.Requests
{
    public class ShareDigitalBarcodeTicketsRequest
    {
        public List<string> BarcodeIds { get; set; }
        public int ShareUserId { get; set; }
    }

    public class RevokeDigitalBarcodeTicketsRequest
    {
        public List<string> BarcodeIds { get; set; }
    }

    public class UpdateNotificationTokenRequest
    {
        public int UserId { get; set; }
        public string Token { get; set; }
    }

    public class AccessCodeRequest
    {
        public int OrderId { get; set; }
        public string AccessCode { get; set; }
    }
}
