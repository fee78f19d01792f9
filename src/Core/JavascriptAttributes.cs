/*
 * Finds, once at construction, the methods declared directly on TInterface that carry TAttribute,
 * then looks one up by method name and optional domain. Lookups read the names from
 * JavascriptMethodAttribute whatever TAttribute is, and return null when nothing matches.
 */
using System.Reflection;

namespace Gartetro.Native.Core;

public class JavascriptAttributes<TInterface, TAttribute>
{
    private readonly List<MethodInfo> _javascriptInterfaceMethods;

    public JavascriptAttributes()
    {
        // DeclaredMethods excludes methods inherited from base interfaces, and the false argument
        // skips inherited attributes.
        _javascriptInterfaceMethods = typeof(TInterface)
            .GetTypeInfo()
            .DeclaredMethods
            .Where(memberInfo => memberInfo.GetCustomAttributes(typeof(TAttribute), false).Length > 0)
            .ToList();
    }

    public List<MethodInfo> ListMethods() => _javascriptInterfaceMethods;

    public MethodInfo GetMatchingMethod(string methodName, string domainName)
    {
        return _javascriptInterfaceMethods
            .FirstOrDefault(methodInfo => IsMatchingMethod(methodInfo, methodName, domainName));
    }

    private static bool IsMatchingMethod(MethodInfo methodInfo, string methodName, string domainName)
    {
        JavascriptMethodAttribute methodAttribute = methodInfo.GetCustomAttribute<JavascriptMethodAttribute>();

        // An empty or whitespace domain matches any domain, so GetMatchingMethod("getappinfo", "")
        // finds a method named "GetAppInfo" in any domain; both comparisons ignore case.
        bool isDomainMatching = true;
        if (!string.IsNullOrWhiteSpace(domainName))
        {
            isDomainMatching = domainName.Equals(methodAttribute.DomainName, StringComparison.OrdinalIgnoreCase);
        }

        return isDomainMatching && methodAttribute.MethodName.Equals(methodName, StringComparison.OrdinalIgnoreCase);
    }
}
