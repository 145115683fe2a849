// Stand-in for the common helper library (not the real one): serializing to files and reading separated
// text files. JSON is written by Newtonsoft.Json, which honours data contracts and their IsReference.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ConetCommon.Utilities.Helpers
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>Format of a serialized file</summary>
        public enum SerializeFormat
        {
            /// <summary>JSON of the data contract members; a contract with IsReference is written once and referred to</summary>
            JsonDataContract
        }

        /// <summary>
        /// Writes data with its format version and comment to a file.
        /// </summary>
        /// <param name="settings">JsonSerializerSettings, or null for the default ones</param>
        /// <returns>false when the file could not be written</returns>
        public static bool Serialize<T>(T data, string path, SerializeFormat format, Version version, string comment, object settings)
        {
            try
            {
                var file = new SerializedFile<T> { Version = version.ToString(), Comment = comment, Data = data };
                File.WriteAllText(path, JsonConvert.SerializeObject(file, Formatting.Indented, settings as JsonSerializerSettings), Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads data written by Serialize.
        /// </summary>
        /// <param name="version">Newest format version read; a file of another major version or a newer one is refused</param>
        /// <param name="comment">Comment the file must carry, or empty for any</param>
        /// <returns>The data, or default when the file cannot be read or is refused</returns>
        public static T Deserialize<T>(string path, SerializeFormat format, Version version, string comment)
        {
            try
            {
                var file = JsonConvert.DeserializeObject<SerializedFile<T>>(File.ReadAllText(path, Encoding.UTF8));
                var fileVersion = Version.Parse(file.Version);
                if (fileVersion.Major != version.Major || fileVersion > version || (!string.IsNullOrEmpty(comment) && file.Comment != comment))
                {
                    return default(T);
                }
                return file.Data;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Reads a text file and splits each line at the separator.
        /// </summary>
        public static List<string[]> ReadSeparatedFile(string path, char separator)
        {
            return File.ReadAllText(path, Encoding.UTF8)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Select(x => x.Split(separator))
                .ToList();
        }

        /// <summary>
        /// What a serialized file holds.
        /// </summary>
        [DataContract]
        private class SerializedFile<T>
        {
            [DataMember]
            public string Version { get; set; }

            [DataMember]
            public string Comment { get; set; }

            [DataMember]
            public T Data { get; set; }
        }
    }
}
