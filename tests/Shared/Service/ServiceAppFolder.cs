using System;
using System.IO;
using System.Text;
using IDComponent.AppResource;
using IDComponent.Utility;

/// <summary>
/// A test on a fresh service app folder (&lt;root&gt;/app, root a new temp folder, removed after): the user
/// named in ibwin.ini; with the profile, also the password file and the profile made current.
/// </summary>
public abstract class ServiceAppFolder : IDisposable
{
    protected const string User = "tester";
    protected const string Profile = "prof";
    protected readonly string root, appPath, exePath = AppDomain.CurrentDomain.BaseDirectory;
    protected readonly Util util;

    protected ServiceAppFolder(string rootPrefix, bool withProfile = true)
    {
        root = Path.Combine(Path.GetTempPath(), rootPrefix + Guid.NewGuid().ToString("N"));
        appPath = Path.Combine(root, "app") + Path.DirectorySeparatorChar;
        ResourceDictionary.Resources.FilePath = Path.Combine(exePath, ResourceDictionary.ResourceFileName);
        ResourceDictionary.Resources.LoadResources(1);
        string common = appPath + "IBCOMMON\\";
        Directory.CreateDirectory(Path.Combine(appPath, "IBCOMMON", User));
        if (withProfile)
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", User, User + ".txt"), "secret", Encoding.Unicode);
        util = new Util(appPath, exePath);
        util.WriteUserProfile(common, "ibwin.ini", "ELMERAIDRIVE", "UserName", User);
        if (withProfile)
        {
            util.WriteUserProfile(common, "ibwin.ini", "ELMERAIDRIVE", "AppProfileUser", Profile);
            util.WriteUserProfile(common, "ibwin.ini", Profile, "UserName", User);
            Util.SetCurrentProfileUser(Profile);
            util.WriteProfileNames();
        }
    }

    public virtual void Dispose()
    {
        try { Directory.Delete(root, true); } catch (IOException) { }
    }
}
