/*
 * Extension methods that compress a byte array into gzip format and expand gzip data back into
 * bytes, all in memory.
 */
using System.IO;
using System.IO.Compression;

namespace CompressionUtils
{
    public static class Gzip
    {
        public static byte[] Deflate(this byte[] uncompressedBytes)
        {
            using (MemoryStream memSource = new MemoryStream(uncompressedBytes))
            using (MemoryStream msDest = new MemoryStream())
            {
                // Disposing this stream writes the gzip trailer, so the result must be read after
                // this block; ToArray still returns the bytes once the MemoryStream is closed.
                using (GZipStream gzipStr = new GZipStream(msDest, CompressionMode.Compress))
                {
                    memSource.CopyTo(gzipStr);
                }

                return msDest.ToArray();
            }
        }

        public static byte[] Inflate(this byte[] compressedBytes)
        {
            using (MemoryStream msCompressed = new MemoryStream(compressedBytes))
            using (MemoryStream msTarget = new MemoryStream())
            {
                // Input that is not gzip data makes the copy throw.
                using (GZipStream gzipStr = new GZipStream(msCompressed, CompressionMode.Decompress))
                {
                    gzipStr.CopyTo(msTarget);
                }

                return msTarget.ToArray();
            }
        }
    }
}
