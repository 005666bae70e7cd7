/*
 * Puts browser and CSV imports behind one interface; both return import items in a Result, and the
 * CSV call takes a file path.
 */
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.Import;

namespace ObroRia.Services.Interfaces
{
    public interface IImportService
    {
        Result<List<ImportItem>> BrowserImport();

        Result<List<ImportItem>> ImportCsv(string pathToCsv);
    }
}
