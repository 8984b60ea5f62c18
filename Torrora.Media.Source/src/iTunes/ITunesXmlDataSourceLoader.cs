using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Threading;
using System.Xml;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Tasks;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;

namespace Torrora.Media.Source.iTunes
{
	/// <summary>
	/// Represents an iTunes XML datasource capable of loading the library.
	/// </summary>
	public class ITunesXmlDataSourceLoader : DisposableBase, IDataSourceLoader
	{
		private readonly IFilePath _iTunesXmlFile;

		/// <summary>Initializes a new <see cref="ITunesXmlDataSourceLoader"/> instance.</summary>
		public ITunesXmlDataSourceLoader()
		{
			_iTunesXmlFile = GetiTunesXmlFile();
		}

		/// <summary>A loader of the given iTunes XML file (the remote-music detector finds it first).</summary>
		public ITunesXmlDataSourceLoader(IFilePath iTunesXmlFile)
		{
			_iTunesXmlFile = iTunesXmlFile;
		}

		public IFilePath DataSourceLocation
		{
			get { return _iTunesXmlFile; }
		}

		/// <summary>Performs datasource-specific procedures to ready a <see cref="MusicLibrary"/> instance for use.</summary>
		/// <param name="task">The task that is loading the library.</param>
		/// <returns>The assembled <see cref="MusicLibrary"/> instance.</returns>
		/// <exception cref="DataSourceLoadFailureException">if a problem was encountered preventing the library from being loaded</exception>
		public IMediaItemProvider LoadLibrary(ICancelable task)
		{
			LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO, "Loading datasource from " + GetType());

			Exception ex = null;
			// Up to three attempts when the file is missing, sleeping 1 s, 2 s, then 3 s, for 6 s
			// of waiting in total before failing.
			for (int i = 0, sleepTime = 1000; i < 3; ++i, sleepTime += 1000)
			{
				try
				{
					using(Stream stream = _iTunesXmlFile.OpenReadShared())
					{
						ITunesXmlHelper builder = new ITunesXmlHelper();
						builder.LibraryLoadProgressUpdate += LibraryLoadStatusUpdate;
						MusicLibrary library = builder.LoadLibrary(stream, task);
						// Skipped if LoadLibrary throws, which leaves this loader subscribed to
						// that helper.
						builder.LibraryLoadProgressUpdate -= LibraryLoadStatusUpdate;

						return library;
					}
				}
				catch (FileNotFoundException e)
				{
					LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DATASOURCE_LOAD_XML_ACCESS_ERROR);
					ex = e;
					Thread.Sleep(sleepTime);
				}
				catch (IOException e)
				{
					LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DATASOURCE_LOAD_XML_IO_ERROR);
					// Other I/O errors fail at once with no retry, unlike a missing file.
					throw new DataSourceLoadFailureException(e);
				}
			}
			// Reached only after three FileNotFoundExceptions; ex holds the last one.
			throw new DataSourceLoadFailureException(ex);
		}

		/// <summary>Gets information on the library from this <see cref="ITunesXmlDataSourceLoader"/> instance.</summary>
		/// <returns>the library-level information</returns>
		public LibraryInfo GetLibraryInfo()
		{
			LibraryInfo info = new LibraryInfo();
			XmlDocument document = new XmlDocument();
			// A null resolver stops external DTDs or entities from being fetched while the
			// document loads.
			document.XmlResolver = null;

			if (_iTunesXmlFile.Exists)
			{
				try
				{
					using (Stream stream = _iTunesXmlFile.OpenRead())
					{
						document.Load(stream);
					}

					// Get the library ID.
					XmlNode persistentId = document.SelectSingleNode("//key[. = \"Library Persistent ID\"]");
					if (persistentId != null)
					{
						// The value follows its key as the next sibling in the plist layout, and
						// is read as hex into a long.
						string unparsedLibraryId = persistentId.NextSibling.InnerText;
						info.LibraryId = long.Parse(unparsedLibraryId, NumberStyles.HexNumber);
					}

					// Get the number of tracks.
					XmlNodeList trackList = document.SelectNodes("//dict[key = \"Track ID\" and key = \"Name\"]");
					if (trackList != null)
						info.NumberOfTracks = trackList.Count;
				}
				catch (Exception e)
				{
					LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_LIBRARYINFO);
					// Expected load or parse failures are logged and return partial info; anything
					// else is rethrown.
					if (!ExceptionIsExpectedFromXmlDocumentLoad(e))
						throw;
				}
			}
			else
				throw new DataSourceUnavailableException();

			return info;
		}

		private static bool ExceptionIsExpectedFromXmlDocumentLoad(Exception e)
		{
			if (e is XmlException || e is ArgumentException || e is IOException || e is UnauthorizedAccessException
				|| e is NotSupportedException || e is SecurityException)
				return true;
			return false;
		}

		/// <summary>Notifies listeners that progress has been made in the loading of the <see cref="ITunesXmlDataSourceLoader"/>.</summary>
		public event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

		private void LibraryLoadStatusUpdate(object sender, LibraryLoadProgressEventArgs libEventArgs)
		{
			EventHandler<LibraryLoadProgressEventArgs> progressUpdate = LibraryLoadProgressUpdate;
			if (progressUpdate != null)
				progressUpdate(this, libEventArgs);
		}

		public static IFilePath GetiTunesXmlFile()
		{
			LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Reading iTunes Preferences...");
			ITunesPreferences iTunesPrefFile = ITunesPreferenceReader.ReadPreferences();
			IFilePath iTunesXmlFile;
			// Without a configured location, the default folder's "iTunes Music Library.xml" is
			// used.
			if (iTunesPrefFile.LibraryXMLLocation == null)
			{
				iTunesXmlFile = MediaSyncConstantFolders.ITunesDefault.Combine<IFilePath>("iTunes Music Library.xml");
			}
			else
			{
				iTunesXmlFile = new FilePath(iTunesPrefFile.LibraryXMLLocation);
			}
			return iTunesXmlFile;
		}
	}
}
