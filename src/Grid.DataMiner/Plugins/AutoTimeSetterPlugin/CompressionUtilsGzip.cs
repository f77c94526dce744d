/*
 * Compresses and decompresses whole byte arrays in gzip format by passing them through a
 * GZipStream over in-memory streams. TimeCommandFactory compresses outgoing command payloads with
 * Deflate, and TimeCommandSerializer.ReadCommandResult decompresses replies with Inflate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.IO;

namespace Grid.DataMiner.Plugins.AutoTimeSetterPlugin {
    internal class CompressionUtilsGzip {

        public static byte[] Inflate(byte[] compressedBytes) {
            byte[] uncompressedBytes;

            using (var compressedStream = new MemoryStream(compressedBytes))
            using (var uncompressedStream = new MemoryStream()) {
                // The GZipStream is disposed before ToArray so that every decoded byte has been
                // copied. Disposing it also closes compressedStream, which here is only the input.
                using (var gZipStream = new GZipStream(compressedStream, CompressionMode.Decompress)) {
                    gZipStream.CopyTo(uncompressedStream);
                }
                uncompressedBytes = uncompressedStream.ToArray();
            }

            return uncompressedBytes;
        }

        public static byte[] Deflate(byte[] uncompressedBytes) {
            byte[] compressedBytes;

            using (var uncompressedStream = new MemoryStream(uncompressedBytes))
            using (var compressedStream = new MemoryStream()) {
                // Disposing the GZipStream writes the final compressed block and the gzip trailer,
                // so ToArray must come after this block. MemoryStream.ToArray still works after
                // the GZipStream has closed compressedStream.
                using (var gZipStream = new GZipStream(compressedStream, CompressionMode.Compress)) {
                    uncompressedStream.CopyTo(gZipStream);
                }
                compressedBytes = compressedStream.ToArray();
            }

            return compressedBytes;
        }

    }
}
