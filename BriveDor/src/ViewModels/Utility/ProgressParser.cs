/*
 * Turns one raw progress message into an AttributeDetails. GetAttributeDetailsFromXml takes the
 * second array element, cuts it to start at the first '<' and, if it has the shape of a
 * self-closing tag, reads attributes by plain string search through GetAttributeValue rather than
 * with an XML parser. Byte counts pass through FormatSize, which normalizes text with
 * ConvertToType (backed by IsNumber and IsDecimal) and prints a 1024-based unit. File names pass
 * through FormatFileName for a localized prefix. The result is null when the input is empty, has
 * the wrong shape or fails a required parse.
 */
using Client.Utility;
using System;

namespace BriveDor.ViewModels.Utility
{
    internal class ProgressParser
    {
        /// <summary>
        /// Only rawData[1] is read. type chooses the wording of the file name: "backup" gives
        /// backup prefixes and any other value gives restore prefixes.
        /// </summary>
        internal static AttributeDetails GetAttributeDetailsFromXml(string[] rawData, string type)
        {
            try
            {
                // An array shorter than two elements throws here, and the outer catch turns that
                // into a null result.
                string data = rawData[1];
                if (data != "")
                {
                    AttributeDetails attributeDetails = new AttributeDetails();
                    // Text before the first '<' is dropped. A tag at index 0 is kept as it is.
                    // With no '<' at all, data is left unchanged, so the shape check below rejects
                    // it.
                    int startIdx = data.IndexOf('<');
                    if (startIdx > 0)
                    {
                        data = data.Substring(startIdx);
                    }
                    // Only newline characters are trimmed from the ends, so a trailing carriage
                    // return or space makes the EndsWith("/>") test fail and the method returns
                    // null.
                    data = data.Trim(new char[]{'\n'});
                    if (data.StartsWith("<") && data.EndsWith("/>"))
                    {
                        attributeDetails.fDesc = GetAttributeValue("desc=\"", data);
                        attributeDetails.FileTotalPercentage = GetAttributeValue("totpers=\"", data);
                        attributeDetails.FileTotalElapse = GetAttributeValue("telapse=\"", data);
                        attributeDetails.FileTotalLeft = GetAttributeValue("tleft=\"", data);

                        attributeDetails.IsEntireMachineBackupIncremental = GetAttributeValue("IsEntireMachineBackupIncremental=\"", data);
                        attributeDetails.SourceDrive = GetAttributeValue("srcdrive=\"", data);
                        attributeDetails.DestinationDrive = GetAttributeValue("destdrive=\"", data);
                        // An empty desc marks a per-file record, so the name, size, rate and count
                        // attributes are read. A record with a desc only takes the user name and
                        // backup set name here.
                        if (attributeDetails.fDesc == "")
                        {
                            
                            attributeDetails.FileName = FormatFileName(GetAttributeValue("fname=\"", data), GetAttributeValue("type=\"", data), type);                            
                            attributeDetails.FileSize = FormatSize(GetAttributeValue("size=\"", data));
                            attributeDetails.FileVersion = GetAttributeValue("file_ver=\"", data);
                            String fileCompletedSizeBytes = GetAttributeValue("cumsize=\"", data);
                            attributeDetails.FileCompletedSize = FormatSize(fileCompletedSizeBytes);
                            // A missing or non-numeric totrfsize makes long.Parse throw. Control
                            // then goes to the outer catch, and the whole call returns null.
                            attributeDetails.FileTotalTransferRate = long.Parse(GetAttributeValue("totrfsize=\"", data));
                            attributeDetails.TotalFileSize = FormatSize(attributeDetails.FileTotalTransferRate.ToString());
                            attributeDetails.FileTransferRate = FormatSize(GetAttributeValue("trfrate=\"", data));
                            attributeDetails.fBkupstart = GetAttributeValue("bckstart=\"", data);
                            attributeDetails.FileType = GetAttributeValue("type=\"", data);
                            attributeDetails.fUserName = GetAttributeValue("username=\"", data);
                            attributeDetails.fBackUpsetName = GetAttributeValue("bkpSetName=\"", data);
                            
                            long count;
                            // TryParse leaves count at 0 when the attribute is missing or not a
                            // number, so these two counts cannot abort the parse.
                            long.TryParse(GetAttributeValue("backedupFilesCount=\"", data), out count);
                            attributeDetails.FileBackedupFilesCount = count;
                            long.TryParse(GetAttributeValue("remainingFilesCount=\"", data), out count);
                            attributeDetails.FileRemainingFilesCount = count;
                            // Remaining size is raw totrfsize minus raw cumsize, computed before
                            // formatting. For example, 5000 - 1024 = 3976 bytes, which formats as
                            // "3.88 KB". An empty cumsize throws here, and the call returns null.
                            attributeDetails.FileRemainingSize = FormatSize((attributeDetails.FileTotalTransferRate - long.Parse(fileCompletedSizeBytes)).ToString());
                            
                        }
                        else
                        {
                            attributeDetails.fUserName = GetAttributeValue("username=\"", data);
                            attributeDetails.fBackUpsetName = GetAttributeValue("bkpSetName=\"", data);
                        }
                        // This second pass has its own catch. It reapplies the disk-image counts
                        // and size fields whenever they are present. A failure here, such as a
                        // desc record with no totrfsize, is swallowed, and the record filled so
                        // far is still returned.
                        try
                        {
                            attributeDetails.DiskImageCompFiles = GetAttributeValue("completedfiles=\"", data);
                            attributeDetails.DiskImageRemFiles = GetAttributeValue("remainingfiles=\"", data);
                            String fileCompletedSizeBytes=GetAttributeValue("cumsize=\"", data);
                            // cumsize replaces FileCompletedSize only when it is present, which
                            // keeps the value set in the per-file branch otherwise.
                            if (!string.IsNullOrEmpty(fileCompletedSizeBytes))
                            {
                                attributeDetails.FileCompletedSize = FormatSize(fileCompletedSizeBytes);
                            }
                            attributeDetails.FileTotalTransferRate = long.Parse(GetAttributeValue("totrfsize=\"", data));
                            attributeDetails.FileRemainingSize = FormatSize((attributeDetails.FileTotalTransferRate - long.Parse(fileCompletedSizeBytes)).ToString());
                            // FileName is set here only when both size parses above succeed. In
                            // the per-file branch it recomputes the same value.
                            attributeDetails.FileName = FormatFileName(GetAttributeValue("fname=\"", data), GetAttributeValue("type=\"", data), type);
                        }
                        catch (Exception)
                        {
                        }
                        return attributeDetails;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Returns the text between the prefix, which ends in an opening quote, and the next double
        /// quote. Only the first occurrence of the prefix counts. For example, prefix tleft=" on
        /// tleft="00:05" gives "00:05". The result is "" when the prefix is absent, the value is
        /// empty or anything throws.
        /// </summary>
        private static string GetAttributeValue(string strAttribName, string sTemp_str)
        {
            int iStart = 0;
            int iEnd = 0;
            try
            {
                iStart = sTemp_str.IndexOf(strAttribName);
                if (iStart >= 0)
                {
                    iStart += strAttribName.Length;
                    iEnd = sTemp_str.IndexOf("\"", iStart);
                    // The length test rejects an empty value such as name="" and returns "" for
                    // it.
                    if ((iEnd > 0) && ((iEnd - iStart) > 0))
                    {
                        // Only fname values are unescaped, which turns entity references such as
                        // &amp; back into characters.
                        if (strAttribName == "fname=\"")
                            return xmlCharConversion(sTemp_str.Substring(iStart, iEnd - iStart).Replace("\"/>", ""), true);
                        return sTemp_str.Substring(iStart, iEnd - iStart);
                    }
                    return "";
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        #region XML Char Conversion Functions

        private static String xmlCharConversion(String sData, bool bToXML)
        {
            try
            {
                // true decodes the five predefined XML entity references into characters, and
                // false encodes those characters.
                if (bToXML == true)
                {
                    sData = sData.Replace("&amp;", "&");

                    sData = sData.Replace("&apos;", "'");

                    sData = sData.Replace("&quot;", "\"");

                    sData = sData.Replace("&gt;", ">");

                    sData = sData.Replace("&lt;", "<");
                }
                else if (bToXML == false)
                {
                    // The ampersand is escaped first, so the & in entities added by the later
                    // replacements is not escaped a second time.
                    sData = sData.Replace("&", "&amp;");

                    sData = sData.Replace("'", "&apos;");

                    sData = sData.Replace("\"", "&quot;");

                    sData = sData.Replace(">", "&gt;");

                    sData = sData.Replace("<", "&lt;");
                }
                return sData;
            }
            catch
            {
                return sData;
            }

        }
        #endregion

        /// <summary>
        /// type "1" prepends the localized full-operation text and "2" prepends the incremental
        /// text. The backup or restore string is chosen by processType. Any other type returns the
        /// name unchanged.
        /// </summary>
        private static String FormatFileName(String filename, String type, String processType)
        {
            
            if (processType == "backup")
            {
                switch (type)
                {
                    case "1":
                        return IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_FULLBKP") + filename;
                    case "2":
                        return IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_INCRMTLBKP") + filename;
                    default:
                        return filename;

                }
            }
            else
            {
                switch (type)
                {
                    case "1":
                        return IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_FULLRESTORE") + filename;
                    case "2":
                        return IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("MSG_INCRMTLRESTORE") + filename;
                    default:
                        return filename;
                }
            }
        }

        /// <summary>
        /// Formats a byte-count string as a number with two decimals and a 1024-based unit. Input
        /// is normalized by ConvertToType first, so empty or non-numeric text becomes 0 and prints
        /// "0.00 B".
        /// </summary>
        private static String FormatSize(String bytes)
        {
            // For "int64", ConvertToType yields an unsigned digit string or "0". Digit strings too
            // large for a long, as well as signed text, also come back as "0".
            long iBytes = long.Parse(ConvertToType("int64", bytes));
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" }; 
            double dblSByte = 0;
            try
            {
                // The band limits are 1024, 1024², 1024³ and 1024⁴ bytes. Each higher band divides
                // by 1024 once more.
                if (iBytes < (1024) && iBytes >= 0)
                    return String.Format("{0:0.00} {1}", iBytes, Suffix[0]);
                else if (iBytes >= (1024) && iBytes < (1048576))
                {
                    dblSByte = iBytes / (double)(1024);
                    return String.Format("{0:0.00} {1}", dblSByte, Suffix[1]);
                }
                else if (iBytes >= (1048576) && iBytes < (1073741824))
                {
                    // For example, 1572864 bytes / 1024 / 1024 = 1.5, which prints as "1.50 MB".
                    dblSByte = iBytes / (double)(1024);
                    dblSByte = dblSByte / 1024;
                    return String.Format("{0:0.00} {1}", dblSByte, Suffix[2]);
                }
                else if (iBytes >= (1073741824) && iBytes < (1099511627776))
                {
                    dblSByte = iBytes / (double)(1024);
                    dblSByte = dblSByte / 1024;
                    dblSByte = dblSByte / 1024;
                    return String.Format("{0:0.00} {1}", dblSByte, Suffix[3]);
                }
                else if (iBytes >= (1099511627776))
                {
                    dblSByte = iBytes / (double)(1024);
                    dblSByte = dblSByte / 1024;
                    dblSByte = dblSByte / 1024;
                    dblSByte = dblSByte / 1024;
                    return String.Format("{0:0.00} {1}", dblSByte, Suffix[4]);
                }
                else
                    return String.Format("{0:0.00} {1}", 0, Suffix[0]);
            }
            catch (Exception)
            {

                return "";
            }
        }



        /// <summary>
        /// Re-renders strValue as the requested type and returns "0" for empty, non-numeric,
        /// unknown-type or failing input. Pure digit strings go through the first switch. Strings
        /// with one current-culture decimal separator go through the second, where int64 goes
        /// through double. With "." as the separator, "12.6" becomes "13", because Convert.ToInt64
        /// rounds to nearest.
        /// </summary>
        private static String ConvertToType(String tType, String strValue)
        {
            String returnValue = null;
            try
            {
                // null or empty input becomes "0", so every later path works on text.
                if (string.IsNullOrEmpty(strValue))
                    strValue = "0";

                strValue = strValue.Trim();
                if (strValue != "")
                {
                    // Only unsigned digits pass this test, so a negative value never reaches this
                    // switch and ends as "0".
                    if (ProgressParser.IsNumber(strValue))
                    {
                        switch (tType.ToLowerInvariant())
                        {
                            case "byte":
                                returnValue = System.Convert.ToByte(strValue).ToString();
                                break;
                            case "int16":
                                returnValue = System.Convert.ToInt16(strValue).ToString();
                                break;
                            case "int32":
                                returnValue = System.Convert.ToInt32(strValue).ToString();
                                break;
                            case "int64":
                                returnValue = System.Convert.ToInt64(strValue).ToString();
                                break;
                            case "char":
                                returnValue = System.Convert.ToChar(strValue).ToString();
                                break;
                            case "boolean":
                                returnValue = System.Convert.ToBoolean(strValue).ToString();
                                break;
                            case "double":
                                returnValue = System.Convert.ToDouble(strValue).ToString();
                                break;
                            default:
                                returnValue = "0";
                                break;
                        }
                    }
                    else if (ProgressParser.IsDecimal(strValue))
                    {
                        switch (tType.ToLower())
                        {
                            case "double":
                                returnValue = System.Convert.ToDouble(strValue).ToString();
                                break;
                            case "int64":
                                returnValue = System.Convert.ToInt64(System.Convert.ToDouble(strValue)).ToString();
                                break;
                            default:
                                returnValue = "0";
                                break;
                        }
                    }
                    else
                        returnValue = "0";
                }
                else
                    returnValue = "0";

            }
            catch (Exception)
            {
                // An overflow, such as a digit string too large for the target type, lands here
                // and yields "0".
                returnValue = "0";

            }
            return returnValue;
        }

        /// <summary>
        /// True only for a non-empty string of ASCII digits 0-9. A sign, space or separator makes
        /// it false.
        /// </summary>
        private static bool IsNumber(String strValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    for (int i = 0; i < strValue.Length; i++)
                    {
                        if ((strValue[i] < '0') ||
                            (strValue[i] > '9'))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {

                return false;
            }

        }


        /// <summary>
        /// True for non-empty text made of ASCII digits plus at most one current-culture decimal
        /// separator. A string with no separator passes too, although IsNumber catches those first
        /// in ConvertToType.
        /// </summary>
        private static bool IsDecimal(String strValue)
        {
            Int32 count = 0;
            try
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    for (int i = 0; i < strValue.Length; i++)
                    {
                        // Each character is compared with the separator as a string, so a
                        // separator is counted only when it is a single character, such as "." or
                        // ",".
                        if (strValue[i].ToString() == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                            count++;
                    }

                    if (count > 1)
                        return false;

                    for (int i = 0; i < strValue.Length; i++)
                    {
                        if ((strValue[i] < '0') || (strValue[i] > '9'))
                        {
                            if (strValue[i].ToString() != System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                            {
                                if (strValue[i].ToString() != System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
