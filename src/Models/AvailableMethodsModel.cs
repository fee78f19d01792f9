using System.Text.Json.Serialization;
using Gartetro.Native.Core;

namespace Gartetro.Native.Models;

/// <summary>
/// Describes one method exposed to page scripts. The attribute objects are serialized as they are,
/// under the fixed keys below.
/// </summary>
public class AvailableMethodsModel
{
    [JsonPropertyName("Method")]
    public JavascriptMethodAttribute Method { get; set; } = null!;

    [JsonPropertyName("Description")]
    public JavascriptDescriptionAttribute? Description { get; set; }

    /// <summary>
    /// List of parameters that belongs to that method when calling it.
    ///  (fx. getExampleData(id:number, header: string))
    ///
    ///  Here the parameters are id and header.
    /// </summary>
    [JsonPropertyName("Parameters")]
    public List<JavascriptParameterAttribute>? Parameters { get; set; } = null!;
}
