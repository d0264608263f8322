using System.IO;
using System.Text;
using IDComponent.AppResource;
using IDComponent.Utility;

/// <summary>A fresh app folder of the service for a test, as the signed-in user's sign-in leaves it.</summary>
internal static class ServiceAppFolder
{
    /// <summary>
    /// Loads the shipped resources and makes appPath\IBCOMMON\user with the user named in ibwin.ini;
    /// given a profile, also the user's password file and the profile as the current one. Returns
    /// the Util of that app folder.
    /// </summary>
    public static Util Create(string appPath, string exePath, string user, string profile = null)
    {
        ResourceDictionary.Resources.FilePath = Path.Combine(exePath, ResourceDictionary.ResourceFileName);
        ResourceDictionary.Resources.LoadResources(1);
        Directory.CreateDirectory(Path.Combine(appPath, "IBCOMMON", user));
        if (profile != null)
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", user, user + ".txt"), "secret", Encoding.Unicode);
        Util util = new Util(appPath, exePath);
        util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "UserName", user);
        if (profile == null)
            return util;
        util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", "ELMERAIDRIVE", "AppProfileUser", profile);
        util.WriteUserProfile(appPath + "IBCOMMON\\", "ibwin.ini", profile, "UserName", user);
        Util.SetCurrentProfileUser(profile);
        util.WriteProfileNames();
        return util;
    }
}
