/*
 * Attaches one string to an assembly; the constructor stores it as given, and SignupLink returns
 * it without checking or changing it.
 */
using System;

namespace BackgroundProcess
{
    /// <summary>
    /// Only one per assembly is permitted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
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
            get { return signUpLink; }
        }
    }
}
