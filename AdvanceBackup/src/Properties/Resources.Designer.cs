namespace AdvanceBackup.Properties
{
    /// <summary>
    /// Images of the advanced backup screens, from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("AdvanceBackup.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap play_btn
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("play_btn"); }
        }

        internal static System.Drawing.Bitmap pause_btn
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("pause_btn"); }
        }
    }
}
