namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Nothing gets implemented in the Empty Provider
    /// </summary>
    public class EmptyGeneralProvider : GeneralProvider
    {
      /// <summary>
      /// Takes no arguments, since the general level sits at the top of the hierarchy.
      /// </summary>
      public EmptyGeneralProvider() {}
    }
}
