namespace Torrora.Media.DataAccess.Accessors
{
	/// <summary>
	/// <see cref="ISyncedItem"/> corresponds to an item that is currently synced on the FENRETO and the SyncTransactions file has an
	/// entry containing this information.
	/// </summary>
	public interface ISyncedItem : IManagedItem
	{
		/// <summary>
		/// Property that tells us the compressed size of an item when it is sent to the device
		/// </summary>
		/// <value>
		/// If the item is sent to the device in the compressed format, the size of the item in compressed format is provided
		/// through this property. If the item is sent to the device in its native format then this should be set to <see cref="IManagedItem.FileSize"/> value.
		/// </value>
		long CompressedSize { get; set; }

		/// <summary>
		/// Property that tells us the signature of this item as read on the source when it was synced with the device
		/// </summary>
		/// <value>
		/// In the SyncTransactions file there is an entry with each item synced representing the signature on the source that identifies the item.
		/// For files - the timestamp when the file was last written or created on the source is an example of a signature for a file. For iPhone each
		/// item has a filename as well as a timestamp that identifies the item uniquely.
		/// </value>
		string SourceSignature { get; }

		// The folder of the file (the media sync engine groups imports by it).
		Torrora.Common.Filesystem.IFullPath ParentPath { get; }


		/// <summary>
		/// AsInfo gives the row form used by ISyncTransactionDataAccess.Update. ParentId is the
		/// parent media reference, which may be absent for items added without one.
		/// </summary>
		SyncTransactionInfo AsInfo { get; }
        IMediaRef ParentId { get; }

		/// <summary>
		/// Property that tells whether the item is sent to the device in the compressed format
		/// </summary>
		/// <returns>
		/// If items are first of all compressed when being sent to the device, then this method will return <code>true</code>.
		/// If items are sent to the device in its native format, then this method will return <code>false</code>.
		/// </returns>
		bool IsCompressed();
	}
}
