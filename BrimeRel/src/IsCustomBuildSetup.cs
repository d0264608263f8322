/*
 * Assembly-level attribute, allowed once and not inherited, that keeps the boolean passed to its
 * constructor and exposes it unchanged through the read-only IsCustomBuild property.
 */
using System;
using System.Security.Cryptography.X509Certificates;


namespace BrimeRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class IsCustomBuildSetup : Attribute
    {
        bool isCustomBuild;
        public IsCustomBuildSetup(bool iscustombuild)
        {
            isCustomBuild = iscustombuild;
        }
        public bool IsCustomBuild
        {
            get { return isCustomBuild; }
        }
    }
}
