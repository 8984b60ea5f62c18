using System.Runtime.CompilerServices;

// The tests drive the integration settings (internal) as the manager does.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
