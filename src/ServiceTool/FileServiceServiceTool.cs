/*
 * Reads and writes objects as XML with an XmlSerializer for the given type, optionally through a
 * GZip stream. Open must use the same type and compression as Save for a file to round-trip; a
 * GZip file read with None, or the reverse, fails to parse and throws. A missing file makes Open
 * throw instead of returning null.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;

namespace Advanced.FileProcessing.ServiceTool
{
    public class FileServiceServiceTool : IFileService
    {

        public object Open(string filename, Type type, FileCompression compression) {
            object ret = null;
            XmlSerializer mySerializer = new XmlSerializer(type);
            using (FileStream myFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                if(compression == FileCompression.GZip)
                {
                    ret = Decompress(myFileStream, mySerializer);
                }
                else
                {
                    // With XmlResolver set to null, no external DTDs or entities are fetched while
                    // reading.
                    XmlTextReader reader = new XmlTextReader(myFileStream) { XmlResolver = null };
                    ret = mySerializer.Deserialize(reader);
                }
            }
            return ret;
        }

        public void Save(string filename, Type type, FileCompression compression, object obj)
        {
            XmlSerializer mySerializer = new XmlSerializer(type);
            if (compression == FileCompression.GZip) {
                // FileMode.Create replaces any existing file.
                FileStream myFileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                Compress(myFileStream, mySerializer, obj);
                // Disposing the GZipStream in Compress has already closed this stream, and Close
                // on a closed FileStream does nothing.
                myFileStream.Close();
            }
            else
            {
                // StreamWriter overwrites the file and writes UTF-8.
                using (TextWriter writer = new StreamWriter(filename))
                {
                    mySerializer.Serialize(writer, obj);
                }
            }
        }
        private void Compress(FileStream file_stream, XmlSerializer serializer,object obj)
        {
     
            // Disposing the GZipStream writes the end of the compressed data and, because
            // leaveOpen is not set, also closes file_stream.
            using (GZipStream compression = new GZipStream(file_stream, CompressionMode.Compress))
            {
                serializer.Serialize(compression, obj);
                compression.Close();
            }
        }

        private object Decompress(FileStream file_stream, XmlSerializer serializer)
        {
            object ret = null;
            // Decompresses while reading, so the serializer sees plain XML.
            using (var compressionStream = new GZipStream(file_stream,
                    CompressionMode.Decompress))
            {
                ret=serializer.Deserialize(compressionStream);
                compressionStream.Close();
            }
            return ret;
        }



    }
}
