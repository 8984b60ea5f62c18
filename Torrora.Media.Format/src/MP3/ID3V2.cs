using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.MP3
{
    /// <summary>
    /// Defines constants related to ID3v2 tags.
    /// See ID3v2 specifications (http://www.id3.org/Developer_Information).
    /// </summary>
    public static class ID3V2
    {
        /// <summary>
        /// Provides mapping between frame ID and ID3 key in Torrora media.
        /// </summary>
        public static class MetadataMap
        {
            /// <summary>
            /// Static fields initialise in declaration order. The per-version-only maps must stay
            /// above the inverse maps that read them, or the inverse builders would see null.
            /// </summary>
            private static readonly List<ID3V2.FrameId> __v2FramesWithEmptyKey = InitV2FramesWithEmptyKey();
            private static readonly Dictionary<FrameId, string> __v2FrameToKeyMap = InitV2Map();
            private static readonly Dictionary<string, FrameId> __v2KeyToFrameMap = InitV2InverseMap();

            private static readonly List<ID3V2.FrameId> __v3And4FramesWithEmptyKey = InitV3And4FramesWithEmptyKey();
            private static readonly Dictionary<FrameId, string> __v3And4FrameToKeyMap = InitV3And4Map();
            /// <summary>
            /// Must be declared before __v3KeyToFrameMap, because InitV3InverseMap enumerates this
            /// field directly.
            /// </summary>
            private static readonly Dictionary<FrameId, string> __v3OnlyFrameToKeyMap = InitV3OnlyMap();
            private static readonly Dictionary<string, FrameId> __v3KeyToFrameMap = InitV3InverseMap();

            /// <summary>
            /// Must be declared before __v4KeyToFrameMap, because InitV4InverseMap enumerates this
            /// field directly.
            /// </summary>
            private static readonly Dictionary<FrameId, string> __v4OnlyFrameToKeyMap = InitV4OnlyMap();
            private static readonly Dictionary<string, FrameId> __v4KeyToFrameMap = InitV4InverseMap();

            /// <summary>
            /// Tries to find frameId that is mapped to a given key.
            /// </summary>
            public static bool TryGetFrameId(string metadataKey, int version, out ID3V2.FrameId frameId)
            {
                bool found = false;
                // Versions 0, 1 and negative values all fall into the v2 branch.
                if (version <= 2)
                {
                    if (string.IsNullOrEmpty(metadataKey))
                    {
                        frameId = __v2FramesWithEmptyKey[0];
                        found = true;
                    }
                    else if (__v2KeyToFrameMap.TryGetValue(metadataKey, out frameId))
                    {
                        found = true;
                    }
                }
                else if (version == 3)
                {
                    if (metadataKey == null || metadataKey == string.Empty)
                    {
                        frameId = __v3And4FramesWithEmptyKey[0];
                        found = true;
                    }
                    else if (__v3KeyToFrameMap.TryGetValue(metadataKey, out frameId))
                    {
                        found = true;
                    }
                }
                else
                {
                    if (metadataKey == null || metadataKey == string.Empty)
                    {
                        frameId = __v3And4FramesWithEmptyKey[0];
                        found = true;
                    }
                    else if (__v4KeyToFrameMap.TryGetValue(metadataKey, out frameId))
                    {
                        found = true;
                    }
                }
                return found;
            }

            /// <summary>
            /// Tries to find metadata key that is mapped to a given frameId.
            /// </summary>
            public static bool TryGetMetadataKey(ID3V2.FrameId frameId, int version, out string metadataKey)
            {
                bool found = false;
                if (version <= 2)
                {
                    if (__v2FramesWithEmptyKey.Contains(frameId))
                    {
                        metadataKey = string.Empty;
                        found = true;
                    }
                    else if (__v2FrameToKeyMap.TryGetValue(frameId, out metadataKey))
                    {
                        found = true;
                    }
                }
                else
                {
                    if (__v3And4FramesWithEmptyKey.Contains(frameId))
                    {
                        metadataKey = string.Empty;
                        found = true;
                    }
                    else if (__v3And4FrameToKeyMap.TryGetValue(frameId, out metadataKey))
                    {
                        found = true;
                    }
                    else if (version == 3)
                    {
                        if (__v3OnlyFrameToKeyMap.TryGetValue(frameId, out metadataKey))
                        {
                            found = true;
                        }
                    }
                    else
                    {
                        if (__v4OnlyFrameToKeyMap.TryGetValue(frameId, out metadataKey))
                        {
                            found = true;
                        }
                    }
                }
                return found;
            }


            /// <summary>
            /// AddUnique rejects a repeated key string, so each name maps to one frame and the
            /// inverse dictionary can be built without collisions.
            /// </summary>
            private static Dictionary<FrameId, string> InitV2Map()
            {
                Dictionary<FrameId, string> v2Map = new Dictionary<FrameId, string>(64);

                AddUnique(v2Map, FrameId.COM, "comment");
                AddUnique(v2Map, FrameId.TAL, "album");
                AddUnique(v2Map, FrameId.TBP, "BPM");
                AddUnique(v2Map, FrameId.TCM, "composer");
                AddUnique(v2Map, FrameId.TCO, "genre");
                AddUnique(v2Map, FrameId.TCR, "copyright");
                AddUnique(v2Map, FrameId.TDA, "day-month");
                AddUnique(v2Map, FrameId.TDY, "playlist delay");
                AddUnique(v2Map, FrameId.TEN, "encoder");
                AddUnique(v2Map, FrameId.TFT, "file type");
                AddUnique(v2Map, FrameId.TIM, "time");
                AddUnique(v2Map, FrameId.TKE, "initial key");
                AddUnique(v2Map, FrameId.TLA, "language");
                AddUnique(v2Map, FrameId.TLE, "length");
                AddUnique(v2Map, FrameId.TMT, "media type");
                AddUnique(v2Map, FrameId.TOA, "original artist");
                AddUnique(v2Map, FrameId.TOF, "original filename");
                AddUnique(v2Map, FrameId.TOL, "original text writer");
                AddUnique(v2Map, FrameId.TOR, "original release year");
                AddUnique(v2Map, FrameId.TOT, "original album");
                AddUnique(v2Map, FrameId.TP1, "author");
                AddUnique(v2Map, FrameId.TP2, "orchestra");
                AddUnique(v2Map, FrameId.TP3, "conductor");
                AddUnique(v2Map, FrameId.TP4, "remixed by");
                AddUnique(v2Map, FrameId.TPA, "part of a set");
                AddUnique(v2Map, FrameId.TPB, "publisher");
                AddUnique(v2Map, FrameId.TRC, "ISRC");
                AddUnique(v2Map, FrameId.TRD, "recording dates");
                AddUnique(v2Map, FrameId.TRK, "track number");
                AddUnique(v2Map, FrameId.TSI, "size");
                AddUnique(v2Map, FrameId.TSS, "encoder settings");
                AddUnique(v2Map, FrameId.TT1, "content group description");
                AddUnique(v2Map, FrameId.TT2, "title");
                AddUnique(v2Map, FrameId.TT3, "subtitle");
                AddUnique(v2Map, FrameId.TXT, "text writer");
                AddUnique(v2Map, FrameId.TYE, "date");
                AddUnique(v2Map, FrameId.ULT, "text transcription");
                AddUnique(v2Map, FrameId.WAF, "official audio file URL");
                AddUnique(v2Map, FrameId.WAR, "official artist URL");
                AddUnique(v2Map, FrameId.WAS, "official audio source URL");
                AddUnique(v2Map, FrameId.WCM, "commercial information URL");
                AddUnique(v2Map, FrameId.WCP, "copyright URL");
                AddUnique(v2Map, FrameId.WPB, "publisher URL");
                AddUnique(v2Map, FrameId.WXX, "URL");

                return v2Map;
            }

            private static Dictionary<FrameId, string> InitV3And4Map()
            {
                Dictionary<FrameId, string> v3And4Map = new Dictionary<FrameId, string>(64);

                AddUnique(v3And4Map, FrameId.COMM, "comment");
                AddUnique(v3And4Map, FrameId.TALB, "album");
                AddUnique(v3And4Map, FrameId.TBPM, "BPM");
                AddUnique(v3And4Map, FrameId.TCOM, "composer");
                AddUnique(v3And4Map, FrameId.TCON, "genre");
                AddUnique(v3And4Map, FrameId.TCOP, "copyright");
                AddUnique(v3And4Map, FrameId.TDLY, "playlist delay");
                AddUnique(v3And4Map, FrameId.TENC, "encoder");
                AddUnique(v3And4Map, FrameId.TEXT, "text writer");
                AddUnique(v3And4Map, FrameId.TFLT, "file type");
                AddUnique(v3And4Map, FrameId.TIT1, "content group description");
                AddUnique(v3And4Map, FrameId.TIT2, "title");
                AddUnique(v3And4Map, FrameId.TIT3, "subtitle");
                AddUnique(v3And4Map, FrameId.TKEY, "initial key");
                AddUnique(v3And4Map, FrameId.TLAN, "language");
                AddUnique(v3And4Map, FrameId.TLEN, "length");
                AddUnique(v3And4Map, FrameId.TMED, "media type");
                AddUnique(v3And4Map, FrameId.TOAL, "original album");
                AddUnique(v3And4Map, FrameId.TOFN, "original filename");
                AddUnique(v3And4Map, FrameId.TOLY, "original text writer");
                AddUnique(v3And4Map, FrameId.TOPE, "original artist");
                AddUnique(v3And4Map, FrameId.TOWN, "file owner");
                AddUnique(v3And4Map, FrameId.TPE1, "author");
                AddUnique(v3And4Map, FrameId.TPE2, "orchestra");
                AddUnique(v3And4Map, FrameId.TPE3, "conductor");
                AddUnique(v3And4Map, FrameId.TPE4, "remixed by");
                AddUnique(v3And4Map, FrameId.TPOS, "part of a set");
                AddUnique(v3And4Map, FrameId.TPUB, "publisher");
                AddUnique(v3And4Map, FrameId.TRCK, "track number");
                AddUnique(v3And4Map, FrameId.TRSN, "Internet radio station name");
                AddUnique(v3And4Map, FrameId.TRSO, "Internet radio station owner");
                AddUnique(v3And4Map, FrameId.TSRC, "ISRC");
                AddUnique(v3And4Map, FrameId.TSSE, "encoder settings");
                AddUnique(v3And4Map, FrameId.USER, "terms of use");
                AddUnique(v3And4Map, FrameId.USLT, "text transcription");
                AddUnique(v3And4Map, FrameId.WCOM, "commercial information URL");
                AddUnique(v3And4Map, FrameId.WCOP, "copyright URL");
                AddUnique(v3And4Map, FrameId.WOAF, "official audio file URL");
                AddUnique(v3And4Map, FrameId.WOAR, "official artist URL");
                AddUnique(v3And4Map, FrameId.WOAS, "official audio source URL");
                AddUnique(v3And4Map, FrameId.WORS, "official Internet radio station URL");
                AddUnique(v3And4Map, FrameId.WPAY, "payment URL");
                AddUnique(v3And4Map, FrameId.WPUB, "publisher URL");
                AddUnique(v3And4Map, FrameId.WXXX, "URL");

                return v3And4Map;
            }

            /// <summary>
            /// These frames are looked up only for version 3. "date" is also used in the v4-only
            /// map (TDRC), and that is allowed because the two maps never merge.
            /// </summary>
            private static Dictionary<FrameId, string> InitV3OnlyMap()
            {
                Dictionary<FrameId, string> v3OnlyMap = new Dictionary<FrameId, string>(64);

                AddUnique(v3OnlyMap, FrameId.TDAT, "day-month");
                AddUnique(v3OnlyMap, FrameId.TIME, "time");
                AddUnique(v3OnlyMap, FrameId.TORY, "original release year");
                AddUnique(v3OnlyMap, FrameId.TRDA, "recording dates");
                AddUnique(v3OnlyMap, FrameId.TSIZ, "size");
                AddUnique(v3OnlyMap, FrameId.TYER, "date");

                return v3OnlyMap;
            }

            private static Dictionary<FrameId, string> InitV4OnlyMap()
            {
                Dictionary<FrameId, string> v4OnlyMap = new Dictionary<FrameId, string>(16);

                AddUnique(v4OnlyMap, FrameId.TDEN, "encoding time");
                AddUnique(v4OnlyMap, FrameId.TDOR, "original release time");
                AddUnique(v4OnlyMap, FrameId.TDRC, "date");
                AddUnique(v4OnlyMap, FrameId.TDRL, "release time");
                AddUnique(v4OnlyMap, FrameId.TDTG, "tagging time");
                AddUnique(v4OnlyMap, FrameId.TMOO, "mood");
                AddUnique(v4OnlyMap, FrameId.TPRO, "produced notice");
                AddUnique(v4OnlyMap, FrameId.TSOA, "album sort order");
                AddUnique(v4OnlyMap, FrameId.TSOP, "performer sort order key");
                AddUnique(v4OnlyMap, FrameId.TSOT, "title sort order");
                AddUnique(v4OnlyMap, FrameId.TSST, "set subtitle");

                return v4OnlyMap;
            }


            private static Dictionary<string, FrameId> InitV2InverseMap()
            {
                return ConvertGeneric<string>.WithKey<FrameId>.ToInverseDictionary(InitV2Map());
            }

            /// <summary>
            /// The shared v3/v4 map is rebuilt here rather than read from the field. Adding the
            /// v3-only pairs with Add throws if a key name repeats one from the shared map.
            /// </summary>
            private static Dictionary<string, FrameId> InitV3InverseMap()
            {
                Dictionary<string, FrameId> v3Map = InvertMap(InitV3And4Map());
                foreach (KeyValuePair<FrameId, string> kvPair in __v3OnlyFrameToKeyMap)
                {
                    v3Map.Add(kvPair.Value, kvPair.Key);
                }
                return v3Map;
            }

            private static Dictionary<string, FrameId> InitV4InverseMap()
            {
                Dictionary<string, FrameId> v4Map = InvertMap(InitV3And4Map());
                foreach (KeyValuePair<FrameId, string> kvPair in __v4OnlyFrameToKeyMap)
                {
                    v4Map.Add(kvPair.Value, kvPair.Key);
                }
                return v4Map;
            }


            /// <summary>
            /// These frames carry their own descriptor, so they map to an empty key. Only element 0
            /// is used for the empty-key reverse lookup, so keep the picture frame first.
            /// </summary>
            private static List<ID3V2.FrameId> InitV2FramesWithEmptyKey()
            {
                return new List<ID3V2.FrameId>(4)
                {
                    FrameId.PIC,	// APIC or PIC
                    FrameId.GEO,	// GEOB or GEO
                    FrameId.TXX,	// TXXX or TXX
                };
            }

            private static List<ID3V2.FrameId> InitV3And4FramesWithEmptyKey()
            {
                return new List<ID3V2.FrameId>(4)
                {
                    FrameId.APIC,	// APIC or PIC
                    FrameId.GEOB,	// GEOB or GEO
                    FrameId.TXXX,	// TXXX or TXX
                };
            }

            /// <summary>
            /// Throws if the key is already a value in the map. ContainsValue is a linear scan,
            /// which is acceptable only because the maps are built once.
            /// </summary>
            private static void AddUnique(Dictionary<FrameId, string> map, FrameId frameId, string metadataKey)
            {
                if (map.ContainsValue(metadataKey))
                {
                    // This should never happen!!!
                    throw new ArgumentOutOfRangeException("metadataKey");
                }

                map.Add(frameId, metadataKey);
            }

            private static Dictionary<V, K> InvertMap<K, V>(IDictionary<K, V> map)
            {
                return ConvertGeneric<V>.WithKey<K>.ToInverseDictionary(map);
            }
        }

        /// <summary>
        /// Defines ID3v2 tag constants.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Specifies encoding using ISO-8859-1 (LATIN-1) character set.
            /// </summary>
            public const int ENCODING_ISO_8859_1 = 0;
            /// <summary>
            /// Specifies encoding using Unicode character with BOM (byte order mark).
            /// </summary>
            public const int ENCODING_UTF16 = 1;
            /// <summary>
            /// Specifies encoding using Unicode character without BOM (byte order mark).
            /// </summary>
            public const int ENCODING_UTF16BE = 2;
            /// <summary>
            /// Specifies encoding using UTF-8 character set.
            /// </summary>
            public const int ENCODING_UTF8 = 3;

            /// <summary>
            /// Masks for the header flags byte and the per-version frame flags. The v4 values test
            /// bits of a two-byte frame flag field.
            /// </summary>
            public const int EXTENDED_HEADER_FLAG_MASK = 0x40;
            public const int UNSYNCHRONIZATION_FLAG_MASK = 0x80;
            public const int V2_COMPRESSION_FLAG_MASK = 0x40;
            public const int V3_COMPRESSION_FLAG_MASK = 0x80;
            public const int V3_ENCRYPTION_FLAG_MASK = 0x40;
            public const int V3_GROUPING_IDENTITY_FLAG_MASK = 0x20;
            public const int V4_COMPRESSION_FLAG_MASK = 0x0008;
            public const int V4_DATA_LENGTH_INDICATOR_FLAG_MASK = 0x0001;
            public const int V4_ENCRYPTION_FLAG_MASK = 0x0004;
            public const int V4_GROUPING_IDENTITY_FLAG_MASK = 0x0040;
            public const int V4_UNSYNCHRONIZATION_FLAG_MASK = 0x0002;

            /// <summary>
            /// The tag header is 10 bytes: "ID3", major version at byte 3, revision, flags, and a
            /// 4-byte size starting at byte 6.
            /// </summary>
            public const int HEADER_SIZE = 10;
            public const int MAJOR_VERSION_OFFSET = 3;
            public const int MIN_SUPPORTED_VERSION = 2;
            public const int MAX_SUPPORTED_VERSION = 4;
            public const int SIZE_OFFSET = 6;
        }

        /// <summary>
        /// Defines ID3v2 frame ID (as true ASCII representation, e.g. 'A' = (int)65).
        /// </summary>
        /// <remarks>
        /// Some frames have same meaning in both ID3v2.x and ID3v2.y, however their frame ID have different value.
        /// Those frames are PIC->APIC, COM->COMM, RVA->RVAD, TDA->TDAT, IPL->IPLS, TIM->TIME, TRD->TRDA, TSI->TSIZ,
        /// TYE->TYER, WAF->WOAF, WAR->WOAR, WAS->WOAS, WPB->WPUB, GEO->GEOB, EQU->EQU2 or EQUA.
        /// </remarks>
        public enum FrameId : int
        {
            /// <summary>
            /// Each ID is its ASCII characters packed big-endian into an int. Three-character v2.2
            /// IDs have a zero low byte, so "COM" becomes 0x434F4D00.
            /// </summary>
            Invalid = 0,

            // v2.2
            /// <summary>
            /// Recommended buffer size.
            /// </summary>
            BUF = 0x42554600,

            /// <summary>
            /// Play counter.
            /// </summary>
            CNT = 0x434E5400,

            /// <summary>
            /// Comments.
            /// </summary>
            COM = 0x434F4D00,

            /// <summary>
            /// Audio encryption.
            /// </summary>
            CRA = 0x43524100,

            /// <summary>
            /// Encrypted meta frame.
            /// </summary>
            CRM = 0x43524D00,

            /// <summary>
            /// Event timing codes.
            /// </summary>
            ETC = 0x45544300,

            /// <summary>
            /// Equalization.
            /// </summary>
            EQU = 0x45515500,

            /// <summary>
            /// General encapsulated object.
            /// </summary>
            GEO = 0x47454F00,

            /// <summary>
            /// Involved people list.
            /// </summary>
            IPL = 0x49504C00,

            /// <summary>
            /// Linked information.
            /// </summary>
            LNK = 0x4C4E4B00,

            /// <summary>
            /// Music CD identifier.
            /// </summary>
            MCI = 0x4D434900,

            /// <summary>
            /// MPEG location lookup table.
            /// </summary>
            MLL = 0x4D4C4C00,

            /// <summary>
            /// Attached picture.
            /// </summary>
            PIC = 0x50494300,

            /// <summary>
            /// Popularimeter.
            /// </summary>
            POP = 0x504F5000,

            /// <summary>
            /// Reverb.
            /// </summary>
            REV = 0x52455600,

            /// <summary>
            /// Relative volume adjustment.
            /// </summary>
            RVA = 0x52564100,

            /// <summary>
            /// Synchronized lyric/text.
            /// </summary>
            SLT = 0x534C5400,

            /// <summary>
            /// Synced tempo codes.
            /// </summary>
            STC = 0x53544300,

            /// <summary>
            /// Album/Movie/Show title.
            /// </summary>
            TAL = 0x54414C00,

            /// <summary>
            /// BPM (beats per minute).
            /// </summary>
            TBP = 0x54425000,

            /// <summary>
            /// Composer.
            /// </summary>
            TCM = 0x54434D00,

            /// <summary>
            /// Content type.
            /// </summary>
            TCO = 0x54434F00,

            /// <summary>
            /// Copyright message.
            /// </summary>
            TCR = 0x54435200,

            /// <summary>
            /// Date.
            /// </summary>
            TDA = 0x54444100,

            /// <summary>
            /// Playlist delay.
            /// </summary>
            TDY = 0x54445900,

            /// <summary>
            /// Encoded by.
            /// </summary>
            TEN = 0x54454E00,

            /// <summary>
            /// File type.
            /// </summary>
            TFT = 0x54465400,

            /// <summary>
            /// Time.
            /// </summary>
            TIM = 0x54494D00,

            /// <summary>
            /// Initial key.
            /// </summary>
            TKE = 0x544B4500,

            /// <summary>
            /// Language(s).
            /// </summary>
            TLA = 0x544C4100,

            /// <summary>
            /// Length.
            /// </summary>
            TLE = 0x544C4500,

            /// <summary>
            /// Media type.
            /// </summary>
            TMT = 0x544D5400,

            /// <summary>
            /// Original artist(s)/performer(s).
            /// </summary>
            TOA = 0x544F4100,

            /// <summary>
            /// Original filename.
            /// </summary>
            TOF = 0x544F4600,

            /// <summary>
            /// Original lyricist(s)/text writer(s).
            /// </summary>
            TOL = 0x544F4C00,

            /// <summary>
            /// Original release year.
            /// </summary>
            TOR = 0x544F5200,

            /// <summary>
            /// Original album/movie/show title.
            /// </summary>
            TOT = 0x544F5400,

            /// <summary>
            /// Lead performer(s)/Soloist(s).
            /// </summary>
            TP1 = 0x54503100,

            /// <summary>
            /// Band/orchestra/accompaniment.
            /// </summary>
            TP2 = 0x54503200,

            /// <summary>
            /// Conductor.
            /// </summary>
            TP3 = 0x54503300,

            /// <summary>
            /// Interpreted, remixed or otherwise modified by.
            /// </summary>
            TP4 = 0x54503400,

            /// <summary>
            /// Part of a set.
            /// </summary>
            TPA = 0x54504100,

            /// <summary>
            /// Publisher.
            /// </summary>
            TPB = 0x54504200,

            /// <summary>
            /// ISRC (international standard recording code).
            /// </summary>
            TRC = 0x54524300,

            /// <summary>
            /// Recording dates.
            /// </summary>
            TRD = 0x54524400,

            /// <summary>
            /// Track number/Position in set.
            /// </summary>
            TRK = 0x54524B00,

            /// <summary>
            /// Size.
            /// </summary>
            TSI = 0x54534900,

            /// <summary>
            /// Software/hardware and settings used for encoding.
            /// </summary>
            TSS = 0x54535300,

            /// <summary>
            /// Content group description.
            /// </summary>
            TT1 = 0x54543100,

            /// <summary>
            /// Title/Songname/Content description.
            /// </summary>
            TT2 = 0x54543200,

            /// <summary>
            /// Subtitle/Description refinement.
            /// </summary>
            TT3 = 0x54543300,

            /// <summary>
            /// Lyricist(s)/text writer(s).
            /// </summary>
            TXT = 0x54585400,

            /// <summary>
            /// User defined text information frame.
            /// </summary>
            TXX = 0x54585800,

            /// <summary>
            /// Year.
            /// </summary>
            TYE = 0x54594500,

            /// <summary>
            /// Unique file identifier.
            /// </summary>
            UFI = 0x55464900,

            /// <summary>
            /// Unsynchronized lyric/text transcription.	
            /// </summary>
            ULT = 0x554C5400,

            /// <summary>
            /// Official audio file webpage.
            /// </summary>
            WAF = 0x57414600,

            /// <summary>
            /// Official artist/performer webpage.
            /// </summary>
            WAR = 0x57415200,

            /// <summary>
            /// Official audio source webpage.
            /// </summary>
            WAS = 0x57415300,

            /// <summary>
            /// Commercial information.
            /// </summary>
            WCM = 0x57434D00,

            /// <summary>
            /// Copyright/Legal information.
            /// </summary>
            WCP = 0x57435000,

            /// <summary>
            /// Publisher’s official webpage.
            /// </summary>
            WPB = 0x57504200,

            /// <summary>
            /// User defined URL link frame.
            /// </summary>
            WXX = 0x57585800,

            // v2.3
            /// <summary>
            /// Audio encryption.
            /// </summary>
            AENC = 0x41454E43,

            /// <summary>
            /// Attached picture.
            /// </summary>
            APIC = 0x41504943,

            /// <summary>
            /// Comments.
            /// </summary>
            COMM = 0x434F4D4D,

            /// <summary>
            /// Commercial frame.
            /// </summary>
            COMR = 0x434F4D52,

            /// <summary>
            /// Encryption method registration.
            /// </summary>
            ENCR = 0x454E4352,

            /// <summary>
            /// Equalization.
            /// </summary>
            EQUA = 0x45515541,

            /// <summary>
            /// Event timing codes.
            /// </summary>
            ETCO = 0x4554434F,

            /// <summary>
            /// General encapsulated object.
            /// </summary>
            GEOB = 0x47454F42,

            /// <summary>
            /// Group identification registration.
            /// </summary>
            GRID = 0x47524944,

            /// <summary>
            /// Involved people list.
            /// </summary>
            IPLS = 0x49504C53,

            /// <summary>
            /// Linked information.
            /// </summary>
            LINK = 0x4C494E4B,

            /// <summary>
            /// Music CD identifier.
            /// </summary>
            MCDI = 0x4D434449,

            /// <summary>
            /// MPEG location lookup table.
            /// </summary>
            MLLT = 0x4D4C4C54,

            /// <summary>
            /// Ownership frame.
            /// </summary>
            OWNE = 0x4F574E45,

            /// <summary>
            /// Private frame.
            /// </summary>
            PRIV = 0x50524956,

            /// <summary>
            /// Play counter.
            /// </summary>
            PCNT = 0x50434E54,

            /// <summary>
            /// Popularimeter.
            /// </summary>
            POPM = 0x504F504D,

            /// <summary>
            /// Position synchronisation frame.
            /// </summary>
            POSS = 0x504F5353,

            /// <summary>
            /// Recommended buffer size.
            /// </summary>
            RBUF = 0x52425546,

            /// <summary>
            /// Relative volume adjustment.
            /// </summary>
            RVAD = 0x52564144,

            /// <summary>
            /// Reverb.
            /// </summary>
            RVRB = 0x52565242,

            /// <summary>
            /// Synchronized lyric/text.
            /// </summary>
            SYLT = 0x53594C54,

            /// <summary>
            /// Synced tempo codes.
            /// </summary>
            SYTC = 0x53595443,

            /// <summary>
            /// Album/Movie/Show title.
            /// </summary>
            TALB = 0x54414C42,

            /// <summary>
            /// BPM (beats per minute).
            /// </summary>
            TBPM = 0x5442504D,

            /// <summary>
            /// Composer.
            /// </summary>
            TCOM = 0x54434F4D,

            /// <summary>
            /// Content type.
            /// </summary>
            TCON = 0x54434F4E,

            /// <summary>
            /// Copyright message.
            /// </summary>
            TCOP = 0x54434F50,

            /// <summary>
            /// Date.
            /// </summary>
            TDAT = 0x54444154,

            /// <summary>
            /// Playlist delay.
            /// </summary>
            TDLY = 0x54444C59,

            /// <summary>
            /// Encoded by.
            /// </summary>
            TENC = 0x54454E43,

            /// <summary>
            /// Lyricist/Text writer.
            /// </summary>
            TEXT = 0x54455854,

            /// <summary>
            /// File type.
            /// </summary>
            TFLT = 0x54464C54,

            /// <summary>
            /// Time.
            /// </summary>
            TIME = 0x54494D45,

            /// <summary>
            /// Content group description.
            /// </summary>
            TIT1 = 0x54495431,

            /// <summary>
            /// Title/songname/content description.
            /// </summary>
            TIT2 = 0x54495432,

            /// <summary>
            /// Subtitle/Description refinement.
            /// </summary>
            TIT3 = 0x54495433,

            /// <summary>
            /// Initial key.
            /// </summary>
            TKEY = 0x544B4559,

            /// <summary>
            /// Language(s).
            /// </summary>
            TLAN = 0x544C414E,

            /// <summary>
            /// Length.
            /// </summary>
            TLEN = 0x544C454E,

            /// <summary>
            /// Media type.
            /// </summary>
            TMED = 0x544D4544,

            /// <summary>
            /// Original album/movie/show title.
            /// </summary>
            TOAL = 0x544F414C,

            /// <summary>
            /// Original filename.
            /// </summary>
            TOFN = 0x544F464E,

            /// <summary>
            /// Original lyricist(s)/text writer(s).
            /// </summary>
            TOLY = 0x544F4C59,

            /// <summary>
            /// Original artist(s)/performer(s).
            /// </summary>
            TOPE = 0x544F5045,

            /// <summary>
            /// Original release year.
            /// </summary>
            TORY = 0x544F5259,

            /// <summary>
            /// File owner/licensee.
            /// </summary>
            TOWN = 0x544F574E,

            /// <summary>
            /// Lead performer(s)/Soloist(s).
            /// </summary>
            TPE1 = 0x54504531,

            /// <summary>
            /// Band/orchestra/accompaniment.
            /// </summary>
            TPE2 = 0x54504532,

            /// <summary>
            /// Conductor.
            /// </summary>
            TPE3 = 0x54504533,

            /// <summary>
            /// Interpreted, remixed or otherwise modified by.
            /// </summary>
            TPE4 = 0x54504534,

            /// <summary>
            /// Part of a set.
            /// </summary>
            TPOS = 0x54504F53,

            /// <summary>
            /// Publisher.
            /// </summary>
            TPUB = 0x54505542,

            /// <summary>
            /// Track number/Position in set.
            /// </summary>
            TRCK = 0x5452434B,

            /// <summary>
            /// Recording dates.
            /// </summary>
            TRDA = 0x54524441,

            /// <summary>
            /// Internet radio station name.
            /// </summary>
            TRSN = 0x5452534E,

            /// <summary>
            /// Internet radio station owner.
            /// </summary>
            TRSO = 0x5452534F,

            /// <summary>
            /// Size.
            /// </summary>
            TSIZ = 0x5453495A,

            /// <summary>
            /// ISRC (international standard recording code).
            /// </summary>
            TSRC = 0x54535243,

            /// <summary>
            /// Software/Hardware and settings used for encoding.
            /// </summary>
            TSSE = 0x54535345,

            /// <summary>
            /// Year.
            /// </summary>
            TYER = 0x54594552,

            /// <summary>
            /// User defined text information frame.
            /// </summary>
            TXXX = 0x54585858,

            /// <summary>
            /// Unique file identifier.
            /// </summary>
            UFID = 0x55464944,

            /// <summary>
            /// Terms of use.
            /// </summary>
            USER = 0x55534552,

            /// <summary>
            /// Unsynchronized lyrics/text transcription.
            /// </summary>
            USLT = 0x55534C54,

            /// <summary>
            /// Commercial information.
            /// </summary>
            WCOM = 0x57434F4D,

            /// <summary>
            /// Copyright/Legal information.
            /// </summary>
            WCOP = 0x57434F50,

            /// <summary>
            /// Official audio file webpage.
            /// </summary>
            WOAF = 0x574F4146,

            /// <summary>
            /// Official artist/performer webpage.
            /// </summary>
            WOAR = 0x574F4152,

            /// <summary>
            /// Official audio source webpage.
            /// </summary>
            WOAS = 0x574F4153,

            /// <summary>
            /// Official Internet radio station homepage.
            /// </summary>
            WORS = 0x574F5253,

            /// <summary>
            /// Payment.
            /// </summary>
            WPAY = 0x57504159,

            /// <summary>
            /// Publishers official webpage.
            /// </summary>
            WPUB = 0x57505542,

            /// <summary>
            /// User defined URL link frame.
            /// </summary>
            WXXX = 0x57585858,

            // v2.4
            /// <summary>
            /// Audio seek point index.
            /// </summary>
            ASPI = 0x41535049,

            /// <summary>
            /// Equalisation (2).
            /// </summary>
            EQU2 = 0x45515532,

            /// <summary>
            /// Relative volume adjustment (2).
            /// </summary>
            RVA2 = 0x52564132,

            /// <summary>
            /// Seek frame.
            /// </summary>
            SEEK = 0x5345454B,

            /// <summary>
            /// Signature frame.
            /// </summary>
            SIGN = 0x5349474E,

            /// <summary>
            /// Encoding time.
            /// </summary>
            TDEN = 0x5444454E,

            /// <summary>
            /// Original release time.
            /// </summary>
            TDOR = 0x54444F52,

            /// <summary>
            /// Recording time.
            /// </summary>
            TDRC = 0x54445243,

            /// <summary>
            /// Release time.
            /// </summary>
            TDRL = 0x5444524C,

            /// <summary>
            /// Tagging time.
            /// </summary>
            TDTG = 0x54445447,

            /// <summary>
            /// Involved people list.
            /// </summary>
            TIPL = 0x5449504C,

            /// <summary>
            /// Musician credits list.
            /// </summary>
            TMCL = 0x544D434C,

            /// <summary>
            /// Mood.
            /// </summary>
            TMOO = 0x544D4F4F,

            /// <summary>
            /// Produced notice.
            /// </summary>
            TPRO = 0x5450524F,

            /// <summary>
            /// Album sort order.
            /// </summary>
            TSOA = 0x54534F41,

            /// <summary>
            /// Performer sort order.
            /// </summary>
            TSOP = 0x54534F50,

            /// <summary>
            /// Title sort order.
            /// </summary>
            TSOT = 0x54534F54,

            /// <summary>
            /// Set subtitle.
            /// </summary>
            TSST = 0x54535354
        }
    }
}
