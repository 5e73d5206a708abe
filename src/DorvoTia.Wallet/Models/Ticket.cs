/*
 * One ticket within an order item: its barcode, its seat with row and block, and the users it was
 * shared to or from, each with a state.
 */
using Newtonsoft.Json;

namespace DorvoTia.Wallet.Models
{
    public class Ticket
    {
        public Barcode Barcode { get; set; }
        public Seat Seat { get; set; }
        public SharedToUser SharedToUser { get; set; }
        public SharedFromUser SharedFromUser { get; set; }
    }

    public class Barcode
    {
        public string Id { get; set; }
        /// <summary>
        /// C# does not let a member take its enclosing type's name, so the JSON field "barcode" is
        /// mapped to this property.
        /// </summary>
        [JsonProperty("barcode")]
        public string BarcodeBarcode { get; set; }
    }

    public class Seat
    {
        public string Name { get; set; }
        public Row Row { get; set; }
    }

    public class Row
    {
        public string Name { get; set; }
        public Block Block { get; set; }
    }

    public class Block
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// State is "Open" or "Resold".
    /// </summary>
    public class SharedToUser
    {
        public string EmailAddress { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Nullable, so a missing or null JSON value stays distinct from false.
        /// </summary>
        public bool? Revocable { get; set; }
    }

    public class SharedFromUser
    {
        public string EmailAddress { get; set; }
        public string State { get; set; }
    }
}
