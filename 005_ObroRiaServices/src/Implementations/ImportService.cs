using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.Import;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// One entry point for the CSV import and the browser imports. The browsers are read one
    /// after another; a browser that fails is left out, and only when none found anything does
    /// the browser import fail, with ImportNoResults.
    /// </summary>
    public class ImportService : IImportService
    {
        private ICSVImportService CsvImportService { get; }
        private IBrowserImportService[] BrowserImportServices { get; }

        public ImportService(IAppConfiguration appConfiguration, ICSVImportService csvImportService, IBrowserImportService chromeImportService, IBrowserImportService firefoxImportService)
        {
            CsvImportService = csvImportService;
            BrowserImportServices = new[] { chromeImportService, firefoxImportService };
        }

        public Result<List<ImportItem>> BrowserImport()
        {
            var items = new List<ImportItem>();
            foreach (var browser in BrowserImportServices)
            {
                var result = browser.Import();
                if (result.IsSuccess)
                {
                    items.AddRange(result.Value);
                }
            }

            return items.Count == 0 ? Result<List<ImportItem>>.Failure(ErrorType.ImportNoResults) : items.WrapResult();
        }

        public Result<List<ImportItem>> ImportCsv(string pathToCsv)
        {
            return CsvImportService.ImportCsv(pathToCsv);
        }
    }
}
