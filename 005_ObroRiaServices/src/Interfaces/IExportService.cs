/*
 * Writes the export as CSV to a TextWriter the caller supplies, and reports success or failure
 * through a Result.
 */
using System.IO;
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    public interface IExportService
    {
        Result ExportCSV(TextWriter writer);
    }
}
