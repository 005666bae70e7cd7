/*
 * Import progress counts with a derived percentage that is computed once in the constructor;
 * setting the counts later doesn't recompute it.
 */
namespace ObroRia.Services.Events
{
    public class ImportProgressChangedEventArgs
    {
        public int CompletedImports { get; set; }

        public int TotalImports { get; set; }

        public double PercentComplete { get; set; }

        public ImportProgressChangedEventArgs(int completed, int total)
        {
            CompletedImports = completed;
            TotalImports = total;

            // A zero total leaves PercentComplete at 0 instead of dividing by zero; 3 completed of
            // 4 gives 75.
            if (TotalImports != 0)
            {
                PercentComplete = (double)CompletedImports / TotalImports * 100;
            }
        }
    }
}
