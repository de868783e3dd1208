/*
 * Reads and writes XML text. Parsing keeps whitespace and ignores DTDs. Serializing produces
 * indented UTF-8 with an XML declaration and no byte-order mark. SaveXmlFile creates the target
 * directory if needed, then writes the serialized string.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace App.Notifications
{
    public static class XmlHelpers
    {
        // Pre-configured settings to avoid repeated instantiation
        private static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings { IgnoreWhitespace = false, DtdProcessing = DtdProcessing.Ignore };

        /// <summary>
        /// Parses an XML string while preserving formatting and comments.
        /// </summary>
        public static XDocument ParseXml(string xml) {
            // DtdProcessing.Ignore skips a DOCTYPE instead of throwing, which the default Prohibit
            // setting would do.
            using var reader = XmlReader.Create(new StringReader(xml), ReaderSettings);
            return XDocument.Load(reader, LoadOptions.PreserveWhitespace);
        }

        public static XDocument LoadXmlFile(string path) => ParseXml(File.ReadAllText(path, Encoding.UTF8));

        /// <summary>
        /// Serializes an XDocument to an indented string.
        /// </summary>
        public static string ToXmlString(XDocument doc) {
            using var stream = new MemoryStream();
            var settings = new XmlWriterSettings {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                IndentChars = BindingMetadata.Messages.kul(),
                OmitXmlDeclaration = false
            };

            using (var writer = XmlWriter.Create(stream, settings)) {
                doc.Save(writer);
                writer.Flush();
            }
            // Decoding with the same BOM-less UTF-8 as the writer returns the text exactly as
            // written.
            return new UTF8Encoding(false).GetString(stream.ToArray());
        }

        public static void SaveXmlFile(XDocument doc, string path) {
            string directory = Path.GetDirectoryName(path);
            // A bare file name yields an empty directory, so nothing is created and the path
            // resolves against the current directory.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            string val = ToXmlString(doc);
            File.WriteAllText(path, val, new UTF8Encoding(false));
        }
    }
}
