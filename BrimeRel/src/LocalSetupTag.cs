/*
 * Assembly-level attribute, allowed once and not inherited, that stores the string passed to its
 * constructor and returns it unchanged through the read-only LocalSetup property.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace BrimeRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class LocalSetupTag : Attribute
    {
        string localSetup;
        public LocalSetupTag(string _localSetup)
        {
            localSetup = _localSetup;
        }
        public string LocalSetup
        {
            get { return localSetup; }
        }
    }
}
