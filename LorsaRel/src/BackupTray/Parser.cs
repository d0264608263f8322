/*
 * Copies the attributes of one XML progress element into the AttributeDetails passed by reference.
 * XMLParser parses the text, then sends each of thirteen known attribute names through Value,
 * which falls back to the field's current content; unknown attributes are ignored.
 */
using System.Xml.Linq;

namespace BackupTray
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
                // XElement.Parse needs exactly one well-formed root element. Malformed text or two
                // sibling elements throw XmlException, and the method returns false before any
                // field is assigned, so attribs keeps all its old values.
                item = XElement.Parse(strData);
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
            attribs.fDesc = Value(item, "desc", attribs.fDesc);
            attribs.fName = Value(item, "fname", attribs.fName);
            attribs.fSize = Value(item, "size", attribs.fSize);
            attribs.fType = Value(item, "type", attribs.fType);
            attribs.fTotpercentage = Value(item, "totpers", attribs.fTotpercentage);
            attribs.fTotelapse = Value(item, "telapse", attribs.fTotelapse);
            attribs.fTotleft = Value(item, "tleft", attribs.fTotleft);
            attribs.fCumSize = Value(item, "cumsize", attribs.fCumSize);
            attribs.fTottrfrate = Value(item, "totrfsize", attribs.fTottrfrate);
            attribs.fTrfrate = Value(item, "trfrate", attribs.fTrfrate);
            attribs.fUserName = Value(item, "username", attribs.fUserName);
            attribs.fBackUpsetName = Value(item, "bkpSetName", attribs.fBackUpsetName);
            attribs.fBkupstart = Value(item, "bkupstart", attribs.fBkupstart);
            return true;
        }

        private static string Value(XElement item, string name, string current)
        {
            XAttribute attribute = item.Attribute(name);
            // The lookup matches the attribute name exactly, including case. An attribute that is
            // present but empty still replaces the field with an empty string.
            return attribute == null ? current : attribute.Value;
        }
    }
}
