/*
 * Builds a list entry for a credit card whose icon path comes from the card type. A blank type
 * becomes "other", and spaces are removed and the text lowercased, so "Store Card" gives
 * "Assets/Images/CreditCards/storecard.png". The two constructors differ only in passing
 * headerOverride on to the base.
 */
using System;
namespace ObroRia.ViewModels.DisplayModels
{
    public class DisplayCreditCardItem : DisplayVaultItem
    {
        public string FaviconFilePath { get; }
        public DisplayCreditCardItem(string name, string detail, string type) : base(name, detail)
        {
            if (string.IsNullOrWhiteSpace(type)) type = "other";
            FaviconFilePath = $"Assets/Images/CreditCards/{type.Replace(" ", "").ToLower()}.png";
        }
        public DisplayCreditCardItem(string name, string detail, string type, string headerOverride) : base(name, detail, headerOverride)
        {
            if (string.IsNullOrWhiteSpace(type)) type = "other";
            FaviconFilePath = $"Assets/Images/CreditCards/{type.Replace(" ", "").ToLower()}.png";
        }
    }
}
