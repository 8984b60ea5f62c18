using Torrora.Media.Music;

namespace Torrora.Media.Sync.SyncControllers
{
    /// <summary>
    /// Selects tracks for autofill sync. Has the API so that a user could hand-code alternate criteria, but
    /// default is 'works for most people'. This uses pseudo-random generation with a series of biases added
    /// to a 'probability value' that needs to hit a threshold before a track is selected - the highest it can
    /// get is 100 for a 100% chance of being transferred.
    /// </summary>
    internal sealed class TrackChooser : IAutofillChooser<IMusicTrack>
    {
        private const int DefaultProbability = 50;
        private const int LargeFilePenalty = 10;
        private const int LargeFileThreshold = 12582912;
        private const int LongSongPenalty = 20;
        private const int LongSongThreshold = 420;
        private const int VeryLongSongPenalty = 50;
        private const int VeryLongSongThreshold = 720;
        private const int MaxProbability = 100;
        private const int MostPlayedBonus = 30;
        private const int ShortSongPenalty = 30;
        private const int ShortSongThreshold = 120;
        private const int VeryShortSongPenalty = 60;
        private const int VeryShortSongThreshold = 60;
        private readonly System.Random _generator = new System.Random();
        private int _totalPlayCount;
        private int _totalTracks;

        void IAutofillChooser<IMusicTrack>.Initialize(System.Collections.Generic.ICollection<IMusicTrack> autofillCandidateList)
        {
            // Candidate count and the play-count sum are cached here and used as the baseline for
            // every later IsAcceptable call, so this must run before any track is judged.
            _totalTracks = autofillCandidateList.Count;
            _totalPlayCount = 0;
            foreach (IMusicTrack track in autofillCandidateList)
                _totalPlayCount += track.PlayCount;
        }

        bool IAutofillChooser<IMusicTrack>.IsAcceptable(IMusicTrack track)
        {
            int probability = GetSelectionProbability(track);
            // Next(100) yields 0..99, so a probability of 100 or more always passes and 0 or below
            // never does. Example: a rating of 80 with the most-played bonus gives 110, which is
            // certain.
            int seed = _generator.Next(MaxProbability);
            return seed < probability;
        }

        /// <summary>
        /// Returns an unclamped score that can go well below zero or above 100. Only its comparison
        /// against a 0..99 roll matters, so large penalties act as an outright exclusion.
        /// </summary>
        private int GetSelectionProbability(IMusicTrack track)
        {
            int probability;
            if (track.Rating == 0)
            {
                // no rating at all
                probability = DefaultProbability;
            }
            else
                probability = track.Rating;

            // check for non-music and disable autofill
            if (track.Genre.Equals("Spoken Word")
                || track.Genre.Equals("Audiobooks")
                || track.Genre.Equals("Podcast")
                || track.Genre.Equals("Sound Effects")
                || track.Genre.Equals("Books & Spoken"))
            {
                // Subtracting the full 100 means that even a top rating plus the play bonus (at
                // most 130) cannot reliably get through. Such tracks are effectively never picked.
                probability -= MaxProbability;
            }

            // bias toward the 'most played'
            if (_totalPlayCount > _totalTracks)
            {
                // bogus playlists produce playcounts > 0 for all tracks, so we'll rely on the
                // delta to be safe (in case playcount is 1 for all)
                if (track.PlayCount > ((_totalPlayCount / _totalTracks) + 1))
                {
                    probability += MostPlayedBonus;
                }
            }
            else
            {
                // When total plays do not exceed the track count, the average is meaningless, so a
                // fixed floor of three plays is used instead.
                if (track.PlayCount > 2)
                    probability += MostPlayedBonus;
            }

            // handle bias for super-long songs or super-short songs
            if (track.LengthInSecs > VeryLongSongThreshold)
            {
                probability -= VeryLongSongPenalty;
            }
            else if (track.LengthInSecs > LongSongThreshold)
            {
                probability -= LongSongPenalty;
            }
            else if (track.LengthInSecs < VeryShortSongThreshold)
            {
                probability -= VeryShortSongPenalty;
            }
            else if (track.LengthInSecs < ShortSongThreshold)
            {
                probability -= ShortSongPenalty;
            }

            // handle bias for large files being slower to sync over
            long? size = track.EstimatedSizeInBytes;
            // An unknown size leaves the score unchanged. Only a known size can add the large-file
            // penalty or the zero-size exclusion.
            if (size != null)
            {
                long trackSize = track.EstimatedSizeInBytes.Value;
                // The threshold is 12 × 1024 × 1024 bytes, i.e. 12 MiB.
                if (trackSize > LargeFileThreshold)
                {
                    probability -= LargeFilePenalty;
                }
                else if (trackSize == 0)
                {
                    // nothing filling up the space
                    probability -= MaxProbability;
                }
            }

            return probability;
        }
    }
}
