// Stand-in for the attribute of an outside code-protection tool (IntelliProtector). The tool
// itself is not rebuilt: the attribute is a plain marker so the [Encrypt] lines stay as they are.
using System;

namespace IntelliProtectorService.attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class EncryptAttribute : Attribute
    {
    }
}
