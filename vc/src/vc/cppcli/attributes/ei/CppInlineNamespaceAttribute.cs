/*
 * The same repeatable assembly attribute as in the eg namespace. Its string argument is accepted
 * but not stored.
 */
namespace vc.cppcli.attributes.ei {
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : System.Attribute {
        public CppInlineNamespaceAttribute(string A_0) {
        }
    }
}
