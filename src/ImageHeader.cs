using System.IO;

/// <summary>
/// Reads a picture's size from its PNG or JPEG header without loading the picture.
/// </summary>
public static class ImageHeader
{
    /// <summary>
    /// x is the width and y the height in pixels. Throws for a file that is neither PNG nor JPEG.
    /// </summary>
    public static Vector2Int GetDimensions(string path)
    {
        using (var reader = new BinaryReader(File.OpenRead(path)))
        {
            byte[] start = reader.ReadBytes(2);
            if (start.Length == 2 && start[0] == 0x89 && start[1] == (byte)'P')
            {
                // PNG: 8-byte signature, then the IHDR chunk's length and type, then width and height.
                reader.ReadBytes(14);
                int width = ReadBigEndian(reader, 4);
                return new Vector2Int(width, ReadBigEndian(reader, 4));
            }
            if (start.Length == 2 && start[0] == 0xFF && start[1] == 0xD8)
            {
                // JPEG: walk the segments up to a start-of-frame marker, which holds height then width.
                while (true)
                {
                    int marker = reader.ReadByte();
                    if (marker != 0xFF)
                    {
                        continue;
                    }
                    marker = reader.ReadByte();
                    if (marker == 0xFF || marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                    {
                        continue;
                    }
                    int length = ReadBigEndian(reader, 2);
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        reader.ReadByte();
                        int height = ReadBigEndian(reader, 2);
                        return new Vector2Int(ReadBigEndian(reader, 2), height);
                    }
                    reader.ReadBytes(length - 2);
                }
            }
            throw new InvalidDataException("Not a PNG or JPEG picture: " + path);
        }
    }

    private static int ReadBigEndian(BinaryReader reader, int byteCount)
    {
        int value = 0;
        for (int i = 0; i < byteCount; i++)
        {
            value = (value << 8) | reader.ReadByte();
        }
        return value;
    }
}
