using System.Runtime.CompilerServices;

// The sync engine (Torrora.Media.Sync) and the media module (CalneVio.Media) use this part's internal sources (ITunesDataSource,
// FsdsDataSourceDetector, ITunesXmlDataSourceChangeWatcher, NullDetector, ThumbnailCacheUtilities, Video).
[assembly: InternalsVisibleTo("Torrora.Media.Sync")]
[assembly: InternalsVisibleTo("CalneVio.Media")]
[assembly: InternalsVisibleTo("CalneVio.Tests")]
