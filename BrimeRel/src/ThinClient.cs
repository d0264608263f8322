/*
 * Assembly-level attribute, allowed once and not inherited, that keeps the boolean passed to its
 * constructor and returns it unchanged through IsThinClient.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace BrimeRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class ThinClient : Attribute
    {
        bool thinClient;
        public ThinClient(bool isThinClient)
        {
            thinClient = isThinClient;
        }
        public bool IsThinClient
        {
            get { return thinClient; }
        }
    }
}
