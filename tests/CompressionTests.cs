using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Compression;
using Xunit;

namespace Compression.Tests
{
  /// <summary>
  /// One test a job of Compression.Compress and Decompress, then the error path the GZIP job rests on.
  /// </summary>
  public class CompressionTests
  {
    private static readonly byte[] Text = Encoding.UTF8.GetBytes(string.Join("\n", Enumerable.Range(1, 3000)));

    private static byte[] Gunzip(byte[] data)
    {
      var output = new MemoryStream();
      using (var zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
      {
        zip.CopyTo(output);
      }
      return output.ToArray();
    }

    /// <summary>
    /// GZIP output is the source length as 4 little-endian bytes and a gzip stream, and it round-trips.
    /// </summary>
    [Fact]
    public void GzipRoundTripsWithLengthHeader()
    {
      foreach (var source in new[] { Text, new byte[0] })
      {
        var compressed = Compression.Compress(source, CompressionTypes.GZIP);
        Assert.Equal(source.Length, BinaryPrimitives.ReadInt32LittleEndian(compressed));
        Assert.Equal(source, Gunzip(compressed.Skip(4).ToArray()));
        Assert.Equal(source, Compression.Decompress(compressed, CompressionTypes.GZIP));
      }
    }

    /// <summary>
    /// Old data files: plain gzip data with no length header comes back whole.
    /// </summary>
    [Fact]
    public void GzipReadsOldDataFilesWithoutHeader()
    {
      var plain = new MemoryStream();
      using (var zip = new GZipStream(plain, CompressionMode.Compress))
      {
        zip.Write(Text, 0, Text.Length);
      }
      Assert.Equal(Text, Compression.Decompress(plain.ToArray(), CompressionTypes.GZIP));
    }

    /// <summary>
    /// A header that claims more bytes than the gzip stream holds is an error, never a short result.
    /// </summary>
    [Fact]
    public void GzipHeaderLongerThanStreamThrows()
    {
      var compressed = Compression.Compress(Text, CompressionTypes.GZIP);
      Buffer.BlockCopy(BitConverter.GetBytes(Text.Length + 1), 0, compressed, 0, 4);
      Assert.Throws<InvalidDataException>(() => Compression.Decompress(compressed, CompressionTypes.GZIP));
    }

    /// <summary>
    /// LZMA round-trips with its length in the header, and is smaller than GZIP.
    /// </summary>
    [Fact]
    public void LzmaRoundTripsSmallerThanGzip()
    {
      foreach (var source in new[] { Text, new byte[0] })
      {
        var compressed = Compression.Compress(source, CompressionTypes.LZMA);
        Assert.Equal(source.Length, BinaryPrimitives.ReadInt64LittleEndian(compressed.AsSpan(5)));
        Assert.Equal(source, Compression.Decompress(compressed, CompressionTypes.LZMA));
      }
      Assert.True(Compression.Compress(Text, CompressionTypes.LZMA).Length < Compression.Compress(Text, CompressionTypes.GZIP).Length);
    }

    /// <summary>
    /// None passes the bytes through unchanged.
    /// </summary>
    [Fact]
    public void NonePassesBytesThrough()
    {
      Assert.Equal(Text, Compression.Compress(Text, CompressionTypes.None));
      Assert.Equal(Text, Compression.Decompress(Text, CompressionTypes.None));
    }

    /// <summary>
    /// Invalid is refused by both calls.
    /// </summary>
    [Fact]
    public void InvalidThrows()
    {
      Assert.Throws<ApplicationException>(() => Compression.Compress(Text, CompressionTypes.Invalid));
      Assert.Throws<ApplicationException>(() => Compression.Decompress(Text, CompressionTypes.Invalid));
    }
  }
}
