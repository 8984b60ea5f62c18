using System.Runtime.CompilerServices;

// The tests read the legacy Intellisync configuration through the organizer's own (internal) model classes.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
