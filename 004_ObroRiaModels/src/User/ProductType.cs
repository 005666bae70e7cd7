/*
 * Enumerates three product types; values follow declaration order, so Free is zero.
 */
namespace ObroRia.Models.User
{
    public enum ProductType
    {
        Free,
        FreeTrial,
        ObroriaYearly
    }
}
