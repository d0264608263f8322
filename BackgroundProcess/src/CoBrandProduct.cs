/*
 * Attaches one boolean flag to an assembly; the constructor stores it, and IsCoBrand returns it
 * unchanged because nothing else writes the field.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System;

namespace BackgroundProcess
{
    /// <summary>
    /// Allowed only on an assembly, at most once, so readers find one value or none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    [ComVisible(true)]
    public sealed class CoBrandProduct : Attribute
    {
        private bool isCoBrand;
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
