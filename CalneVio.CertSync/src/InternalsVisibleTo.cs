using System.Runtime.CompilerServices;

// The tests read the CertSync model (internal) as the module does.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
