namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Channel a build belongs to.
    /// </summary>
    public enum BuildStream
    {
        Internal,
        Beta,
        Release,
        // The settings page's name for the release stream.
        Live = Release
    }
}
