/*
 * Holds one ticket's display data and works out what the ticket view should show. The stored
 * properties come from the order data, and the computed ones combine them. ShowSharing holds only
 * for tickets that allow sharing and are not shared, resold or received. ShowRevoke follows the
 * nullable Revocable flag, ShowTicket holds while the ticket has not been shared out, and
 * TicketMessage depends on State and the share parties.
 */
namespace DorvoTia.Wallet.ViewModels
{
    public class TicketViewModel
    {
        public string BarcodeId { get; set; }
        public string Barcode { get; set; }
        public string TicketDescription { get; set; }
        public string TicketNumberDisplay { get; set; }
        public int TicketNumber { get; set; }
        public int NumberOfTickets { get; set; }
        public bool HasSeats { get; set; }
        public string SeatBlock { get; set; }
        public string SeatRow { get; set; }
        public string SeatNumber { get; set; }
        public bool HasBeenShared { get; set; }
        /// <summary>
        /// A ticket counts as received whenever SharedFrom is not null, even when it is an empty
        /// string.
        /// </summary>
        public bool IsReceivedShare => SharedFrom != null;
        public bool AllowDigitalTicketSharing { get; set; }
        public bool IsResale { get; set; }
        public bool ShowSharing
        {
            get
            {
                // For example, a ticket that allows sharing, is not shared and is not resale, but
                // has SharedFrom set, gives false, so received tickets cannot be shared on.
                return AllowDigitalTicketSharing && !HasBeenShared && !IsResale && SharedFrom == null;
            }
        }
        public bool ShowRevoke
        {
            get
            {
                // A null Revocable hides the revoke action the same way false does.
                if(!Revocable.HasValue)
                {
                    return false;
                }
                return Revocable.Value;
            }
        }
        public bool ShowTicket
        {
            get
            {
                return !HasBeenShared;
            }
        }
        public string SharedWith { get; set; }
        public string SharedFrom { get; set; }
        public string TicketMessage
        {
            get
            {
                // SharedFrom takes priority over SharedWith: with SharedFrom A and SharedWith B,
                // an Open ticket reads "shared by A", and with only SharedWith B it reads "shared
                // with B".
                var sharedText = SharedFrom ?? SharedWith;
                var sharedType = SharedFrom != null ? "by" : "with";
                // Any State other than exactly "Resold" or "Open", null included, gives an empty
                // message, since the string match is case-sensitive.
                switch(State)
                {
                    case "Resold":
                        return "This ticket has been resold";
                    case "Open":
                        return $"This ticket has been shared {sharedType} {sharedText}";

                    default:
                        break;
                }

                return "";
            }
        }
        public bool? Revocable { get; set; }

        public string State { get; set; }
    }
}
