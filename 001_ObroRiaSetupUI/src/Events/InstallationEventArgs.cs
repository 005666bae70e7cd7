/*
 * Carries a progress update: a target percentage and a time span sent with it, both fixed at
 * construction.
 */
using System;

namespace ObroRia.Setup.UI.Events
{
    public class InstallationEventArgs : EventArgs
    {
        public int Percentage { get; private set; }
        public TimeSpan Duration { get; private set; }
        public InstallationEventArgs(int percentage, TimeSpan duration)
        {
            Percentage = percentage;
            Duration = duration;
        }
    }
}
