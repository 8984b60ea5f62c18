using System;
using System.Data;
using System.Text;
using Torrora.Common.Utilities;

namespace Torrora.Media.DataAccess.InfoAdapters
{
    /// <summary>
    /// Converts rows to and from delimited text; byte arrays travel as Base64 so their bytes cannot
    /// collide with the delimiter.
    /// </summary>
    public static class CustomDataRowExtension
    {
        /// <summary>
        /// Transforms a DataRow into a string based on a given delimiter and its data type.
        /// </summary>
        /// <param name="dataRow">The data row being transformed into a delimited string</param>
        /// <param name="pipeDelimeter">The delimiter used for the string</param>
        /// <returns>Returns a string representation of the data row.</returns>
        public static string ToDelimitedString(this System.Data.DataRow dataRow, char pipeDelimeter)
        {
            Validate.AssertNotNull(pipeDelimeter);

            StringBuilder sb = new StringBuilder();
            // row counts from 1 so the delimiter goes between values and not after the last one:
            // three values give "a|b|c".
            int col = 0, row = 1;
            foreach (Object o in dataRow.ItemArray)
            {
                // Null and DBNull both become an empty field, so the two cannot be told apart
                // after a round trip.
                if (o is DBNull || o == null)
                {
                    sb.Append(String.Empty);
                }
                else if (dataRow.Table.Columns[col].DataType != typeof(byte[]))
                {
                    sb.Append(o.ToString());
                }
                else
                {
                    sb.Append(System.Convert.ToBase64String((byte[])o));
                }

                //Append the delimiter.
                if (row < dataRow.ItemArray.Length)
                {
                    sb.Append(pipeDelimeter);
                }

                col++; row++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Add an array of objects to the data row.
        /// </summary>
        /// <param name="dataRow">The dataRow to extend</param>
        /// <param name="values">The array of objects to assign to the data row's cols.</param>
        public static void AddObjects(this DataRow dataRow, object[] values)
        {
            // Values are matched to columns by position, so the array must have exactly one value
            // per column.
            Validate.AssertIsTrue<ArgumentException>(values.Length == dataRow.Table.Columns.Count);

            // Get ready
            int rowIndex = 0;
            DataColumn column;
            string stringValue;
            foreach (DataColumn c in dataRow.Table.Columns)
            {
                column = (DataColumn)c;
                // Every value goes through ToString, so a null entry throws here.
                stringValue = values[rowIndex].ToString();

                // Assign value
                if (column.DataType == typeof(byte[]))
                {
                    dataRow[column] = System.Convert.FromBase64String(stringValue);
                }
                else if (column.DataType == typeof(uint))
                {
                    // Parse failures or out-of-range text throw from Convert and leave the earlier
                    // columns already assigned.
                    dataRow[column] = System.Convert.ToUInt32(stringValue);
                }
                else if (column.DataType == typeof(ulong))
                {
                    dataRow[column] = System.Convert.ToUInt64(stringValue);
                }
                else if (column.DataType == typeof(int))
                {
                    dataRow[column] = System.Convert.ToInt32(stringValue);
                }
                else if (column.DataType == typeof(long))
                {
                    dataRow[column] = System.Convert.ToInt64(stringValue);
                }
                else if (column.DataType == typeof(decimal))
                {
                    dataRow[column] = System.Convert.ToDecimal(stringValue);
                }
                else
                {
                    // Column types not listed above are assigned the raw string.
                    dataRow[column] = stringValue;
                }
                rowIndex++;
            }
        }
    }
}
