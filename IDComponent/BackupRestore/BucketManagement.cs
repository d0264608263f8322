using System;
using System.Web;
using IDComponent.Connect;
using IDComponent.Utility;

namespace IDComponent.BackupRestore
{
    /// <summary>
    /// Creates, adopts and renames the account's backup locations (buckets) through the web
    /// service (its quota server, else the resource "ServerName"). Answers are the service's
    /// XML-like items: message="SUCCESS" with the bucket's attributes, or message="ERROR" with
    /// desc naming a <see cref="BucketCreationError"/>.
    /// </summary>
    public class BucketManagement
    {
        private readonly string profileName;
        private readonly Util util;

        public BucketManagement(string profileName)
        {
            this.profileName = profileName;
            util = new Util(Util.GetLocalPath(), AppDomain.CurrentDomain.BaseDirectory, profileName);
        }

        public bool CreateNewBucket_API(string userName, string nickName, string os, string profile, out BucketInfo bucketInfo, out BucketCreationError error)
        {
            string data = "&nick_name=" + HttpUtility.UrlEncode(nickName ?? string.Empty) + "&os=" + HttpUtility.UrlEncode(os ?? string.Empty)
                + "&uid_local=" + HttpUtility.UrlEncode(profile ?? profileName ?? string.Empty);
            return Call(userName, "/evs/createBucket?", data, out bucketInfo, out error) && Link(userName, bucketInfo);
        }

        public bool AdoptPC(string userName, string deviceId, string serverRoot, string nickName, string os, string profile, out BucketInfo bucketInfo, out BucketCreationError error)
        {
            string data = "&device_id=" + HttpUtility.UrlEncode(deviceId ?? string.Empty) + "&server_root=" + HttpUtility.UrlEncode(serverRoot ?? string.Empty)
                + "&nick_name=" + HttpUtility.UrlEncode(nickName ?? string.Empty) + "&os=" + HttpUtility.UrlEncode(os ?? string.Empty)
                + "&uid_local=" + HttpUtility.UrlEncode(profile ?? profileName ?? string.Empty);
            return Call(userName, "/evs/adoptBucket?", data, out bucketInfo, out error) && Link(userName, bucketInfo);
        }

        /// <summary>
        /// This computer now backs up to the bucket: its device id (in the wrapped form the device
        /// lists use) and server root go to the user's profile, where the login and the adopt-PC
        /// screens read them back.
        /// </summary>
        private bool Link(string userName, BucketInfo bucketInfo)
        {
            util.WriteDeviceIdToRegistry(util.AppendDeviceId(bucketInfo.DeviceId), bucketInfo.ServerRoot, (userName ?? string.Empty).Trim(), false);
            return true;
        }

        public bool UpdateMPCName(string userName, string nickName, out BucketCreationError error)
        {
            string deviceId = string.Empty;
            util.ReadUserServerProfile(userName, "DEVICEID", ref deviceId);
            string data = "&device_id=" + HttpUtility.UrlEncode(deviceId) + "&nick_name=" + HttpUtility.UrlEncode(nickName ?? string.Empty);
            BucketInfo ignored;
            return Call(userName, "/evs/updateBucketName?", data, out ignored, out error);
        }

        private bool Call(string userName, string page, string data, out BucketInfo bucketInfo, out BucketCreationError error)
        {
            bucketInfo = null;
            userName = (userName ?? string.Empty).Trim();
            string password = string.Empty;
            util.Read_File(util.APPDATA_PATH + util.IBCOMMON + "\\" + userName + "\\", userName + ".txt", ref password);
            password = Util.DecryptPwd(password);

            string server = string.Empty;
            util.ReadUserServerProfile(userName, "QUOTASERVER", ref server);
            if (string.IsNullOrEmpty(server))
            {
                server = AppResource.ResourceDictionary.Resources.GetResource("ServerName");
            }
            string reply;
            bool reached = new HttpConnect(util.APPDATA_PATH, util.EXEPATH).ExecutePost(server, page,
                "uid=" + HttpUtility.UrlEncode(userName) + "&pwd=" + HttpUtility.UrlEncode(password) + data,
                false, "POST", out reply, "application/x-www-form-urlencoded");
            if (!reached && reply == HttpConnect.SendFailure)
            {
                error = BucketCreationError.NetworkFailure;
                return false;
            }
            string message = Util.GetAttributeValue("message=\"", reply);
            if (!string.Equals(message, "SUCCESS", StringComparison.OrdinalIgnoreCase))
            {
                string desc = Util.GetAttributeValue("desc=\"", reply);
                if (!Enum.TryParse(desc, true, out error) || error == BucketCreationError.None)
                {
                    error = BucketCreationError.OperationFailed;
                }
                return false;
            }
            bucketInfo = new BucketInfo
            {
                NickName = Util.GetAttributeValue("nick_name=\"", reply),
                DeviceId = Util.GetAttributeValue("device_id=\"", reply),
                ServerRoot = Util.GetAttributeValue("server_root=\"", reply),
                OS = Util.GetAttributeValue("os=\"", reply),
                CreationTime = Util.GetAttributeValue("bucket_ctime=\"", reply),
                IPAddress = Util.GetAttributeValue("ip=\"", reply),
                Location = Util.GetAttributeValue("location=\"", reply),
                UID = Util.GetAttributeValue("uid=\"", reply)
            };
            error = BucketCreationError.None;
            return true;
        }
    }
}
