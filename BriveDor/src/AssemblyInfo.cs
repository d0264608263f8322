using System;

namespace BriveDor
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false),
    System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class AssemblyBuildDate : Attribute
    {
        private string buildDate;
        public AssemblyBuildDate(string builddate)
        {
            buildDate = builddate;
        }

        public string BuildDate
        {
            get { return buildDate; }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false),
    System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class ThinClient : Attribute
    {
        private bool thinClient;
        public ThinClient(bool isThinClient)
        {
            thinClient = isThinClient;
        }

        public bool IsThinClient
        {
            get { return thinClient; }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false),
    System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class CoBrandProduct : Attribute
    {
        private bool isCoBrand;
        public CoBrandProduct(bool iscobrand)
        {
            isCoBrand = iscobrand;
        }

        public bool IsCoBrand
        {
            get { return isCoBrand; }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false),
 System.Runtime.InteropServices.ComVisibleAttribute(true)]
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

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false),
    System.Runtime.InteropServices.ComVisibleAttribute(true)]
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

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false),
 System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public sealed class LocalSetupTag : Attribute
    {
        private string localSetup;
        public LocalSetupTag(string _localSetup)
        {
            localSetup = _localSetup;
        }

        public string LocalSetup
        {
            get { return localSetup; }
        }
    }
}
