/*
 * Empty placeholder used as the documents discovery screen's additional content.
 */
namespace CalneVio.Documents.ViewModel
{
	internal class DocumentsDiscoveryContentViewModel
	{
		#region Public Constructors

		public DocumentsDiscoveryContentViewModel ()
		{
		}

		#endregion // Public Constructors
	} // class
} // ns
