/*
 * Assembly-level attribute, allowed once and not inherited, that keeps the build-date string
 * passed to its constructor and returns it unchanged through BuildDate.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace BrimeRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited=false, AllowMultiple=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class AssemblyBuildDate : Attribute
    {
        string buildDate;
        public AssemblyBuildDate(string builddate)
        {
            buildDate = builddate;
        }
        public string BuildDate
        {
            get { return buildDate; }
        }
    }
}
