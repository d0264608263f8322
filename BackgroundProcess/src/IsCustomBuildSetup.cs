/*
 * Attaches one boolean flag to an assembly; the constructor stores it, and IsCustomBuild returns
 * it unchanged because no other member writes the field.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System;

namespace BackgroundProcess
{
    /// <summary>
    /// Allowed only on an assembly, at most once, and not inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    [ComVisible(true)]
    public sealed class IsCustomBuildSetup : Attribute
    {
        private bool isCustomBuild;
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
