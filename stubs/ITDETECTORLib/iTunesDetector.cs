// Stand-in for the iTunes detector COM library (ITDETECTORLib) that iTunes installs. It finds iTunes where the
// iTunes stand-in (stubs/iTunesLib) keeps it: the library file named by the setting "iTunes.Library" (appSettings
// key, or the ITUNES_LIBRARY environment variable), whose root carries the iTunes version ("10.5.0.142").
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace ITDETECTORLib
{
    public interface IiTunesDetector
    {
        bool IsiTunesAvailable { get; }
        int iTunesVersion { get; }
    }

    [Guid("5D7B1A3E-2C4F-4E8A-9B61-0F3C2A7D9E15")]
    public class iTunesDetectorClass : IiTunesDetector
    {
        private readonly string _version;

        public iTunesDetectorClass()
        {
            string path = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            if (string.IsNullOrEmpty(path))
            {
                path = ConfigurationManager.AppSettings["iTunes.Library"];
            }
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                _version = (string)XDocument.Load(path).Root.Attribute("version");
            }
        }

        public bool IsiTunesAvailable
        {
            get { return _version != null; }
        }

        /// <summary>
        /// The version packed as 8 bits major, 4 bits minor, 4 bits build and the low 8 bits for the last part.
        /// </summary>
        public int iTunesVersion
        {
            get
            {
                if (_version == null)
                {
                    return 0;
                }
                Version v = new Version(_version);
                return (v.Major << 24) | ((v.Minor & 0xF) << 20) | ((v.Build & 0xF) << 16) | (Math.Max(v.Revision, 0) & 0xFF);
            }
        }
    }
}
