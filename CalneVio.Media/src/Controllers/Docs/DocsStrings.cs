using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.VisualMedia;

namespace CalneVio.Media.Controllers.Docs
{
	/// <summary>
	/// DocsStrings
	/// </summary>
	public struct DocsStrings : IVisualMediaStrings
	{
		#region Properties (15)

		// Public Properties (15) 

		/// <summary>
		/// FileItem
		/// </summary>
		public string FileItem
		{
			get
			{
				// Every property reads the current Language resource on each call, so the text
				// follows the active UI culture and nothing is cached in the struct.
				return Language.___Document;
			} //get
		} //FileItem

		/// <summary>
		/// FileItemsLowerCase
		/// </summary>
		public string FileItemsLowerCase
		{
			get
			{
				return Language.___DocumentsLowerCase;
			} //get
		} //FileItemsLowerCase

		/// <summary>
		/// AllFileItems
		/// </summary>
		public string AllFileItems
		{
			get
			{
				return Language.___AllDocuments;
			} //get
		} //AllFileItems

		/// <summary>
		/// FileItemCount
		/// </summary>
		public string FileItemCount
		{
			get
			{
				return Language.___DocumentCount;
			} //get
		} //FileItemCount

		/// <summary>
		/// FileItemCountSingle
		/// </summary>
		public string FileItemCountSingle
		{
			get
			{
				return Language.___DocumentCountSingle;
			} //get
		} //FileItemCountSingle

		/// <summary>
		/// FileItemCountSingleFiltered
		/// </summary>
		public string FileItemCountSingleFiltered
		{
			get
			{
				return Language.___DocumentCountSingleFiltered;
			} //get
		} //FileItemCountSingleFiltered

		/// <summary>
		/// FileItemCountFormat2
		/// </summary>
		public string FileItemCountFormat2
		{
			get
			{
				return Language.___DocumentCountFormat2;
			} //get
		} //FileItemCountFormat2

		/// <summary>
		/// FileItemCountNoBracketsSingle
		/// </summary>
		public string FileItemCountNoBracketsSingle
		{
			get
			{
				return Language.___DocumentCountNoBracketsSingle;
			} //get
		} //FileItemCountNoBracketsSingle

		/// <summary>
		/// FileItemCountNoBracketsFormat1
		/// </summary>
		public string FileItemCountNoBracketsFormat1
		{
			get
			{
				return Language.___DocumentCountNoBracketsFormat1;
			} //get
		} //FileItemCountNoBracketsFormat1

		/// <summary>
		/// AddFolderDescription
		/// </summary>
		public string AddFolderDescription
		{
			get
			{
				return Language.___AddDocumentFolderDescription;
			} //get
		} //AddFolderDescription

		/// <summary>
		/// InvalidFolder
		/// </summary>
		public string InvalidFolder
		{
			get
			{
				return Language.___InvalidDocumentFolder;
			} //get
		} //InvalidFolder

		/// <summary>
		/// InvalidFolderLabel
		/// </summary>
		public string InvalidFolderLabel
		{
			get
			{
				return Language.___InvalidDocumentFolderLabel;
			} //get
		} //InvalidFolderLabel

		/// <summary>
		/// NoFileItemsInFolder
		/// </summary>
		public string NoFileItemsInFolder
		{
			get
			{
				return Language.___NoDocumentsInFolder;
			} //get
		} //NoFileItemsInFolder

		/// <summary>
		/// NoFileItemsInAllItemsList
		/// </summary>
		public string NoFileItemsInAllItemsList
		{
			get
			{
				return Language.___NoDocumentsInAllItemsList;
			} //get
		} //NoFileItemsInAllItemsList

		/// <summary>
		/// NoFilesMatchSearch
		/// </summary>
		public string NoFilesMatchSearch
		{
			get
			{
				return Language.___NoDocumentsMatchSearch;
			} //get
		} //NoFilesMatchSearch

		/// <summary>
		/// DataSourceLoadFailed
		/// </summary>
		public string DataSourceLoadFailed
		{
			get
			{
				// This resource name has four leading underscores, unlike the others; it is used
				// as it stands.
				return Language.____ContextualNotificationDataSourceLoadFailedDocuments;
			} //get
		} //DataSourceLoadFailed

		/// <summary>
		/// SyncOffMessage
		/// </summary>
		public string SyncOffMessage
		{
			get
			{
				return Language.___SyncOffNotificationDocuments;
			} //get
		} //SyncOffMessage

		#endregion Properties

		#region Methods (5)

		// Public Methods (5) 

		/// <summary>
		/// GetAddListFromRemoveableMediaFailedString
		/// </summary>
		/// <param name="folderString">string</param>
		/// <returns>string</returns>
		public string GetAddListFromRemoveableMediaFailedString( string folderString )
		{
			// Each of these methods passes folderString as argument 0. The resource text must hold
			// a {0} placeholder, and a higher index would throw a FormatException.
			return string.Format( Language.___AddRemoveableDocumentFolderError, folderString );
		} //GetAddListFromRemoveableMediaFailedString

		/// <summary>
		/// GetAddListUnAuthorizedAccessFailedString
		/// </summary>
		/// <param name="folderString">string</param>
		/// <returns>string</returns>
		public string GetAddListUnAuthorizedAccessFailedString( string folderString )
		{
			return string.Format( Language.___AddUnAuthorizedAccessDocumentFolderError, folderString );
		} //GetAddListUnAuthorizedAccessFailedString

		/// <summary>
		/// GetAddListAlreadyExistsFailedString
		/// </summary>
		/// <param name="folderString">string</param>
		/// <returns>string</returns>
		public string GetAddListAlreadyExistsFailedString( string folderString )
		{
			return string.Format( Language.___AddAlreadyExistingDocumentFolderError, folderString );
		} //GetAddListAlreadyExistsFailedString

		/// <summary>
		/// GetAddListGallaViaFolderFailedString
		/// </summary>
		/// <param name="folderString">string</param>
		/// <returns>string</returns>
		public string GetAddListGallaViaFolderFailedString( string folderString )
		{
			return string.Format( Language.___AddFolderExistsOnGallaViaDocumentFolderError, folderString );
		} //GetAddListGallaViaFolderFailedString

		/// <summary>
		/// GetUnexpectedFailureString
		/// </summary>
		/// <param name="folderString">string</param>
		/// <returns>string</returns>
		public string GetUnexpectedFailureString( string folderString )
		{
			return string.Format( Language.___AddFolderUnexpectedError, folderString );
		} //GetUnexpectedFailureString

		#endregion Methods
	}
}
