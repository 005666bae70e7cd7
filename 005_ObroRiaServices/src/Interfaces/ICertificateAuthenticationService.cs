namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Pins the server certificates of the process's HTTPS connections; it works from its
    /// constructor on and has no members of its own.
    /// </summary>
    public interface ICertificateAuthenticationService
    {
    }
}
