/*
 * Sort direction; Default is an alias of Ascending, and both have value 0.
 */
namespace ObroRia.Models.Client
{
    public enum ListSortDirection
    {
        Ascending,
        Descending,
        Default = Ascending
    }
}
