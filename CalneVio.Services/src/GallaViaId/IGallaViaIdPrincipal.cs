namespace CalneVio.Services.GallaViaId
{
    /// <summary>
    /// Identity of the signed-in user, as exposed by IGallaViaIdService.CurrentPrincipal.
    /// </summary>
    public interface IGallaViaIdPrincipal
    {
        string EmailAddress { get; }
        string EcoIdHash { get; }
        string FullName { get; }
        string FirstName { get; }
        string LastName { get;}
    }
}
