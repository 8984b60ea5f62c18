using System.Runtime.CompilerServices;

// The tests run the Shell's own non-WPF classes (DevicePasswordPrompter with its prompt supplied by the test).
[assembly: InternalsVisibleTo("CalneVio.Tests")]
