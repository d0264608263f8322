using System.Xml.Linq;

namespace LorsaRel.ViewModels.Utility
{
    /// <summary>
    /// Reads one progress record of the service ("&lt;item desc=.. fname=.. totpers=.. /&gt;") into
    /// AttributeDetails; attributes that are missing leave their field as it was.
    /// </summary>
    public class Parser
    {
        public bool XMLParser(string strData, ref AttributeDetails attribs, int optype)
        {
            XElement item;
            try
            {
                item = XElement.Parse(strData);
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
            attribs.fDesc = Value(item, "desc", attribs.fDesc);
            attribs.fName = Value(item, "fname", attribs.fName);
            attribs.fTotpercentage = Value(item, "totpers", attribs.fTotpercentage);
            attribs.fUserName = Value(item, "username", attribs.fUserName);
            attribs.fBackUpsetName = Value(item, "bkset", attribs.fBackUpsetName);
            attribs.fBkupstart = Value(item, "bkupstart", attribs.fBkupstart);
            return true;
        }

        private static string Value(XElement item, string name, string current)
        {
            XAttribute attribute = item.Attribute(name);
            return attribute == null ? current : attribute.Value;
        }
    }
}
