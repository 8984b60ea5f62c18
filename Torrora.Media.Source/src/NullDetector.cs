/*
 * Stands in for an absent data source: it reports NotInstalled, an empty version and zero, no
 * library info and no supported types. CreateDataSource returns null, and initialization does
 * nothing.
 */
namespace Torrora.Media.Source {
	using Torrora.Common.Utilities;

    internal sealed class NullDetector :DisposableBase, IDataSourceDetector
    {
        #region IDataSourceDetector
        public DataSourceStatus Status 
        {
            get { return DataSourceStatus.NotInstalled; }
        }

        public VersionInfo Version
        {
            get { return new VersionInfo(); }
        }

        public int VersionAsInteger
        {
            get { return 0; }
        }

        public LibraryInfo LibraryInfo
        {
            get { return null; }
        }

        public SupportedTypes SupportedTypes {
            // A new empty SupportedTypes is built on each read.
            get { return new SupportedTypes(new System.Type[0]); }

        }

        public void InitializeLibraryInfo()
        {
        }

        public DataSource CreateDataSource()
        {
            return null;
        }
        #endregion
    }
}
