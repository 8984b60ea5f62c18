/*
 * Writes each row as one pipe-separated line and splits lines back apart at pipes.
 */
using System;
using System.Data;
using System.Text;

namespace Torrora.Media.DataAccess.InfoAdapters
{
	public class PipeFileFormatter : IFileFormatter
	{
		private readonly char[] _pipeDelimeter = new char[] {'|'};

		public string FormatDataRow(DataRow row)
		{
			return row.ToDelimitedString(_pipeDelimeter[0]);
		}

		public string FormatDataTable(DataTable dataTable)
		{
			StringBuilder sb = new StringBuilder();

			foreach (DataRow row in dataTable.Rows)
			{
				sb.AppendLine(FormatDataRow(row));
			}

			return sb.ToString();
		}

		public string[] ParseLine(string line, int numberOfProperties)
		{
			// The count limit keeps extra pipes in the last field. With 3 properties, a|b|c|d
			// gives a, b and c|d, while a|b gives only 2 fields.
			string[] properties = line.Split(_pipeDelimeter, numberOfProperties);

			return properties;
		}
	}
}
