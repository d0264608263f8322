/*
 * Assembly-level attribute that stores one build-date string from its constructor and returns it
 * unchanged, read-only, through BuildDate; it may be applied only once per assembly.
 */
using System;

namespace LorsaRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class AssemblyBuildDate : Attribute
    {
        private string buildDate;

        public AssemblyBuildDate(string builddate)
        {
            buildDate = builddate;
        }

        public string BuildDate
        {
            get
            {
                return buildDate;
            }
        }
    }
}
