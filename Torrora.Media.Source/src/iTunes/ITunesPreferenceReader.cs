/*
 * Reads the player's preferences plist from the roaming application-data folder and extracts the
 * library XML location. ReadPreferences walks the XML to the "User Preferences" key, steps to the
 * dict that follows it, and scans that dict's keys. The location is stored as base64 bytes, which
 * are decoded as UTF-16 text. GetiTunesLibraryFolder turns the result into a folder, falling back
 * to My Music\iTunes when no location was read.
 */
using System.IO;
using System.Xml;
using System.Text;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.iTunes
{
	public static class ITunesPreferenceReader
	{
		/// <summary>
		/// The const below can be used before its declaration because it is a compile-time
		/// constant.
		/// </summary>
		static readonly IFilePath _preferencesFile =
			new FolderPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData))
				.Combine<IFilePath>(preferencesPath);
		const string preferencesPath = @"Apple Computer\iTunes\iTunesPrefs.xml";
		
		/// <summary>
		/// The folder of the library XML file (where the player keeps its artwork cache); the player's default
		/// folder under My Music when the preferences name none.
		/// </summary>
		public static IFolderPath GetiTunesLibraryFolder()
		{
			var location = ReadPreferences().LibraryXMLLocation;
			return location != null ? new FilePath(location).Parent
				: new FolderPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic)).Combine<IFolderPath>("iTunes");
		}

		public static ITunesPreferences ReadPreferences()
		{
			ITunesPreferences preferences = new ITunesPreferences();
			
			try
			{
#pragma warning disable 612,618
				using(XmlTextReader reader = new XmlTextReader(_preferencesFile.OpenRead()))
#pragma warning restore 612,618
				{
					// A null resolver keeps the reader from fetching external resources named in
					// the file.
					reader.XmlResolver = null;
					
					FindUserPreferences(reader);
					// FindUserPreferences leaves the reader just past the matching key, so the
					// next dict sibling is that key's value.
					reader.ReadToNextSibling("dict");
					ProcessUserPreferences(reader, preferences);
					
					reader.Close();
				}
			}
			catch(XmlException)
			{
			}
			catch(IOException)
			{
			}

			return preferences;
		}
		
		private static void ProcessUserPreferences(XmlReader reader, ITunesPreferences preferences)
		{
			if(reader.ReadToDescendant("key"))
			{
				do
				{
					// Reading the content also moves the reader past the key, so the sibling
					// search in the loop condition starts after it.
					string key = reader.ReadElementContentAsString();
					
					// Read the value of the key
                    if (key.StartsWith("iTunes Library XML Location"))
					{
						reader.ReadToNextSibling("data");
						// The buffer caps the decoded data at 1050 bytes, which is 525 UTF-16
						// characters.
						byte[] location = new byte[1050];
						int numBytes = reader.ReadElementContentAsBase64(location, 0, 1050);
						preferences.LibraryXMLLocation = Encoding.Unicode.GetString(location, 0, numBytes).Trim();
				}
				} while(reader.ReadToNextSibling("key"));
			}
		}

		private static void FindUserPreferences(XmlReader reader)
		{
			reader.ReadToDescendant("dict");
			reader.ReadToDescendant("key");
			while(!reader.ReadElementContentAsString().Equals("User Preferences"))
			{
				reader.ReadToNextSibling("key");
			}
		}
	}

	public class ITunesPreferences
	{
		private string _libraryXMLLocation;
		
		public ITunesPreferences()
		{
			this._libraryXMLLocation = null;
		}
		
		public string LibraryXMLLocation
		{
			get{return _libraryXMLLocation;}
			set{_libraryXMLLocation = value;}
		}
	}
}
