using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace LZMA
{
  /// <summary>
  /// LZMA compression in the .lzma ("LZMA alone") layout: the 5 coder property bytes, the
  /// uncompressed length as 8 little-endian bytes, then the LZMA stream. The coder is SharpCompress's.
  /// </summary>
  public static class LZMACompression
  {
    /// <summary>
    /// Compresses a byte array with LZMA
    /// </summary>
		public static byte[] Compress(byte[] source)
		{
			var encoded = new MemoryStream();
			byte[] properties;
			using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, encoded))
			{
				properties = lzma.Properties;
				lzma.Write(source, 0, source.Length);
			}

			var output = new MemoryStream();
			output.Write(properties, 0, properties.Length);
			output.Write(BitConverter.GetBytes((long)source.Length), 0, 8);
			encoded.WriteTo(output);
			return output.ToArray();
		}

    /// <summary>
    /// Decompresses a byte array written by Compress, up to the length in its header
    /// </summary>
		public static byte[] Decompress(byte[] source)
		{
			var length = BitConverter.ToInt64(source, 5);
			if (length == 0)
			{
				//The coder refuses an empty stream, so there is nothing to decode.
				return new byte[0];
			}

			var properties = new byte[5];
			Buffer.BlockCopy(source, 0, properties, 0, 5);
			var decoder = new Decoder();
			decoder.SetDecoderProperties(properties);

			var input = new MemoryStream(source, 13, source.Length - 13);
			var output = new MemoryStream();
			decoder.Code(input, output, input.Length, length, null);
			return output.ToArray();
		}
  }
}
