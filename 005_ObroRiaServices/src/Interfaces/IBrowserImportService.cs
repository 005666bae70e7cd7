/*
 * One browser import source, with a name string and an Import call that returns the parsed items
 * inside a Result.
 */
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.Import;

namespace ObroRia.Services.Interfaces
{
    public interface IBrowserImportService
    {
        string BrowserName { get; }

        Result<List<ImportItem>> Import();
    }
}
