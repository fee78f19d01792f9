/*
 * True only for a non-null Java file whose length is above zero.
 */
namespace Gartetro.Native.Platforms.Extensions;

public static class FileExtensions
{
    public static bool HasData(this Java.IO.File file)
    {
        return file != null && file.Length() > 0;
    }
}
