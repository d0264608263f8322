/*
 * Declares a repeatable assembly-level attribute whose constructor accepts a namespace name but
 * stores nothing.
 */
namespace vc.cppcli.attributes.eq
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : System.Attribute
    {
        public CppInlineNamespaceAttribute(string namespaceName)
        {
        }
    }
}
