using System;
using System.IO;
using System.IO.Compression;

namespace Compression
{
  /// <summary>
  /// Invalid is 0, so a default or unset value is rejected by Compress and Decompress instead of
  /// being treated as an algorithm.
  /// </summary>
  public enum CompressionTypes{
    Invalid=0,
    GZIP,
    LZMA,
    None
  }

  /// <summary>
  /// Centralized compression and decompression. This was created so that I could add easy
  /// support for multiple compression algorithms, and control what compression algorithm is used to
  /// compress permanent data. GZIP is a fast compression algorithm, but doesn't compress data as much as LZMA.
  /// LZMA takes much longer to compress then GZIP, but compresses data signifigantly smaller - 
  /// around 10% smaller. This is very important for permanent data.
  /// </summary>
  public static class Compression
  {
    /// <summary>
    /// Compresses a byte array with the given compression algorithm
    /// </summary>
		public static byte[] Compress(byte[] source, CompressionTypes compressionType)
		{
			if (compressionType == CompressionTypes.GZIP)
			{
				var ms = new MemoryStream();
				// leaveOpen is true so ms stays readable after Close, which writes the GZip footer
				// that must be in ms before it is copied out.
				GZipStream z = new GZipStream(ms, CompressionMode.Compress, true);
				z.Write(source, 0, source.Length);
				z.Close();
				ms.Position = 0;

				var compressed = new byte[ms.Length];
				ms.Read(compressed, 0, compressed.Length);

				// Output layout is a 4-byte decompressed length followed by the GZip data. For
				// example, 1000 source bytes compressing to 300 gives a 304-byte buffer whose
				// first 4 bytes hold 1000.
				var gzBuffer = new byte[compressed.Length + 4];
				Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
				Buffer.BlockCopy(BitConverter.GetBytes(source.Length), 0, gzBuffer, 0, 4);
				return gzBuffer; 
			}
			else if (compressionType == CompressionTypes.LZMA)
			{
				return LZMA.LZMACompression.Compress(source);
			}      
			else if (compressionType == CompressionTypes.None)
			{
				// Returns the same array instance, not a copy.
				return source;
			}
			else
			{
				throw new ApplicationException("Invalid compression algorithm requested");
			}
		}

    /// <summary>
    /// Decompresses a byte array using the given compression algorithm
    /// </summary>
		public static byte[] Decompress(byte[] source, CompressionTypes compressionType)
		{
			if (compressionType == CompressionTypes.GZIP)
			{
				//Wraps the bytestream we have with a GZip decompressor and decompresses it.
				MemoryStream ms = new MemoryStream();
                try
                {
                    // Reads the length prefix written by Compress. A source shorter than 4 bytes
                    // throws ArgumentException, which the InvalidDataException handler below does
                    // not catch.
                    var sz = BitConverter.ToInt32(source, 0);
                    if (sz < 0)
                    {
                        throw new InvalidDataException("Invalid decompressed length in header");
                    }

                    ms.Write(source, 4, source.Length - 4);

                    ms.Position = 0;

                    //Output grows with the data actually decompressed, up to the length given in the header.
                    var output = new MemoryStream();
                    // A length of 0 gives an empty chunk and skips the loop, returning an empty
                    // array.
                    var chunk = new byte[Math.Min(sz, 81920)];
                    var total = 0;
                    using var zip = new GZipStream(ms, CompressionMode.Decompress);
                    int read;
                    // Output is capped at the header length, so decompressed bytes past it are
                    // dropped.
                    while (total < sz && (read = zip.Read(chunk, 0, Math.Min(chunk.Length, sz - total))) > 0)
                    {
                        output.Write(chunk, 0, read);
                        total += read;
                    }
                    if (total < sz)
                    {
                        throw new InvalidDataException("Decompressed data is shorter than the length in header");
                    }
                    return output.ToArray();
                }
                catch(InvalidDataException)
                {
                    //OK, we hit a bug where a datafile wasn't compressed correctly, in the earlier versions of the game. This way
                    //will handle old datafiles.
                    byte[] decompressed = new byte[512000];
                    MemoryStream inputStream = null;
                    MemoryStream outputStream = null;
                    try
                    {
                        // Here the whole source is read as GZip with no length prefix, and output
                        // size is unbounded.
                        inputStream = new MemoryStream(source);
                        outputStream = new MemoryStream();
                        using (GZipStream zip = new GZipStream(inputStream, CompressionMode.Decompress))
                        {
                            int bytesRead = 0;
                            while ((bytesRead = zip.Read(decompressed, 0, decompressed.Length)) > 0)
                            {
                                outputStream.Write(decompressed, 0, bytesRead);
                            }
                        }
                    }
                    finally
                    {
                        if (inputStream != null)
                        {
                            inputStream.Close();
                        }
                    }

                    return outputStream.ToArray();
                }
                finally
                {
                    if (ms != null)
                    {
                        ms.Close();
                    }
                }
			}
			else if (compressionType == CompressionTypes.LZMA)
			{
				return LZMA.LZMACompression.Decompress(source);
			}      
			else if (compressionType == CompressionTypes.None)
			{
				return source;
			}
			else
			{
				throw new ApplicationException("Invalid decompression algorithm requested");
			}
		}
  }
}
