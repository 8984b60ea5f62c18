using System.Runtime.CompilerServices;

// The thumbnail command line (CommandLineTranscoder) is tested directly: the exe's Main calls kernel32 first.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
