using System.IO;
using System.Text;
using IDComponent.AppResource;
using IDComponent.Utility;

/// <summary>A fresh service app folder for a test: the user named in ibwin.ini; with a profile, also the password file and the profile made current.</summary>
internal static class ServiceAppFolder
{
    public static Util Create(string appPath, string exePath, string user, string profile = null)
    {
        ResourceDictionary.Resources.FilePath = Path.Combine(exePath, ResourceDictionary.ResourceFileName);
        ResourceDictionary.Resources.LoadResources(1);
        string common = appPath + "IBCOMMON\\";
        Directory.CreateDirectory(Path.Combine(appPath, "IBCOMMON", user));
        if (profile != null)
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", user, user + ".txt"), "secret", Encoding.Unicode);
        Util util = new Util(appPath, exePath);
        util.WriteUserProfile(common, "ibwin.ini", "ELMERAIDRIVE", "UserName", user);
        if (profile != null)
        {
            util.WriteUserProfile(common, "ibwin.ini", "ELMERAIDRIVE", "AppProfileUser", profile);
            util.WriteUserProfile(common, "ibwin.ini", profile, "UserName", user);
            Util.SetCurrentProfileUser(profile);
            util.WriteProfileNames();
        }
        return util;
    }
}
