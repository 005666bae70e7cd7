/*
 * Contract for returning an encrypted string, wrapped in Result, for a given item UUID, plus a
 * plain dictionary form.
 */
using ObroRia.Common;
using System.Collections.Generic;

namespace ObroRia.Models
{
    public interface IEncryptable
    {
        Result<string> ToEncryptedString(string itemUuid);

        Dictionary<string, object> ToDictionary();
    }
}
