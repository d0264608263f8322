/*
 * Holds one change notification as a file name paired with a change type, and wraps such a record
 * in an EventArgs so it can be passed with an event.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Remoting.Contexts;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;
using System.Net.Mail;
using System.Xml.XPath;
using BrimeRel.RemoteManage;
using System.Web;
using System.Collections.Concurrent;
using System.IO.Compression;
using IDComponent.Utility;
using IDComponent.TCP;
using System.Web.UI;
using IDComponent.Connect;
using IDComponent.AppResource;

namespace BrimeRel
{
    public class CDPNotificationInfo
    {
        public string FileName { get; set; }
        public CDPChangeType Action { get; set; }
        public override string ToString()
        {
            // Produces the file name, then ">>", then the numeric value of the change type, for
            // example "a.txt>>2".
            return (FileName + ">>" + (int)Action );
        }
    }

    public class CDPNotificationEvent : EventArgs
    {
        /// <summary>
        /// This stays null until the sender assigns it, so a handler given a bare new
        /// CDPNotificationEvent finds no notification here.
        /// </summary>
        public CDPNotificationInfo CDPNotification { get; set; }
    }
}
