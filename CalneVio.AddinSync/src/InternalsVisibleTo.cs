using System.Runtime.CompilerServices;

// The tests run the add-ins through the module's own (internal) AddinManager.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
