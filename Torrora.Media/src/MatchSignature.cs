/*
 * Signatures decide whether two media items match: a match string wrapped in a type, so that
 * signatures of different kinds never compare equal even when their strings agree. The match
 * string's hash is computed on first use and cached, serving both GetHashCode and a quick
 * inequality test in Equals. Each subclass only forwards its string to the base constructor; its
 * class is what tells a track signature from an album, playlist, artist, genre, album-art or
 * visual-media one.
 */
namespace Torrora.Media
{
    /// <summary>
    /// Signature used to match media items. Two signatures are equal when they have the same
    /// runtime type and the same match string.
    /// </summary>
    public abstract class MatchSignature : IMatchSignature
    {
        protected MatchSignature(string matchString)
        {
            MatchString = matchString;
        }

        public string MatchString { get; private set; }

        private int? _hashcode;
        public int AsInt32
        {
            get
            {
                if (!_hashcode.HasValue)
                {
                    // Caching holds because MatchString is assigned only in the constructor; a
                    // null match string throws NullReferenceException here on first access.
                    _hashcode = MatchString.GetHashCode();
                }
                return _hashcode.Value;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Example: a TrackMatchSignature and an ArtistMatchSignature both built from "abc" are
            // unequal because their runtime types differ.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            var other = (MatchSignature)obj;
            // Hash codes are compared first as a quick check, then the match strings themselves.
            return AsInt32 == other.AsInt32 && string.Equals(MatchString, other.MatchString);
        }

        public override int GetHashCode()
        {
            return AsInt32;
        }

        public override string ToString()
        {
            return MatchString;
        }
    }

    public class VisualMediaSignature : MatchSignature
    {
        public VisualMediaSignature(string matchString) : base(matchString) {}
    }

    public class TrackMatchSignature : MatchSignature
    {
        public TrackMatchSignature(string matchString) : base(matchString) {}
    }

    public class MusicAlbumMatchSignature : MatchSignature
    {
        public MusicAlbumMatchSignature(string matchString) : base(matchString) { }
    }

    public class PlaylistMatchSignature : MatchSignature
    {
        public PlaylistMatchSignature(string matchString) : base(matchString) { }
    }

    public class ArtistMatchSignature : MatchSignature
    {
        public ArtistMatchSignature(string matchString) : base(matchString) { }
    }

    public class GenreMatchSignature : MatchSignature
    {
        public GenreMatchSignature(string matchString) : base(matchString) { }
    }

    public class AlbumArtMatchSignature : MatchSignature
    {
        public AlbumArtMatchSignature(string matchString) : base(matchString) { }
    }
}
