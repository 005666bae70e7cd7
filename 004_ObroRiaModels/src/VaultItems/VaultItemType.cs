namespace ObroRia.Models.VaultItems
{
    /// <summary>The kind of a vault item, stored in its metadata as a string.</summary>
    public class VaultItemType
    {
        public static readonly VaultItemType LoginItem = new VaultItemType("login");
        public static readonly VaultItemType NoteItem = new VaultItemType("note");
        public static readonly VaultItemType CreditCardItem = new VaultItemType("creditcard");

        public VaultItemType(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static bool operator ==(VaultItemType a, VaultItemType b) => a?.Value == b?.Value;

        public static bool operator !=(VaultItemType a, VaultItemType b) => !(a == b);

        public override bool Equals(object obj) => obj is VaultItemType other && other.Value == Value;

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public override string ToString() => Value;
    }
}
