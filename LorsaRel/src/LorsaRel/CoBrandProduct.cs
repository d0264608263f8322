/*
 * Assembly-level attribute that records one co-brand flag from its constructor and exposes it
 * read-only through IsCoBrand; AllowMultiple false limits it to a single use per assembly.
 */
using System;

namespace LorsaRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class CoBrandProduct : Attribute
    {
        private bool isCoBrand;

        public CoBrandProduct(bool iscobrand)
        {
            isCoBrand = iscobrand;
        }

        public bool IsCoBrand
        {
            get
            {
                return isCoBrand;
            }
        }
    }
}
