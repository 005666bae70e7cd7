/*
 * Chooses the template for each entry of the vault list. Wrapped vault items are matched on their
 * display type: login, note or credit card. Each of these has a partial variant, used when the
 * stored item is present but its Content is null. Unknown display types get the full login
 * template, and a MenuItem in the list is shown with the add-new template.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.Controls.TemplateSelector
{
    public class VaultItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                switch (item)
                {
                    case DisplayDataItem<DisplayVaultItem, VaultItem> dataItem:
                    {
                        // A null DataItem counts as full, not partial; only a present item with
                        // null Content switches to the Partial templates.
                        bool isPartialVault = dataItem.DataItem != null && dataItem.DataItem.Content == null;

                        switch (dataItem.DisplayItem)
                        {
                            case DisplayLoginItem _:
                                if (isPartialVault)
                                {
                                    return element.FindResource("PartialLoginItemTemplate") as DataTemplate;
                                }

                                return element.FindResource("LoginItemTemplate") as DataTemplate;
                            case DisplayNoteItem _:
                                if (isPartialVault)
                                {
                                    return element.FindResource("PartialNoteItemTemplate") as DataTemplate;
                                }

                                return element.FindResource("NoteItemTemplate") as DataTemplate;
                            case DisplayCreditCardItem _:
                                if (isPartialVault)
                                {
                                    return element.FindResource("PartialCreditCardItemTemplate") as DataTemplate;
                                }

                                return element.FindResource("CreditCardItemTemplate") as DataTemplate;
                            // Unmatched display types never use a partial template, even when
                            // isPartialVault is true.
                            default:
                                return element.FindResource("LoginItemTemplate") as DataTemplate;
                        }
                    }
                    // A menu entry mixed into the list gets the add-new template regardless of its
                    // content.
                    case ObroRia.Models.MenuItem _:
                        return element.FindResource("AddNewItemDataTemplate") as DataTemplate;


                }
            }

            return null;
        }
    }
}
