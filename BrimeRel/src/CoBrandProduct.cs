/*
 * Assembly-level attribute, allowed once and not inherited, that keeps the boolean passed to its
 * constructor and returns it unchanged through IsCoBrand.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace BrimeRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class CoBrandProduct : Attribute
    {
        bool isCoBrand;
        public CoBrandProduct(bool iscobrand)
        {
            isCoBrand = iscobrand;
        }
        public bool IsCoBrand
        {
            get { return isCoBrand; }
        }
    }
}
