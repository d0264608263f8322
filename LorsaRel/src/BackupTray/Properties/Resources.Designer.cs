namespace BackupTray.Properties {
    /// <summary>
    ///   The tray's images and icons (blank placeholders, Resources/blank.*), looked up by name.
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BackupTray.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.Drawing.Bitmap help_icon1 {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("help_icon1", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ide_help12_1 {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ide_help12_1", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ide_ico_alert12 {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ide_ico_alert12", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ide_ico_pause_nor {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ide_ico_pause_nor", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ide_ico_resume_nor {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ide_ico_resume_nor", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ide_main_ico_pause {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ide_main_ico_pause", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ide_main_ico_resume {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ide_main_ico_resume", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ide_pic_Close {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ide_pic_Close", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap ids_syncIcon {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ids_syncIcon", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap pic_Close_Image {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("pic_Close_Image", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap pictBoxLogo_Image {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("pictBoxLogo_Image", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap popup_logo {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("popup_logo", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap popup_screen_logo1 {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("popup_screen_logo1", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap preference_logo {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("preference_logo", resourceCulture))); }
        }

        internal static global::System.Drawing.Bitmap show_progress {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("show_progress", resourceCulture))); }
        }

        internal static global::System.Drawing.Icon form_icon {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("form_icon", resourceCulture))); }
        }

        internal static global::System.Drawing.Icon tray_icon {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("tray_icon", resourceCulture))); }
        }

        internal static global::System.Drawing.Icon tray_icon_dis {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("tray_icon_dis", resourceCulture))); }
        }

        internal static global::System.Drawing.Icon tray_quotafull {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("tray_quotafull", resourceCulture))); }
        }

        internal static global::System.Drawing.Icon tray_quotafull_dis {
            get { return ((global::System.Drawing.Icon)(ResourceManager.GetObject("tray_quotafull_dis", resourceCulture))); }
        }
    }
}
