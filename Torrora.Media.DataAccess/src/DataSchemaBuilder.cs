/*
 * Builds the data schema that describes each stored record type: a schema name, the record class
 * found by reflection, the adapter type and a set of versioned column layouts. Build calls
 * CreateDataSchema, which registers eleven named entries, and wraps the collection in a
 * DataSchema. Each layout method returns a new ObjectDefinition, and later versions call the
 * earlier method and then append columns. A layout is therefore the first version's columns
 * followed by each later version's additions, in order. Class lookup runs during building, so a
 * record class that cannot be found stops Build with an exception.
 */
using System;
using System.Reflection;
using Torrora.Common.Utilities;
using Torrora.Media.DataAccess.InfoAdapters;

// ReSharper disable once CheckNamespace
namespace Torrora.Media.DataAccess
{
    /// <summary>
    /// Holds no fields; everything it produces is rebuilt from scratch on each call.
    /// </summary>
    public class DataSchemaBuilder
    {
        /// <summary>
        /// Nothing is cached, so each call repeats every reflection lookup and returns a new
        /// DataSchema.
        /// </summary>
        public DataSchema Build()
        {
            ObjectVersionsCollection schema = CreateDataSchema();
            return new DataSchema(schema);
        }

        /// <summary>
        /// The keys used here are the names each record type is looked up by; renaming one breaks
        /// access to data stored under the old name.
        /// </summary>
        private ObjectVersionsCollection CreateDataSchema()
        {
            //
            //  Build a schema 
            //
            ObjectVersionsCollection schema = new ObjectVersionsCollection();
            schema.Add("AlbumArt", AlbumArtDefinitions());
            schema.Add("SyncTransactions", TransactionDefinitions());
            schema.Add("PictureSession", PictureSessionDefinitions());
            schema.Add("VideoSession", VideoSessionDefinitions());
            schema.Add("PictureSelection", PictureSelectionDefinitions());
            schema.Add("VideoInfo", VideoInfoDefinitions());
            schema.Add("DocsSession", DocsSessionDefinitions());
            // ImportFolderDefinitions runs once per entry, so the four media types each get their
            // own ObjectVersions and ObjectDefinition instead of sharing one object.
            schema.Add("MusicImportFolders", ImportFolderDefinitions());
            schema.Add("PictureImportFolders", ImportFolderDefinitions());
            schema.Add("VideoImportFolders", ImportFolderDefinitions());
            schema.Add("DocsImportFolders", ImportFolderDefinitions());

            return schema;
        }

        public ObjectVersions AlbumArtDefinitions()
        {
            ObjectVersions albumArts = new ObjectVersions();
            // Class types are resolved by name through reflection, so renaming or moving a record
            // class makes GetClassType throw when the schema is built.
            albumArts.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.AlbumArtInfo");
            // Every entry in this class uses PipeFileAdapter; only the class type and the layouts
            // differ between entries.
            albumArts.AdapterType = typeof(PipeFileAdapter);
            // Each version maps to a full column list; V2 is V1 with ArtSize appended, so older
            // columns keep their position.
            albumArts.Add(new VersionInfo("1.0.0.0"), V1AlbumArtDefinition());
            albumArts.Add(new VersionInfo("2.0.0.0"), V2AlbumArtDefinition());
            return albumArts;
        }

        public ObjectDefinition V1AlbumArtDefinition()
        {
            ObjectDefinition artAttach = new ObjectDefinition();
            artAttach.Add("TrackId", typeof(string));
            artAttach.Add("ArtEmbedded", typeof(bool));
            artAttach.Add("SizeWithHeader", typeof(long));
            // TrackId is the single key for album art records.
            artAttach.IndexProperty = "TrackId";
            return artAttach;
        }

        public ObjectDefinition V2AlbumArtDefinition()
        {
            ObjectDefinition artAttach = V1AlbumArtDefinition();
            artAttach.Add("ArtSize", typeof(long));
            return artAttach;
        }

        public ObjectVersions TransactionDefinitions()
        {
            ObjectVersions transactions = new ObjectVersions();
            transactions.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.SyncTransactionInfo");
            transactions.AdapterType = typeof(PipeFileAdapter);
            transactions.Add(new VersionInfo("1.0.0.0"), V1TransactionDefinition());
            transactions.Add(new VersionInfo("3.0.0.0"), V3TransactionDefinition());
            transactions.Add(new VersionInfo("3.1.0.0"), V4TransactionDefinition());

            return transactions;
        }

        public ObjectDefinition V1TransactionDefinition()
        {
            ObjectDefinition transAttach = new ObjectDefinition();
            transAttach.Add("MediaType", typeof(char));
            transAttach.Add("MediaId", typeof(long));
            transAttach.Add("FilePath", typeof(string));
            // Transactions use a composite key of MediaId and MediaType, in that order.
            transAttach.IndexProperties.Add("MediaId");
            transAttach.IndexProperties.Add("MediaType");
            return transAttach;
        }

        /// <summary>
        /// Builds on V1 and appends columns, keeping earlier ones in front.
        /// </summary>
        public ObjectDefinition V3TransactionDefinition()
        {
            ObjectDefinition transAttach = V1TransactionDefinition();
            // The composite key set in V1 carries over, so V3 ends with six columns still keyed on
            // MediaId and MediaType.
            transAttach.Add("FileSize", typeof(long));
            transAttach.Add("CompressedSize", typeof(long));
            transAttach.Add("SourceSignature", typeof(string));
            return transAttach;
        }

        public ObjectDefinition V4TransactionDefinition()
        {
            // ParentMediaId becomes the seventh and last column; this layout is registered under
            // 3.1.0.0.
            ObjectDefinition transAttach = V3TransactionDefinition();
            transAttach.Add("ParentMediaId", typeof(long));
            return transAttach;
        }

        public ObjectVersions PictureSessionDefinitions()
        {
            ObjectVersions pictureSession = new ObjectVersions();
            // Picture and video sessions share MediaSessionInfo and have identical layouts; they
            // are separate entries only by schema name.
            pictureSession.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.MediaSessionInfo");
            pictureSession.AdapterType = typeof(PipeFileAdapter);
            pictureSession.Add(new VersionInfo("1.0.0.0"), V1PictureSessionDefinition());
            pictureSession.Add(new VersionInfo("3.0.0.0"), V3PictureSessionDefinition());
            pictureSession.Add(new VersionInfo("7.1.0.0"), V71PictureSessionDefinition());

            return pictureSession;
        }

        public ObjectDefinition V1PictureSessionDefinition()
        {
            ObjectDefinition pictureSession = new ObjectDefinition();
            pictureSession.Add("MediaId", typeof(long));
            pictureSession.Add("FolderPath", typeof(string));
            pictureSession.Add("IncludeSubfolders", typeof(bool));
            pictureSession.IndexProperty = "MediaId";
            return pictureSession;
        }
        
        public ObjectDefinition V3PictureSessionDefinition()
        {
            return V1PictureSessionDefinition();
        }

        public ObjectDefinition V71PictureSessionDefinition()
        {
            ObjectDefinition tempProperty = V3PictureSessionDefinition();
            // IsShared comes last so earlier columns keep their positions.
            tempProperty.Add("IsShared", typeof(bool));
            return tempProperty;
        }


        public ObjectVersions VideoSessionDefinitions()
        {
            ObjectVersions videoSession = new ObjectVersions();
            videoSession.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.MediaSessionInfo");
            videoSession.AdapterType = typeof(PipeFileAdapter);
            videoSession.Add(new VersionInfo("1.0.0.0"), V1VideoSessionDefinition());
            videoSession.Add(new VersionInfo("3.1.0.0"), V4VideoSessionDefinition());
            videoSession.Add(new VersionInfo("7.1.0.0"), V71VideoSessionDefinition());

            return videoSession;
        }

        /// <summary>
        /// Repeats V1PictureSessionDefinition's columns and index without calling it, so an edit to
        /// one list does not reach the other.
        /// </summary>
        public ObjectDefinition V1VideoSessionDefinition()
        {
            ObjectDefinition videoSession = new ObjectDefinition();
            videoSession.Add("MediaId", typeof(long));
            videoSession.Add("FolderPath", typeof(string));
            videoSession.Add("IncludeSubfolders", typeof(bool));
            videoSession.IndexProperty = "MediaId";
            return videoSession;
        }

        /// <summary>
        /// Same columns as V1, registered as 3.1.0.0.
        /// </summary>
        public ObjectDefinition V4VideoSessionDefinition()
        {
            return V1VideoSessionDefinition();
        }

        public ObjectDefinition V71VideoSessionDefinition()
        {
            ObjectDefinition tempProperty = V4VideoSessionDefinition();
            tempProperty.Add("IsShared", typeof(bool));
            return tempProperty;
        }


        /// <summary>
        /// Document sessions came with the 7.1 session layout (the picture session's), so that is
        /// their only version.
        /// </summary>
        public ObjectVersions DocsSessionDefinitions()
        {
            ObjectVersions docsSession = new ObjectVersions();
            docsSession.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.MediaSessionInfo");
            docsSession.AdapterType = typeof(PipeFileAdapter);
            // Reuses the picture session's 7.1 method, giving MediaId, FolderPath,
            // IncludeSubfolders and IsShared, keyed on MediaId.
            docsSession.Add(new VersionInfo("7.1.0.0"), V71PictureSessionDefinition());
            return docsSession;
        }

        /// <summary>
        /// The import folder register of one media type: the ImportFolderInfo properties, keyed by Id.
        /// </summary>
        public ObjectVersions ImportFolderDefinitions()
        {
            ObjectVersions importFolders = new ObjectVersions();
            importFolders.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.ImportFolderInfo");
            importFolders.AdapterType = typeof(PipeFileAdapter);
            // Import folders have a single layout, built inline: five columns keyed on Id.
            ObjectDefinition importFolder = new ObjectDefinition();
            importFolder.Add("Id", typeof(long));
            importFolder.Add("FolderPath", typeof(string));
            importFolder.Add("DeviceId", typeof(uint));
            importFolder.Add("ImportFolderKind", typeof(int));
            importFolder.Add("ArchiveDate", typeof(long));
            importFolder.IndexProperty = "Id";
            importFolders.Add(new VersionInfo("7.1.0.0"), importFolder);
            return importFolders;
        }

        public ObjectVersions PictureSelectionDefinitions()
        {
            ObjectVersions pictureSelection = new ObjectVersions();
            pictureSelection.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.PictureSelectionInfo");
            pictureSelection.AdapterType = typeof(PipeFileAdapter);
            // Only one layout exists for picture selections, starting at 3.1.0.0.
            pictureSelection.Add(new VersionInfo("3.1.0.0"), V31PictureSelectionDefinition());

            return pictureSelection;
        }

        public ObjectDefinition V31PictureSelectionDefinition()
        {
            ObjectDefinition pictureSelection = new ObjectDefinition();
            pictureSelection.Add("Id", typeof(long));
            pictureSelection.Add("SizeInBytes", typeof(long));
            pictureSelection.Add("Width", typeof(int));
            pictureSelection.Add("Height", typeof(int));
            pictureSelection.Add("HitCount", typeof(int));
            pictureSelection.Add("ConsistencyToken", typeof(long));

            pictureSelection.IndexProperty = "Id";
            return pictureSelection;
        }

        public ObjectVersions VideoInfoDefinitions()
        {
            ObjectVersions videoInfo = new ObjectVersions();
            videoInfo.ClassType = this.GetClassType("Torrora.Media.DataAccess.Accessors.VideoInfo");
            videoInfo.AdapterType = typeof(PipeFileAdapter);
            videoInfo.Add(new VersionInfo("3.0.0.0"), V3VideoInfoDefinition());
            videoInfo.Add(new VersionInfo("4.0.0.0"), V4VideoInfoDefinition());
            videoInfo.Add(new VersionInfo("6.0.0.0"), V8VideoInfoDefinition());
            return videoInfo;
        }

        public ObjectDefinition V3VideoInfoDefinition()
        {
            ObjectDefinition videoInfo = new ObjectDefinition();
            // The id and path are stored through their scalar views, MediaIdAsInt64 and
            // FilePathAsString, not the wrapper-typed properties.
            videoInfo.Add("MediaIdAsInt64", typeof(long));
            videoInfo.Add("Height", typeof(uint));
            videoInfo.Add("Width", typeof(uint));
            videoInfo.Add("FramesPerSecond", typeof(float));
            videoInfo.Add("AudioSampleRate", typeof(uint));
            videoInfo.Add("AverageBitrate", typeof(uint));
            videoInfo.Add("Thumbnail", typeof(byte[]));
            videoInfo.Add("Supported", typeof(bool));
            videoInfo.Add("FilePathAsString", typeof(string));

            // Every later video info layout starts from this object, so this index carries through
            // all of them.
            videoInfo.IndexProperty = "MediaIdAsInt64";
            return videoInfo;
        }

        public ObjectDefinition V4VideoInfoDefinition()
        {
            ObjectDefinition videoInfo = V3VideoInfoDefinition();
            // Declared as uint here while the VideoInfo property is a long.
            videoInfo.Add("LengthOfVideoInSeconds", typeof(uint));
            videoInfo.Add("FourCC", typeof(string));
            videoInfo.Add("HasSupportedFourCC", typeof(bool));
            return videoInfo;
        }

        public ObjectDefinition V6VideoInfoDefinition()
        {
            // Within this class, V6 and V7 are reached only as steps inside V8 and are not
            // registered on their own.
            ObjectDefinition videoInfo = V4VideoInfoDefinition();
            videoInfo.Add("UnsupportedReason", typeof(string));
            return videoInfo;
        }

        public ObjectDefinition V7VideoInfoDefinition()
        {
            ObjectDefinition videoInfo = V6VideoInfoDefinition();
            // These two audio columns follow UnsupportedReason, becoming the fourteenth and
            // fifteenth columns.
            videoInfo.Add("NumberOfAudioChannels", typeof(uint));
            videoInfo.Add("AverageAudioBitrate", typeof(uint));
            return videoInfo;
        }

        public ObjectDefinition V8VideoInfoDefinition()
        {
            ObjectDefinition videoInfo = V7VideoInfoDefinition();
            videoInfo.Add("H264ProfileType", typeof(int));
            return videoInfo;
        }

        /// <summary>
        /// Looks only in this assembly; a name not found there raises ArgumentOutOfRangeException
        /// while the schema is being built.
        /// </summary>
        private Type GetClassType(string className)
        {
            // Assembly.GetType with only a name returns null rather than throwing when the type is
            // absent, which is why the null check follows. The name must be the full
            // namespace-qualified type name.
            Type type = Assembly.GetExecutingAssembly().GetType(className);

            if (type != null)
                return type;

            throw new ArgumentOutOfRangeException("className");
        }
    }
}
