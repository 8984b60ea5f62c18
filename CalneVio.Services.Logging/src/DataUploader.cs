using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace CalneVio.Services.Logging
{
    /// <summary>
    /// Used to upload Data to the Servers
    /// </summary>
    public class DataUploader
    {
        /// <summary>
        /// Constructor. Takes the Urls to upload the Data to
        /// </summary>
        /// <param name="urls">Urls to Upload to</param>
        public DataUploader(string[] urls)
        {
            _urls = urls;
        }
        /// <summary>
        /// Method to Upload the Data to each of the urls.	
        /// </summary>
        public bool Upload(DataSet data)
        {
            MemoryStream dataStream = MakeDataStream(data);
            bool success = UploadDataFile(dataStream);
            dataStream.Close();
             
            return success;
        }

        #region PRIVATE

        /// <summary>
        /// Method to convert the Data in a DataSet to pipe-delimited text and return Stream
        /// </summary>
        private MemoryStream MakeDataStream(DataSet dataSet)
        {
            var stream = new MemoryStream();
            var sb = new StringBuilder();

            //get the MAX number of columns in all datasets
            int maxColumns = 0;
            foreach (DataTable dt in dataSet.Tables)
            {
                if (dt.Columns.Count > maxColumns)
                {
                    maxColumns = dt.Columns.Count;
                }
            }

            //At least three for Batch, Table Title, Row Count
            if (maxColumns < 3)
            {
                maxColumns = 3;
            }

            foreach (DataTable dt in dataSet.Tables)
            {
                //Add Table Title, and Row Count   -- Batch, Status, <Batches>
                string tableHeader = string.Format("Batch|{0}|{1}{2}{3}", dt.TableName, dt.Rows.Count, GetCharLine('|', maxColumns - 3), Environment.NewLine);
                sb.Append(tableHeader);

                //Add Headers
                string headers = "";
                for (int x = 0; x < dt.Columns.Count; x++)
                {
                    if (x == dt.Columns.Count - 1)
                        headers += dt.Columns[x].ColumnName;
                    else
                        headers = headers + dt.Columns[x].ColumnName + "|";
                }

                // Example: 2 columns with maxColumns 5 gives "A|B|||", three more separators to
                // match the full width.
                headers += GetCharLine('|', maxColumns - dt.Columns.Count);  //pad with extras
                headers += Environment.NewLine;
                sb.Append(headers);

                //Add rows
                for (int rowItems = 0; rowItems < dt.Rows.Count; rowItems++)
                {
                    string rowLine = "";
                    // Each row always yields maxColumns fields. A short table gets one "|" per
                    // missing column, so every line has the same number of separators as the table
                    // header line.
                    for (int colItems = 0; colItems < maxColumns; colItems++)
                    {
                        // When the table is full width, the last field is written without a
                        // trailing "|". When it is narrower, the last slot is skipped here and the
                        // earlier padding already supplies the separators.
                        if (colItems == maxColumns - 1)
                        {
                            //Last item.  Need to see if adding extras
                            //if headers are full length, then pass put all items
                            if (maxColumns == dt.Columns.Count)
                            {
                                if (dt.Rows[rowItems][colItems] is DateTime)
                                {
                                    // Dates use the sortable "s" format with the invariant
                                    // culture, e.g. 2010-03-04T05:06:07, so the text does not
                                    // depend on local settings.
                                    rowLine += ((DateTime)dt.Rows[rowItems][colItems]).ToString("s", CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    var cellText = dt.Rows[rowItems][colItems].ToString();
                                    // A "|" inside a value is written as "!" so the value cannot
                                    // add an extra field.
                                    rowLine += cellText.Replace('|', '!');
                                }
                            }
                        }
                        else if (colItems < dt.Columns.Count)
                        {
                            if (dt.Rows[rowItems][colItems] is DateTime)
                            {
                                rowLine += ((DateTime)dt.Rows[rowItems][colItems]).ToString("s", CultureInfo.InvariantCulture) + "|";
                            }
                            else
                            {
                                var cellText = dt.Rows[rowItems][colItems].ToString();
                                rowLine += cellText.Replace('|', '!') + "|";
                            }
                        }
                        else
                        {
                            rowLine += "|"; //pad with extras
                        }
                    }
                    sb.Append(rowLine + Environment.NewLine);
                }
            }

            // Dispose the Stream and rethrow if we get any exceptions
            try
            {
                // Only this write is guarded: if it throws, the stream is disposed before the
                // exception is rethrown, so the caller never gets a half-built stream.
                stream.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, Encoding.UTF8.GetByteCount(sb.ToString()));
            }
            catch (Exception)
            {
                stream.Dispose();
                throw;
            }
            return stream;
        }
        /// <summary>
        /// Method to use an HttpWebRequest to Send the Stream to each Server.
        /// </summary>
        private bool UploadDataFile(MemoryStream memoryStream)
        {
            var success = false;

            try
            {
                // Read in the Bytes from the Stream in 64k chunks, writing to the Web Server as it goes.
                int bytes = -1;
                int bufferSize = 65536;
                var buffer = new byte[bufferSize];

                // For each URL
                foreach (string url in _urls)
                {
                    try
                    {
                        // set the stream back to start
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        req.Method = "POST";
                        req.ServicePoint.ConnectionLimit = 10;
                        // ContentLength has to be set before GetRequestStream, and it has to equal
                        // the number of bytes written.
                        req.ContentLength = memoryStream.Length;

                        Stream requestStream = req.GetRequestStream();
                        while ((bytes = memoryStream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            // Write data to the Web Server as we read from the Stream
                            requestStream.Write(buffer, 0, bytes);
                        }

                        // Close the Request Stream as we have now finished
                        requestStream.Close();
                        // Fetch the response so an error status throws and the connection is released
                        req.GetResponse().Close();
                        // Set after the first URL that completes. Any failure throws out of the
                        // loop, so a true return means every URL was written.
                        success = true;
                    }
                    catch (Exception )
                    { //Does not signal status.  Let Copier Handler do this.  THROW again.
                        throw; 
                    }

                }
            }
            catch (Exception)
            { //Does not signal status.  Let Copier Handler do this.  THROW again.
                throw;
            }

            // Upload successful
            return success;
        }

        private string[] _urls;

        /// <summary>
        /// Returns len copies of ch. A zero or negative len gives an empty string.
        /// </summary>
        private static string GetCharLine(char ch, int len)
        {
            string retVal = string.Empty;
            for (int x = 0; x < len; x++)
            {
                retVal = retVal + ch;
            }
            return retVal;
        }

        #endregion PRIVATE
    }
}
