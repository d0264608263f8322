/*
 * Assembly-level attribute carrying one thin-client flag, fixed by its constructor and read
 * through IsThinClient; it may be applied only once per assembly.
 */
using System;

namespace LorsaRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class ThinClient : Attribute
    {
        private bool thinClient;

        public ThinClient(bool isThinClient)
        {
            thinClient = isThinClient;
        }

        public bool IsThinClient
        {
            get
            {
                return thinClient;
            }
        }
    }
}
