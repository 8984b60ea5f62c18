/*
 * Keeps the default music source in an IMusicSourceRegistry, and every read and write goes
 * straight to that store. Construction reads the stored source and runs
 * InitializeDefaultMusicSource, which keeps a known source or picks one from the detectors. It
 * then writes the result back, so building an instance always writes the setting once. The nested
 * MusicSourceRegistry persists the value through RegistryManagerMediaSync and asserts it is one of
 * three allowed sources on both read and write.
 */
namespace Torrora.Media.Sync
{
    #region Usings

    using System;
    using System.Collections.Generic;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Utilities;
    using Torrora.Media.Source;

    #endregion

    // This is a wrapper class that saves instead of storing
    // in intermediate form, but otherwise functions as a
    // container for user settings stored externally.

    public class MusicSourceSettings
    {
        /// <summary>
        /// The only state; nothing is cached locally, so the property reflects whatever the store
        /// currently holds.
        /// </summary>
        IMusicSourceRegistry _settings;

        public MusicSourceSettings(IDictionary<MediaSource, IDataSourceDetector> detectors)
            : this(new MusicSourceRegistry(), detectors)
        {
        }

        public MusicSourceSettings(IMusicSourceRegistry settings, IDictionary<MediaSource, IDataSourceDetector> detectors)
        {
            // init to what used to be defaults
            LogManager.FENRETOLogger.WriteToLog(
                    LogConstants.LOG_ID_UBER_DEBUG, new string[] { "Setting default media Sources..." });

            _settings = settings;
            
            MediaSource lastUsedMusicSource = _settings.DefaultMusicSource;
            MediaSource defaultMusicSource;
            
            // The out value is not used here. The effect that matters is the write to _settings at
            // the end of InitializeDefaultMusicSource.
            InitializeDefaultMusicSource(lastUsedMusicSource, detectors, out defaultMusicSource);
        }

        public MediaSource DefaultMusicSource
        {
            get
            {
                return _settings.DefaultMusicSource;
            }

            set
            {
                _settings.DefaultMusicSource = value;
            }
        }

        /// <summary>
        /// A stored source other than Unknown is kept as is. Otherwise the candidates are sources
        /// whose base is Music and whose detector reports AccessGranted, and the one with the most
        /// tracks wins. For example, with A granted with 100 tracks, B granted with 250 and C
        /// denied with 900, B is chosen. If no candidate qualifies, Unknown is stored.
        /// </summary>
        private void InitializeDefaultMusicSource(MediaSource lastUsedMusicSource, IDictionary<MediaSource, IDataSourceDetector> detectors, out MediaSource defaultMusicSource)
        {
            defaultMusicSource = MediaSource.Unknown;

            if (lastUsedMusicSource != MediaSource.Unknown)
            {
                defaultMusicSource = lastUsedMusicSource;
            }
            else
            {
                // Starting at -1 lets a granted source with zero tracks still be chosen. Because
                // the comparison is strict, a tie keeps the first source found in the dictionary's
                // enumeration order.
                long maxTracks = -1;

                foreach (KeyValuePair<MediaSource, IDataSourceDetector> pair in detectors)
                {
                    MediaSource candidate = pair.Key;

                    if (MediaSources.Base(candidate) == MediaSource.Music)
                    {
                        LibraryInfo info = pair.Value.LibraryInfo;

                        if (detectors[candidate].Status == DataSourceStatus.AccessGranted)
                        {
                            if (maxTracks < info.NumberOfTracks)
                            {
                                maxTracks = info.NumberOfTracks;

                                defaultMusicSource = candidate;
                            }
                        }
                    }
                }
            }

            _settings.DefaultMusicSource = defaultMusicSource;
        }

        /// <summary>
        /// Converts the stored integer to MediaSource on read and stores the enum's integer value
        /// on write. Both directions check through
        /// Validate.AssertIsTrue&lt;InvalidOperationException&gt; that the value is
        /// IPodMusicAllTracks, WmpMusic or Unknown.
        /// </summary>
        class MusicSourceRegistry : IMusicSourceRegistry
        {
            public MediaSource DefaultMusicSource
            {
                get
                {
                    MediaSource source = (MediaSource)Enum.ToObject(typeof(MediaSource), RegistryManagerMediaSync.GetDefaultMusicSource());

                    Validate.AssertIsTrue<InvalidOperationException>(source == MediaSource.IPodMusicAllTracks || source == MediaSource.WmpMusic || source == MediaSource.Unknown);

                    return source;
                }

                set
                {
                    MediaSource source = value;

                    Validate.AssertIsTrue<InvalidOperationException>(source == MediaSource.IPodMusicAllTracks || source == MediaSource.WmpMusic || source == MediaSource.Unknown);

                    // Parsing the enum's own name gives back the same value, so the stored number
                    // is the underlying integer of source.
                    RegistryManagerMediaSync.SetDefaultMusicSource((int)Enum.Parse(typeof(MediaSource), source.ToString()));
                }
            }
        }
    }
}
