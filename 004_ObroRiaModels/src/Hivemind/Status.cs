namespace ObroRia.Models.Hivemind
{
    /// <summary>How a tracked stage ended.</summary>
    public static class Status
    {
        public const string Success = "success";
        public const string Skipped = "skipped";
        public const string Back = "back";
        public const string Failure = "failure";
    }
}
