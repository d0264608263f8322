/*
 * Attaches one string to an assembly; the constructor stores it as given, null or empty included,
 * and LocalSetup returns it unchanged.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System;

namespace BackgroundProcess
{
    /// <summary>
    /// Assembly-only and single-use, so at most one value exists.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    [ComVisible(true)]
    public sealed class LocalSetupTag : Attribute
    {
        private string localSetup;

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
