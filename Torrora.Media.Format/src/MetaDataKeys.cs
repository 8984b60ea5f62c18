using System;

namespace Torrora.Media.Format {
  public static class MetaDataKeys {

    // ******************************************************
    // public keys
    // ******************************************************

    /// <summary>
    /// The album the media is part of. This key is used i.e. in music.
    /// </summary>
    public const string ALBUM_KEY = "album";

    /// <summary>
    /// Order to display albums, if not the alphabetical order.
    /// </summary>
    public const string ALBUM_SORT_ORDER_KEY = "album sort order";

    /// <summary>
    /// Name of the original performer, copyright or artist
    /// who created the media, i.e. the author of a song or an musician.
    /// </summary>
    public const string ARTIST_KEY = "author";

    /// <summary>
    /// Beats per minute key.
    /// </summary>
    public const string BPM_KEY = "BPM";

    /// <summary>
    /// Manufacturer of the camera that captured the media.
    /// </summary>
    public const string CAMERA_MAKE_KEY = "cameraMake";

    /// <summary>
    /// Model of the camera that captured the media.
    /// </summary>
    public const string CAMERA_MODEL_KEY = "cameraModel";

    /// <summary>
    /// Freeform description about the contents of media.
    /// </summary>
    public const string COMMENT_KEY = "comment";

    /// <summary>
    /// URL with commercial information about the media.
    /// </summary>
    public const string COMMERCIAL_INFORMATION_URL_KEY = "commercial information URL";

    /// <summary>
    /// The date, time, or range when the sound or video was recorded.
    /// Dates and times are defined in ISO 8601, using one of the patterns
    /// YYYY, YYYY-MM, YYYY-MM-DD, or YYYY-MM-DDThh:mm:ss.
    /// If a range is desired, this is indicated with two dates separated
    /// by a '/' character.
    /// </summary>
    public const string RECORDING_DATES_KEY = "recording dates";

    /// <summary>
    /// Composer.
    /// </summary>
    public const string COMPOSER_KEY = "composer";

    /// <summary>
    /// Conductor.
    /// </summary>
    public const string CONDUCTOR_KEY = "conductor";

    /// <summary>
    /// Distributor of the content.
    /// </summary>
    public const string CONTENT_DISTRIBUTOR_KEY = "content distributor";

    /// <summary>
    /// Description of the group the content belongs to.
    /// </summary>
    public const string CONTENT_GROUP_DESCRIPTION_KEY = "content group description";

    /// <summary>
    /// An individual information as to the authority or copyright
    /// of the media - i.e. copyright by owner.
    /// </summary>
    public const string COPYRIGHT_KEY = "copyright";

    /// <summary>
    /// URL 
    /// </summary>
    public const string COPYRIGHT_URL_KEY = "copyright URL";

    /// <summary>
    /// Description of the media.
    /// </summary>
    public const string DESCRIPTION_KEY = "description";

    /// <summary>
    /// Disclaimer statement, i.e. the media may not play on devices, 
    /// that are not licensed.
    /// </summary>
    public const string DISCLAIMER_KEY = "disclaimer";

    /// <summary>
    /// Indication that the media is encrypted with DRM.
    /// </summary>
    public const string DRM_FLAG_KEY = "drm";

    /// <summary>
    /// URL where the DRM-license could be requested.
    /// </summary>
    public const string DRM_LICENSE_URL_KEY = "drmLicenseURL";

    /// <summary>
    /// Encoder's name.
    /// </summary>
    public const string ENCODER_KEY = "encoder";

    /// <summary>
    /// Encoder settings if specified.
    /// </summary>
    public const string ENCODER_SETTINGS_KEY = "encoder settings";

    /// <summary>
    /// The encoding time.
    /// </summary>
    public const string ENCODING_TIME_KEY = "encoding time";

    /// <summary>
    /// 1/1000 sec.
    /// </summary>
    public const string EXPOSURE_TIME_KEY = "exposureTime";

    /// <summary>
    /// FNumber.
    /// </summary>
    public const string F_NUMBER_KEY = "FNumber";

    /// <summary>
    /// The owner of the file.
    /// </summary>
    public const string FILE_OWNER_KEY = "file owner";

    /// <summary>
    /// The type of the file, i.e. text/plain.
    /// </summary>
    public const string FILE_TYPE_KEY = "file type";

    /// <summary>
    /// Genre of media, i.e. classic/pop/rock/jazz, 
    /// or land/sea/air/space/... for images.
    /// </summary>
    public const string GENRE_KEY = "genre";

    /// <summary>
    /// Musical key in which the media is performed.
    /// </summary>
    public const string INITIAL_KEY_KEY = "initial key";

    /// <summary>
    /// Name of the internet radio station.
    /// </summary>
    public const string INTERNET_RADIO_STATION_NAME_KEY = "Internet radio station name";

    /// <summary>
    /// Owner of the internet radio station.
    /// </summary>
    public const string INTERNET_RADIO_STATION_OWNER_KEY = "Internet radio station owner";

    /// <summary>
    /// ISO GPS standard value.
    /// </summary>
    public const string ISO_SPEED_KEY = "ISOSpeed";

    /// <summary>
    /// ISRC number for the track.
    /// 
    /// Every individual product (track, video, album, EP, single, box set, etc)
    /// carries its own unique and distinct ISRC.
    /// </summary>
    public const string ISRC_KEY = "ISRC";

    /// <summary>
    /// Flag to keep carriage returns in text values.
    /// </summary>
    public const int KEEP_CARRIAGE_RETURN = 1;

    /// <summary>
    /// Keywords describing the media.
    /// </summary>
    public const string KEYWORDS_KEY = "keywords";

    /// <summary>
    /// The language of the media, in ISO 639-2 3-letter code. 
    /// If it is not an ISO 369-2 code, it should be specified as text.
    /// </summary>
    public const string LANGUAGE_KEY = "language";

    /// <summary>
    /// The total length of the media-data in milliseconds.
    /// It will be written upon serialization and ignored upon deserialization.
    /// </summary>
    public const string LENGTH_KEY = "length";

    /// <summary>
    /// Content media type
    /// </summary>
    public const string MEDIA_TYPE_KEY = "media type";

    /// <summary>
    /// Metadata provider
    /// </summary>
    public const string METADATA_PROVIDER_KEY = "metadata provider";

    /// <summary>
    /// Mood, to describe the media (e.g. the music).
    /// </summary>
    public const string MOOD_KEY = "mood";

    /// <summary>
    /// Official url of the media artist.
    /// </summary>
    public const string OFFICIAL_ARTIST_URL_KEY = "official artist URL";

    /// <summary>
    /// Official url of the media audio-file.
    /// </summary>
    public const string OFFICIAL_AUDIO_FILE_URL_KEY = "official audio file URL";

    /// <summary>
    /// Official url of the media audio-source.
    /// </summary>
    public const string OFFICIAL_AUDIO_SOURCE_URL_KEY = "official audio source URL";

    /// <summary>
    /// Official url of the internet radio station.
    /// </summary>
    public const string OFFICIAL_INTERNET_RADIO_STATION_URL_KEY = "official Internet radio station URL";

    /// <summary>
    /// Recommended orientation of screen rendering the media. 
    /// One of: 0, 90, 180, 270
    /// </summary>
    public const string ORIENTATION_KEY = "orientation";

    /// <summary>
    /// Orchestra.
    /// </summary>
    public const string ORCHESTRA_KEY = "orchestra";

    /// <summary>
    /// Album that the media arises from.
    /// </summary>
    public const string ORIGINAL_ALBUM_KEY = "original album";

    /// <summary>
    /// Performer of the media.
    /// </summary>
    public const string ORIGINAL_ARTIST_KEY = "original artist";

    /// <summary>
    /// Filename the media originally had.
    /// </summary>
    public const string ORIGINAL_FILENAME_KEY = "original filename";

    /// <summary>
    /// Time when the media was originally released.
    /// </summary>
    public const string ORIGINAL_RELEASE_TIME_KEY = "original release time";

    /// <summary>
    /// Year when the media was originally released.
    /// </summary>
    public const string ORIGINAL_RELEASE_YEAR_KEY = "original release year";

    /// <summary>
    /// Text writer of the original work.
    /// </summary>
    public const string ORIGINAL_TEXT_WRITER_KEY = "original text writer";

    /// <summary>
    /// Rating for disallowing the media depending on age.
    /// </summary>
    public const string PARENTAL_RATING_KEY = "parental rating";

    /// <summary>
    /// Title with media is a part of, i.e. CD-title.
    /// </summary>
    public const string PART_OF_A_SET_KEY = "part of a set";

    /// <summary>
    /// URL for paying the media.
    /// </summary>
    public const string PAYMENT_URL_KEY = "payment URL";

    /// <summary>
    /// Key for performer sort order specification
    /// </summary>
    public const string PERFORMER_SORT_ORDER_KEY = "performer sort order key";

    /// <summary>
    /// Period of time in which the media was recorded (i.e. music).
    /// </summary>
    public const string PERIOD_KEY = "period";

    /// <summary>
    /// Playlists delay (if played after another track/title within the same playlist).
    /// </summary>
    public const string PLAYLIST_DELAY_KEY = "playlist delay";

    /// <summary>
    /// Produced notice of the media, is typically preceded by the symbol (P).
    /// </summary>
    public const string PRODUCED_NOTICE_KEY = "produced notice";

    /// <summary>
    /// Producer.
    /// </summary>
    public const string PRODUCER_KEY = "producer";

    /// <summary>
    /// URL for promoting the media.
    /// </summary>
    public const string PROMOTION_URL_KEY = "promotion URL";

    /// <summary>
    /// Publisher of the original work.
    /// </summary>
    public const string PUBLISHER_KEY = "publisher";

    /// <summary>
    /// URL for the media publisher.
    /// </summary>
    public const string PUBLISHER_URL_KEY = "publisher URL";

    /// <summary>
    /// Rating for recommendation distinction.
    /// </summary>
    public const string RATING_KEY = "rating";

    /// <summary>
    /// Year (or year and time) where the media got recorded.
    /// This key is used if it is likely the media type 
    /// rather support complete dates or year only.
    /// </summary>
    public const string RECORDING_TIME_KEY = "date";

    /// <summary>
    /// Time where the media got released.
    /// </summary>
    public const string RELEASE_TIME_KEY = "release time";

    /// <summary>
    /// Name of the remixed person of the media.
    /// </summary>
    public const string REMIXED_BY_KEY = "remixed by";

    /// <summary>
    /// Sub-title of the media's set (for TV-series).
    /// </summary>
    public const string SET_SUBTITLE_KEY = "set subtitle";

    /// <summary>
    /// Signature of the media.
    /// </summary>
    public const string SIGNATURE_KEY = "signature";

    /// <summary>
    /// Size of the media.
    /// </summary>
    public const string SIZE_KEY = "size";

    /// <summary>
    /// Software to be used to decode/encode the media.
    /// </summary>
    public const string SOFTWARE_KEY = "software";

    /// <summary>
    /// Source/origination of the media.
    /// </summary>
    public const string SOURCE_KEY = "source";

    /// <summary>
    /// Sub-title of the media.
    /// </summary>
    public const string SUBTITLE_KEY = "subtitle";

    /// <summary>
    /// Date and time when the media got tagged.
    /// </summary>
    public const string TAGGING_TIME_KEY = "tagging time";

    /// <summary>
    /// Terms of use to disallow inappropriate usage of the media.
    /// </summary>
    public const string TERMS_OF_USE_KEY = "terms of use";

    /// <summary>
    /// Transcription of the media.
    /// </summary>
    public const string TEXT_TRANSCRIPTION_KEY = "text transcription";

    /// <summary>
    /// Text writer of the media.
    /// </summary>
    public const string TEXT_WRITER_KEY = "text writer";

    /// <summary>
    /// Playlist start-time (used in timed text).
    /// </summary>
    public const string TIME_KEY = "time";

    /// <summary>
    /// Title of the media.
    /// </summary>
    public const string TITLE_KEY = "title";

    /// <summary>
    /// Order to display titles, if not the alphabetical order.
    /// </summary>
    public const string TITLE_SORT_ORDER_KEY = "title sort order";

    /// <summary>
    /// Describe the software used to tag the media.
    /// </summary>
    public const string TOOL_NAME_KEY = "tool name";

    /// <summary>
    /// Version of the software used to tag media.
    /// </summary>
    public const string TOOL_VERSION_KEY = "tool version";

    /// <summary>
    /// Track number element indicates the track number of the media.
    /// </summary>
    public const string TRACK_NUMBER_KEY = "track number";

    /// <summary>
    /// URL of the media.
    /// </summary>
    public const string URL_KEY = "URL";

    /// <summary>
    /// Warning-statement of the content.
    /// </summary>
    public const string WARNING_KEY = "warning";

    /// <summary>
    /// Year where the media-data was recorded. The year tag indicates the actual year (CCYY) of the
    /// media-data. The permissible characters are the numerals 0 through 9. The year shall be represented
    /// in the Gregorian calendar.
    /// </summary>
    public const string YEAR_KEY = RECORDING_TIME_KEY;

    /// <summary>
    /// Day and Month
    /// </summary>
    public const string DAY_MONTH_KEY = "day-month";
  }
}
