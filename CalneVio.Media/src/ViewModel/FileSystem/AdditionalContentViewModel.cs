/*
 * Splits the import and sync feature descriptions into a first word and the remaining text, and
 * builds pack URIs for the two feature images. The constructor stores the strings source and the
 * two help types. It then runs the split once for each description, writing the results into
 * readonly fields, and the matching properties only return those fields. The image URIs are
 * rebuilt on every read from fixed segments plus the strings source's resource name, so they
 * follow that value if it changes.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
    using System;
    using Torrora.Common.Utilities;
    using CalneVio.Common.Commands;
    using CalneVio.Common.ViewModel;
    using CalneVio.Media.Controllers.FileSystem;

    public class AdditionalContentViewModel : ViewModelBase
    {
        #region Constants (5)

        /// <summary>
        /// Folder prefix shared by both image URIs. Everything after it is joined with no
        /// separator, so it must keep its trailing slash.
        /// </summary>
        private const string ImageUriFolderPath =
            "pack://application:,,,/CalneVio.Media;component/Resources/";

        private const string Sync = "Sync";
        private const string Import = "Import";
        private const string Discovery = "Discovery";

        #endregion Constants

        #region Fields (5)

        readonly IFsdsStrings _fsdsStrings;
        readonly string _importDescriptionBoldedWord;
        readonly string _importDescriptionRemainder;
        readonly string _syncDescriptionBoldedWord;
        readonly string _syncDescriptionRemainder;

        #endregion Fields

        #region Constructors (1)

        public AdditionalContentViewModel(IFsdsStrings fsdsStrings, HelpType syncHelpType, HelpType importHelpType)
        {
            _fsdsStrings = fsdsStrings;
            SyncHelpType = syncHelpType;
            ImportHelpType = importHelpType;
            SplitFeatureDescriptionString(
                _fsdsStrings.ImportFeatureDescription,
                out _importDescriptionBoldedWord,
                out _importDescriptionRemainder);
            SplitFeatureDescriptionString(
                _fsdsStrings.SyncFeatureDescription,
                out _syncDescriptionBoldedWord,
                out _syncDescriptionRemainder);
        }

        #endregion Constructors

        #region Properties (6)

        public string ImportDescriptionBoldedWord
        {
            get
            {
                return _importDescriptionBoldedWord;
            }
        }

        public string ImportDescriptionRemainder
        {
            get
            {
                return _importDescriptionRemainder;
            }
        }

        public string SyncDescriptionBoldedWord
        {
            get
            {
                return _syncDescriptionBoldedWord;
            }
        }

        public string SyncDescriptionRemainder
        {
            get
            {
                return _syncDescriptionRemainder;
            }
        }

        public HelpType SyncHelpType { get; private set; }

        public HelpType ImportHelpType { get; private set; }

        public string SyncFeatureImageUri
        {
            get
            {
                // The segments join with no separators, so a resource name of "Photos" yields the
                // prefix followed by SyncDiscoveryPhotos.png.
                var uriString = string.Format(
                    "{0}{1}{2}{3}{4}{5}",
                    ImageUriFolderPath,
                    Sync,
                    Discovery,
                    _fsdsStrings.FileItemsNameForResource,
                    ".",
                    "png");
                return uriString;
            }
        }

        public string ImportFeatureImageUri
        {
            get
            {
                // Same layout as the sync URI, with "Import" as the first segment, so a resource
                // name of "Photos" gives ImportDiscoveryPhotos.png.
                var uriString = string.Format(
                    "{0}{1}{2}{3}{4}{5}",
                    ImageUriFolderPath,
                    Import,
                    Discovery,
                    _fsdsStrings.FileItemsNameForResource,
                    ".",
                    "png");
                return uriString;
            }
        }

        #endregion Properties

        #region Methods (1)

        // Private Methods (1)

        private static void SplitFeatureDescriptionString(string input, out string boldedWord, out string remainder)
        {
            // The validation runs outside the try block, so anything it raises for a null or empty
            // description propagates out of the constructor instead of reaching the fallback
            // below.
            Validate.ParamNotNullOrEmpty(input, "input");
            try
            {
                // Splits on single spaces. For "Import your photos" the words are three, the first
                // word is "Import", and removing its six characters and trimming leading spaces
                // leaves "your photos". A leading space gives an empty first word, with the whole
                // remaining text as the remainder.
                var words = input.Split(' ');
                // Input with no space yields one word and falls through to the fallback.
                if (words.Length > 1)
                {
                    boldedWord = words[0];
                    remainder = input.Remove(0, boldedWord.Length).TrimStart(' ');
                    return;
                }
            }

            catch (Exception)
            {
            }

            // Used for one-word input or when the split throws: the bolded word is null and the
            // whole text becomes the remainder, so any binding must accept a null first word.
            boldedWord = null;
            remainder = input;
        }

        #endregion Methods
    }
}
