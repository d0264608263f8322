/*
 * Assembly-level attribute that may be applied repeatedly. Its constructor ignores the string it
 * receives.
 */
namespace vc.cppcli.attributes.eg {
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : System.Attribute {
        public CppInlineNamespaceAttribute(string A_0) {
        }
    }
}
