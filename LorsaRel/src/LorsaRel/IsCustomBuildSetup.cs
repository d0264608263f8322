/*
 * Assembly-level attribute holding one custom-build flag, set once through its constructor and
 * read back through IsCustomBuild; AllowMultiple false means an assembly can carry it only once.
 */
using System;


namespace LorsaRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class IsCustomBuildSetup : Attribute
    {
        private bool isCustomBuild;

        public IsCustomBuildSetup(bool iscustombuild)
        {
            isCustomBuild = iscustombuild;
        }

        public bool IsCustomBuild
        {
            get
            {
                return isCustomBuild;
            }
        }
    }
}
