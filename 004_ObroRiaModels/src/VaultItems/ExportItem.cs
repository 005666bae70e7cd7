/*
 * A flat, mutable record for exporting items, with one public settable property for every field
 * any item kind may use. An item fills only its own fields and leaves the rest at their defaults:
 * null for strings and 0 for the two date longs. Trash is a string here, not a bool.
 */
namespace ObroRia.Models.VaultItems
{
    public class ExportItem
    {
        public string name { get; set; }
        public string type { get; set; }
        public long dateCreated { get; set; }
        public long dateUpdated { get; set; }
        public string notes { get; set; }
        public string trash { get; set; }
        public string website { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string hint { get; set; }
        public string cardType { get; set; }
        public string cardholder { get; set; }
        public string number { get; set; }
        public string verification { get; set; }
        public string expiryMonth { get; set; }
        public string expiryYear { get; set; }
        public string pin { get; set; }
        public string zipCode { get; set; }
    }
}
