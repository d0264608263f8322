/*
 * Bundles three strings given through the constructor; the fields are public and writable, so
 * callers may reassign them later.
 */
namespace UserControls
{
    using IDComponent;

    public class SchGlobalOperation
    {
        public string sAppPath = "";
        public string sEXEPath = "";
        public string sUsername = "";

        public SchGlobalOperation(string apppath, string exepath, string username)
        {
            this.sAppPath = apppath;
            this.sEXEPath = exepath;
            this.sUsername = username;
        }
    }
}
