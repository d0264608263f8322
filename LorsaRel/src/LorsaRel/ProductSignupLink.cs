/*
 * Assembly-level attribute that stores one sign-up link string from its constructor and exposes it
 * read-only through SignupLink; AllowMultiple false limits each assembly to one.
 */
using System;

namespace LorsaRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class ProductSignupLink : Attribute
    {
        private string signUpLink;

        public ProductSignupLink(string signuplink)
        {
            signUpLink = signuplink;
        }

        public string SignupLink
        {
            get
            {
                return signUpLink;
            }
        }
    }
}
