/*
 * Reads a whole seekable stream into an array. It rewinds to the start, then loops because one
 * Read may return fewer bytes than requested.
 */
using System;
using System.IO;

namespace obletec.DocumentRecognition.ExtensionMethods;

public static class StreamExtensions
{
    public static byte[] ToByteArray(this Stream stream)
    {
        stream.Position = 0;
        byte[] byteArray = new byte[stream.Length];

        int total = 0;
        while (total < stream.Length)
        {
            total += stream.Read(byteArray, total, Convert.ToInt32(stream.Length) - total);
        }
        return byteArray;
    }
}
