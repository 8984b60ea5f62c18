using System.Runtime.CompilerServices;

// The tests publish and receive this part's internal dialog events.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
