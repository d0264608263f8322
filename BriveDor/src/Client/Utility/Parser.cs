/*
 * Builds an AttributeDetails from one engine item line by finding each named attribute in the line
 * and HTML-decoding its value. XMLParser always replaces the caller's object first, so nothing
 * from an earlier line carries over to the next one.
 */
namespace Client.Utility
{
    /// <summary>Reads the attributes of the engine's item lines (&lt;item fname="..." ver="..." .../&gt;).</summary>
    public partial class Parser
    {
        /// <summary>Parses the line into fresh attributes; those it lacks stay empty.</summary>
        public void XMLParser(GlobalOperation globalOp, string line, ref AttributeDetails attributes, string type)
        {
            attributes = new AttributeDetails();
            attributes.fName = Value(line, "fname", attributes.fName);
            attributes.fVersion = Value(line, "ver", attributes.fVersion);
            attributes.fSize = Value(line, "size", attributes.fSize);
            attributes.fMod_Time = Value(line, "mod_time", attributes.fMod_Time);
            attributes.wlib = Value(line, "wlib", attributes.wlib);
            attributes.frestype = Value(line, "restype", attributes.frestype);
            attributes.fRefId = Value(line, "refid", attributes.fRefId);
            attributes.WimIndexes = Value(line, "wimindexes", attributes.WimIndexes);
        }

        private static string Value(string line, string name, string current)
        {
            string value = IDComponent.Utility.Util.GetAttributeValue(" " + name + "=\"", line);
            // An attribute that is missing or empty keeps the current value, which after the reset
            // in XMLParser is the fresh object's default. The search key begins with a space, so a
            // name only matches where it starts an attribute, not at the tail of a longer name.
            return string.IsNullOrEmpty(value) ? current : System.Net.WebUtility.HtmlDecode(value);
        }
    }
}
