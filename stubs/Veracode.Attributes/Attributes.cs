// Stand-in for the Veracode.Attributes package (not served by any registry): the two marker
// attributes the code puts on its cleansing methods. They carry no behaviour.
using System;

namespace Veracode.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class FilePathCleanserAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CRLFCleanserAttribute : Attribute
    {
    }
}
