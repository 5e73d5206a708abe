/*
 * Shapes that the ticketing API's JSON responses are read into: the list of digital ticket orders,
 * a user or list of users with the partner site and parent group site, the minimum app version,
 * and the result of an access-code check.
 */
using System.Collections.Generic;

namespace DorvoTia.Wallet.Models.Api.Ticketing.Responses
{
    public class GetDigitalBarcodeTicketsResponse
    {
        /// <summary>
        /// Each Item is one order and carries its own tickets.
        /// </summary>
        public List<Item> Items { get; set; }
    }

    public class GetUsersResponse
    {
        public List<GetUserResponse> Items { get; set; }
    }

    public class GetUserResponse
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public PartnerSite PartnerSite { get; set; }
        public PartnerSite ParentGroupPartnerSite { get; set; }
    }

    public class PartnerSite
    {
        public string Name { get; set; }
        public string Hostname { get; set; }
    }

    public class GetMinimumVersionResponse
    {
        public int MinVersion { get; set; }
    }

    public class ValidateAccessCodeResponse
    {
        public bool AccessCodeIsValid { get; set; }
    }
}
