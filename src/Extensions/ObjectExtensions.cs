using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// Serialises any object with the same options as JsonModel.
    /// </summary>
    public static string ToJson(this object obj) => JsonModel.ToJson(obj);
}
