/*
 * Assembly-level attribute that keeps the single string passed to its constructor and returns it
 * read-only through LocalSetup; it may appear only once per assembly.
 */
using System;

namespace LorsaRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class LocalSetupTag : Attribute
    {
        private string localSetup;

        public LocalSetupTag(string _localSetup)
        {
            localSetup = _localSetup;
        }

        public string LocalSetup
        {
            get
            {
                return localSetup;
            }
        }
    }
}
