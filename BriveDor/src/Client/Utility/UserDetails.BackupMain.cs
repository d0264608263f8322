using IDComponent.AppResource;

namespace Client.Utility
{
    public partial class UserDetails
    {
        /// <summary>The folder a local or express backup writes under on its drive, from the resource "StrPortablePath".</summary>
        public static string strPortablePath = ResourceDictionary.Resources.GetResource("StrPortablePath");
    }
}
