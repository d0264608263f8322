/*
 * Declares six sealed assembly-level attributes that hold build metadata: three string values and
 * three boolean flags. Each one stores its single constructor argument in a private field and
 * exposes it through a read-only property. Code that reads the assembly's custom attributes can
 * query these values. All six are COM-visible, apply only to assemblies and are not inherited.
 */
using System;
using System.Runtime.InteropServices;

namespace BriveDor
{

    /// <summary>
    /// AttributeUsage leaves AllowMultiple at its default of false, so an assembly can carry at
    /// most one AssemblyBuildDate, and the same holds for the other five attributes.
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyBuildDate : Attribute
    {
        private string buildDate;

        /// <summary>
        /// The string is stored exactly as passed, with no parsing or validation, so null or empty
        /// values come back unchanged from BuildDate.
        /// </summary>
        public AssemblyBuildDate(string builddate)
        {
            this.buildDate = builddate;
        }

        public string BuildDate
        {
            get { return this.buildDate; }
        }

    }

    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class ThinClient : Attribute
    {
        private bool thinClient;

        /// <summary>
        /// A flag that is set once here and cannot change afterward, because the class has only a
        /// getter.
        /// </summary>
        public ThinClient(bool isThinClient)
        {
            this.thinClient = isThinClient;
        }

        public bool IsThinClient
        {
            get { return this.thinClient; }
        }
    }

    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class CoBrandProduct : Attribute
    {
        private bool isCoBrand;

        public CoBrandProduct(bool iscobrand)
        {
            this.isCoBrand = iscobrand;
        }

        public bool IsCoBrand
        {
            get { return this.isCoBrand; }
        }
    }

    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class IsCustomBuildSetup : Attribute
    {
        private bool isCustomBuild;

        /// <summary>
        /// The attribute is present only when the assembly declares it, so a reader that finds no
        /// instance has to choose its own default.
        /// </summary>
        public IsCustomBuildSetup(bool iscustombuild)
        {
            this.isCustomBuild = iscustombuild;
        }

        public bool IsCustomBuild
        {
            get { return this.isCustomBuild; }
        }
    }

    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class ProductSignupLink : Attribute
    {
        private string signUpLink;

        /// <summary>
        /// Stored verbatim; nothing here checks that the string is well formed.
        /// </summary>
        public ProductSignupLink(string signuplink)
        {
            this.signUpLink = signuplink;
        }

        public string SignupLink
        {
            get { return this.signUpLink; }
        }
    }

    /// <summary>
    /// this is used to set the build tag for indicating as local setup
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class LocalSetupTag : Attribute
    {
        private string localSetup;

        /// <summary>
        /// An empty or null tag is accepted and returned as is by LocalSetup.
        /// </summary>
        public LocalSetupTag(string _localSetup)
        {
            this.localSetup = _localSetup;
        }

        public string LocalSetup
        {
            get { return this.localSetup; }
        }
    }
}
