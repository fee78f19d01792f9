/*
 * Names a method's domain and method name, once per method; JavascriptAttributes matches lookups
 * against both, ignoring case. Serialization writes only these two, with DomainName under the key
 * "Area".
 */
using System.Text.Json.Serialization;
using Gartetro.Native.Converters.JsonConverters;

namespace Gartetro.Native.Core;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
[JsonConverter(typeof(JsonIgnoreInheritedConverter<JavascriptMethodAttribute>))]
public class JavascriptMethodAttribute : Attribute
{
    public JavascriptMethodAttribute(string domainName, string methodName)
    {
        MethodName = methodName;
        DomainName = domainName;
    }

    [JsonPropertyName("MethodName")]
    public string MethodName { get; }

    [JsonPropertyName("Area")]
    public string DomainName { get; }
}
