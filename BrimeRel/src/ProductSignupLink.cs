/*
 * Assembly-level attribute, allowed once and not inherited, that stores the string passed to its
 * constructor and returns it unchanged through SignupLink, with no check on it.
 */
using System;
using System.Security.Cryptography.X509Certificates;


namespace BrimeRel
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class ProductSignupLink : Attribute
    {
        string signUpLink;
        public ProductSignupLink(string signuplink)
        {
            signUpLink = signuplink;
        }
       
        public string SignupLink
        {
            get { return signUpLink; }
        }
    }
}
