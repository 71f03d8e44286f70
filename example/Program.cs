/*
 * Compresses or decompresses the file named in args[2] with the type named in args[1], writes the
 * result to args[3], then prints both sizes.
 */
using System;
using System.IO;
using Compression;

//Usage: compress|decompress GZIP|LZMA|None|Invalid <input file> <output file>
var type = Enum.Parse<CompressionTypes>(args[1]);
var input = File.ReadAllBytes(args[2]);
// Any first argument other than exactly "compress" takes the decompress path.
var output = args[0] == "compress"
	? Compression.Compression.Compress(input, type)
	: Compression.Compression.Decompress(input, type);
File.WriteAllBytes(args[3], output);
Console.WriteLine($"{input.Length} bytes in, {output.Length} bytes out");
