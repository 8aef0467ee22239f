// Stand-in for Unity's image decoding module: reads a PNG's size from its IHDR chunk, no pixels.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine;

public static class ImageConversion
{
    private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
    {
        if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(Signature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
        {
            return false;
        }

        tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
        tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        return true;
    }
}
