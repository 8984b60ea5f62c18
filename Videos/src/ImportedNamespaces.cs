// A namespace that VideoTranscoder imports but takes no type from. It is declared here so the import resolves.
namespace Torrora.Media.Interfaces.Aliases { }
