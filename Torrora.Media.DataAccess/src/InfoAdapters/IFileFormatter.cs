/*
 * Declares converting rows and tables to text lines and splitting a line back into property
 * values.
 */
using System.Data;

namespace Torrora.Media.DataAccess.InfoAdapters
{
	public interface IFileFormatter
	{
		string FormatDataRow(DataRow row);
		string FormatDataTable(DataTable datatable);
		string[] ParseLine(string line, int numberOfProperties);
	}
}
