/*
 * Serializes a T to JSON and writes it to a file, calling EnsureExists on the parent first.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Format.JSON {
	public class JsonMediaWriter<T> where T : class {
		public void Write(IFilePath filePath, T item) {
			filePath.Parent.EnsureExists();

			// The object is serialized into memory first, so a serializer failure happens before
			// Create touches the target file.
			using (var stream = new MemoryStream()) {
				_formatter.WriteObject(stream, item);

				string jsonString = Encoding.UTF8.GetString(stream.ToArray());

				using (Stream file = filePath.Create()) {
					byte[] buffer = Encoding.UTF8.GetBytes(jsonString);
					file.Write(buffer, 0, buffer.Length);
				}
			}
		}

		readonly DataContractJsonSerializer _formatter = new DataContractJsonSerializer(typeof(T));
	}
}
