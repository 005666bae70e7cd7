/*
 * Internal contract for types that turn themselves into a string-keyed dictionary for
 * browser-extension output.
 */
using System.Collections.Generic;

namespace ObroRia.Models
{
    interface IBrowserExtensionable
    {
        Dictionary<string, object> ToBrowserExtension();
    }
}
