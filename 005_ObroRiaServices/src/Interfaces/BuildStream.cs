namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Channel a build belongs to.
    /// </summary>
    public enum BuildStream
    {
        Internal,
        Beta,
        Release
    }
}
