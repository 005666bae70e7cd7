/*
 * Reads import items from the CSV file at the given path and returns them as a list inside a
 * Result.
 */
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.Import;

namespace ObroRia.Services.Interfaces
{
    public interface ICSVImportService
    {
        Result<List<ImportItem>> ImportCsv(string pathToCsv);
    }
}
