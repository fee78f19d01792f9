// Stand-in for Android.Graphics.BitmapFactory (Android platform): decoding an image from a stream; data that is not a known image format gives null, as on Android.
namespace Android.Graphics;

public static class BitmapFactory
{
    static readonly byte[][] _signatures =
    [
        [0x89, (byte)'P', (byte)'N', (byte)'G'], [0xFF, 0xD8, 0xFF], [(byte)'G', (byte)'I', (byte)'F', (byte)'8'],
        [(byte)'B', (byte)'M'],
    ];

    public static Bitmap DecodeStream(Stream stream)
    {
        if (stream == null) return null;
        using var data = new MemoryStream();
        stream.CopyTo(data);
        var bytes = data.ToArray();
        var webP = bytes.Length >= 12 && bytes.AsSpan(0, 4).SequenceEqual("RIFF"u8) && bytes.AsSpan(8, 4).SequenceEqual("WEBP"u8);
        return webP || _signatures.Any(s => bytes.AsSpan().StartsWith(s)) ? new Bitmap() : null;
    }
}
