/*
 * Compresses a string into Base64 text and restores it. CompressString gzips the UTF-8 bytes and
 * prefixes the uncompressed byte count as a 4-byte integer before Base64 encoding;
 * DecompressString reads that count to size its output buffer and inflates the remaining bytes.
 * Both sides use BitConverter, so they share its byte order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DocExchange.Common
{
    public class ZipperUnzipper
    {
        public static String CompressString(String text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // leaveOpen keeps memoryStream usable; disposing the GZipStream first flushes the gzip
            // trailer before the bytes are read back.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {

                gZipStream.Write(buffer, 0, buffer.Length);
            }

            memoryStream.Position = 0;
            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            var gZipBuffer = new byte[compressedData.Length + 4];
            Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            // Example: "abc" is 3 UTF-8 bytes, so the first four bytes hold 3 and the gzip data
            // follows from offset 4.
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        public static String DecompressString(String compressedText)
        {
            var gZipBuffer = Convert.FromBase64String(compressedText);
            using (var memoryStream = new MemoryStream())
            {
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                var buffer = new byte[dataLength];

                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    int read = 0, count;
                    // A single Read may return fewer bytes than asked, so reading loops until
                    // dataLength bytes arrive or the stream ends.
                    while (read < buffer.Length && (count = gZipStream.Read(buffer, read, buffer.Length - read)) > 0)
                        read += count;
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }
    }
}
