/*
 * Event data for an import flow step: a skip-message flag, plus either the import items or an
 * error type.
 */
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.Import;

namespace ObroRia.Services.Events
{
    public class ImportFlowEventArgs
    {
        public bool ShowSkipMessage { get; set; }

        public List<ImportItem> ImportItems { get; set; }

        public ErrorType Error { get; set; }

        /// <summary>
        /// Both other constructors chain here first; whichever of ImportItems or Error they don't
        /// set stays at its default.
        /// </summary>
        public ImportFlowEventArgs(bool showSkipMessage)
        {
            ShowSkipMessage = showSkipMessage;
        }

        public ImportFlowEventArgs(bool showSkipMessage, List<ImportItem> importItems)
            : this(showSkipMessage)
        {
            ImportItems = importItems;
        }

        public ImportFlowEventArgs(bool showSkipMessage, ErrorType error)
            : this(showSkipMessage)
        {
            Error = error;
        }
    }
}
