/*
 * Internal contract that gives a string value for sorting code to order items by.
 */
namespace ObroRia.Models
{
    internal interface IOrderable
    {
        string GetSortValue();
    }
}
