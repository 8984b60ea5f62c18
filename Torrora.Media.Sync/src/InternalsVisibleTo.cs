using System.Runtime.CompilerServices;

// The tests reach the engine's internal track chooser the way the Wi-Fi library updater uses it.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
