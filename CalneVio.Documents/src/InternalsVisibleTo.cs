using System.Runtime.CompilerServices;

// The tests run the folder history and set the resolver the module's settings go through.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
