/*
 * Ticket order model read from the ticketing API. An order holds its customer, venue and order
 * items; each item has a price with its performance and its tickets. The computed properties take
 * the performance from the first order item only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorvoTia.Wallet.Models
{
    /// <summary>
    /// One digital ticket order as the ticketing API returns it.
    /// </summary>
    public class Item
    {
        public long OrderId { get; set; }
        public bool IsLocked { get; set; }
        public bool CanBeUnlocked { get; set; }
        public bool RequiresAccessCode { get; set; }
        public string LockedMessage { get; set; }
        public Customer Customer { get; set; }
        public Venue Venue { get; set; }
        public List<OrderItem> OrderItems { get; set; }

        /// <summary>
        /// Null when OrderItems is null or empty, or when any link in the chain is null.
        /// </summary>
        public string PerformanceName => OrderItems?.FirstOrDefault()?.Price?.Performance?.Name;
        /// <summary>
        /// A non-null TextDate wins, even when it is empty. Otherwise DoorsOpen is formatted as a
        /// two-digit day, abbreviated month name and four-digit year in the current culture. If
        /// there is no performance, the result is null.
        /// </summary>
        public string Date => OrderItems?.FirstOrDefault()?.Price?.Performance?.TextDate ?? OrderItems?.FirstOrDefault()?.Price?.Performance?.DoorsOpen.ToString("dd MMM yyyy");
        /// <summary>
        /// Just mirrors IsLocked.
        /// </summary>
        public bool ShowLocked => IsLocked;
    }

    public class OrderItem
    {
        public Price Price { get; set; }
        public List<Ticket> Tickets { get; set; }
    }

    public class Price
    {
        public string Name { get; set; }
        public Performance Performance { get; set; }
    }

    public class Performance
    {
        public string Name { get; set; }
        public string TextDate { get; set; }
        public DateTime DoorsOpen { get; set; }
        public string AgeRestrictionText { get; set; }
        public bool AllowDigitalTicketSharing { get; set; }
    }

    public class Customer
    {
        public string Forename { get; set; }
        public string Surname { get; set; }
    }

    public class Venue
    {
        public string Name { get; set; }
        public Address Address { get; set; }
    }

    public class Address
    {
        public string Town { get; set; }
    }
}
