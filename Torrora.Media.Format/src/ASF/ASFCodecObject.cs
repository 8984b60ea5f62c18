/*
 * Wraps the codec list object of an ASF header: a reserved GUID, the advertised count and the
 * parsed codecs. It also has a check that classifies the list as audio-only.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Torrora.Media.Format.ASF
{
    public class ASFCodecObject : ASFObject
    {
        public ASFCodecObject()
        {
            // Created empty so the reader can Add to it directly, and so CodecList is not null
            // unless a caller sets it.
            _codecList = new List<ASFCodec>();
        }

        private Guid _reserved;

        public Guid Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private int _count;

        /// <summary>
        /// Count as read from the stream. The reader loops this many times, so after a read it
        /// matches CodecList.Count unless one of them is changed later.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
        private List<ASFCodec> _codecList;

        public List<ASFCodec> CodecList
        {
            get { return _codecList; }
            set { _codecList = value; }
        }


        /// <summary>
        /// Returns true if there are codecs in the CodecList and they have Audio and don't have video.
        /// </summary>
        public bool HasOnlyAudioCodec()
        {
            // An empty list is treated as unknown rather than false, so callers must be ready for
            // ConstraintException.
            if (_codecList.Count == 0)
            {
                throw new ConstraintException(
                    "No codecs have been loaded.  We can't tell if the Codec Object only has Audio codecs.");
            }

            bool hasVideo = false;
            bool hasAudio = false;
            foreach (var codec in _codecList)
            {
                hasVideo = hasVideo || codec.HasVideo();
                hasAudio = hasAudio || codec.HasAudio();
            }

            // The flags accumulate over every codec. Types {2, 2} give true and {2, 1} give false;
            // codecs of any other type affect neither flag.
            return hasAudio && !hasVideo;
        }
    }
}
