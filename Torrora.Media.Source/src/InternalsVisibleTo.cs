using System.Runtime.CompilerServices;

// The sync engine (061) and the media module (038) use this part's internal sources (ITunesDataSource,
// FsdsDataSourceDetector, ITunesXmlDataSourceChangeWatcher, NullDetector, ThumbnailCacheUtilities, Video).
[assembly: InternalsVisibleTo("Torrora.Media.Sync")]
[assembly: InternalsVisibleTo("CalneVio.Media")]
[assembly: InternalsVisibleTo("CalneVio.Tests")]
