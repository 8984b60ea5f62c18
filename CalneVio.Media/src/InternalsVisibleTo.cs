using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CalneVio.Tests")]
