/*
 * Detects iTunes by asking the ITDETECTORLib COM detector for a packed version integer, then
 * derives the source's status and dotted version string from it. The constructor does this at
 * once, so a missing install yields version 0 and NotInstalled rather than an exception. The
 * override hooks create the XML-based loader, modifier, change detector and file watcher on
 * demand, reusing existing instances. ConstructDataSource wraps them in an ITunesDataSource
 * together with the event aggregator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using ITDETECTORLib;

namespace Torrora.Media.Source.iTunes
{
	/// <summary>
	/// Provides generic properties about iTunes.
	/// </summary>
	public sealed class ITunesDetector : DataSourceDetector
	{
		/// <summary>
		/// Bit fields of the packed version: major in the top 8 bits, minor and build in 4 bits
		/// each, and revision in the low 8 bits; bits 8 to 15 are not read.
		/// </summary>
		private const uint majorVersionMask = 0xFF000000;
		private const uint minorVersionMask = 0x00F00000;
		private const uint buildVersionMask = 0x000F0000;
		private const uint revisionNumbMask = 0x000000FF;

		/// <summary>
		/// Each shift moves its masked field down to bit 0.
		/// </summary>
		private const int majorVersionShift = 24;
		private const int minorVersionShift = 20;
		private const int buildVersionShift = 16;

		/// <summary>
		/// Raw packed value from the COM detector, or 0 when iTunes is absent or could not be
		/// queried.
		/// </summary>
		private readonly int _iTunesVersion;

		///<summary>
		/// Ctor
		/// Initializes an ITunesDetector Object.
		///</summary>
		public ITunesDetector(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			// Read first, because the status and the version info are both derived from it.
			_iTunesVersion 	 = GetITunesVersion();
			_status 		 = GetITunesStatus(_iTunesVersion);
			_version 		 = GetVersionInfo((uint)_iTunesVersion);
			_supportedTypes  = new SupportedTypes(new[] { typeof(IMusicTrack), typeof(IMusicPlaylist) });
		}

		/// <summary>
		/// Returns the version in format Xis M.m.br(beta) X = 0: release, X = 1 beta
		/// </summary>
		public override int VersionAsInteger { get { return _iTunesVersion; } }

		///<summary>
		/// Detects the XML file.
		///</summary>
		protected override void InitializeSourceLibraryInfo()
		{
			// The loader is ensured first so that GetLibraryInfo has an instance to call.
			InitializeLibraryLoader();
			_libraryInfo = _libraryLoader.GetLibraryInfo();
		}

		protected override void InitializeLibraryLoader()
		{
			// The ?? operator keeps an existing loader, so repeated initialization reuses one
			// instance; the modifier and change detector below follow the same pattern.
			_libraryLoader = _libraryLoader ?? new ITunesXmlDataSourceLoader();
		}

		protected override void InitializeLibraryModifier()
		{
			_libraryModifier = _libraryModifier ?? new MusicLibraryModifier();
		}

		protected override void InitializeLibraryChangeDetector()
		{
			_libraryChangeDetector = _libraryChangeDetector ?? new Music.MusicLibraryChangeDetector();
		}

		///<summary>
		/// Try and set the _libraryWatcher in order to listen to file changes based on the location and the version#
		///</summary>
		protected override void InitializeLibraryWatcher()
		{
			if (_libraryLoader != null)
			{
				// A new watcher is made only if there is none or the old one is disposed. The cast
				// through object requires the watcher to derive from DisposableBase.
				if (_libraryWatcher == null || ((DisposableBase)(object)_libraryWatcher).IsDisposed)
				{
					// Watches the file location that the loader reports.
					_libraryWatcher = new ITunesXmlDataSourceChangeWatcher(_libraryLoader.DataSourceLocation);
				}
			}
			else
			{
				throw new DataSourceUnavailableException();
			}
		}

		protected override DataSource ConstructDataSource(ILibraryChangeDetector changeDetector, ILibraryModifier modifier, IDataSourceLoader loader,
		                                                  IDataSourceChangeWatcher watcher)
		{
			return new ITunesDataSource(changeDetector, modifier, loader, watcher, _eventAggregator);
		}
		/// <summary>
		/// Sets the status based off of the version
		/// </summary>
		private DataSourceStatus GetITunesStatus(int iTunesVersion)
		{
			// 0 is what GetITunesVersion returns when no install is found, so it maps to
			// NotInstalled; any other value below the threshold is installed but unsupported.
			if (iTunesVersion == 0) return DataSourceStatus.NotInstalled;
			if (iTunesVersion < 124878859) return DataSourceStatus.VersionNotSupported;
			return DataSourceStatus.VersionSupported;
		}

		/// <summary>
		/// Gets the iTunes version.
		/// </summary>
		private int GetITunesVersion()
		{
			int iTunesVersion = 0;
			try 
			{
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Checking for iTunes Version...");
				iTunesDetectorClass detector = new iTunesDetectorClass();
				// When the detector reports iTunes as unavailable, the version stays 0.
				if (detector.IsiTunesAvailable)
				{
					iTunesVersion = detector.iTunesVersion;
				}
			}
			catch (COMException e)
			{
			    // A COM or missing-file error is logged and treated as iTunes not being installed,
			    // leaving the version at 0.
			    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_NOT_INSTALLED);
			}
            catch (FileNotFoundException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_ITUNES_NOT_INSTALLED);
            }
			catch (Exception ex)
			{
				// Any other error is logged and rethrown, so the constructor fails.
				LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ITUNES_NOT_INSTALLED);
				throw;
			}
			return iTunesVersion;
		}

		/// <summary>
		/// Parses the version number
		/// </summary>
		private VersionInfo GetVersionInfo(uint version)
		{
			// Example: 0x0B100005 gives major 0x0B = 11, minor 1, build 0 and revision 5, so the
			// string is 11.1.0.5.
			long majorVersion = (version & majorVersionMask) >> majorVersionShift;
			long minorVersion = (version & minorVersionMask) >> minorVersionShift;
			long buildNumb = (version & buildVersionMask) >> buildVersionShift;
			long revisionNumb = (version & revisionNumbMask);

			// InvariantCulture keeps the formatted string independent of the user's locale.
			string versionString = String.Format(CultureInfo.InvariantCulture,
												 "{0}.{1}.{2}.{3}",
												 majorVersion,
												 minorVersion,
												 buildNumb,
												 revisionNumb);

			return new VersionInfo(versionString);
		}
	}
}
