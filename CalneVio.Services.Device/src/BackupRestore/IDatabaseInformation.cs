using System;
using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Base interface that provides summary information about a specific database contained
	/// on a device.
	/// </summary>
	public interface IDatabaseInformation
    {
		/// <summary>
		/// Gets the name of the database
		/// </summary>
		String Name { get; } 

		/// <summary>
		/// Gets the display name of the database
		/// </summary>
		String DisplayName { get; }

		/// <summary>
		/// Gets the total number of records in the database
		/// </summary>
		UInt32 NumRecords { get; }

		/// <summary>
		/// Gets the total size in bytes of the database
		/// </summary>
		UInt64 Size { get; } 

		// Category information the callers use.
		CategoryType Type { get; }

		CategoryState State { get; set; }

		CategoryPerimeterType PerimeterType { get; }

		string KeyId { get; }

		List<string> KeyIdList { get; }

		List<ISubCategory> SubCategoryList { get; }
    }
}
