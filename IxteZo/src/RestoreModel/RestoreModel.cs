/*
 * Holds restore-side models. RestoreModel has only an empty constructor. SearchResultModel turns
 * one search result into display values: a Windows-style name, a formatted size for entries of
 * type "F", a modified date re-formatted in the current culture, and a UTC ConvertedDate. Its
 * IsSelected property raises the ItemSelected or ItemDeSelected events. VersionClass holds one
 * version row whose date text is normalized the same way.
 */
using System;
using IDComponent.Utility;

namespace IxteZo.RestoreModel
{
    internal class RestoreModel : IRestoreModel
    {
        public RestoreModel()
        {
        }
    }

    public class SearchResultModel : NotifyProperty
    {
        string _name;
        private string _version;
        private string _size;
        private string _origSize;
        private string _modified;
        private bool _isSelected;
        private string _fresType;
        public event ItemSelectedEventHandler ItemSelected;
        public event ItemSelectedEventHandler ItemDeSelected;
        /// <summary>
        /// The name exactly as given to the constructor, before any path conversion.
        /// </summary>
        public string OrigName { get; private set; }
        public DateTime ConvertedDate { get; private set; }
        public string RefId { get; private set; }
        public string WimIndexes { get; set; }
        public string Wlib { get; set; }
        public string FresType
        {
            get
            {
                return _fresType;
            }
            private set
            {
                _fresType = value;
            }
        }

        public string OrigSize
        {
            get
            {
                return _origSize;
            }
            private set
            {
                _origSize = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = Util.ConvertToWinPath(value);
                RaisePropertyChanged("Name");
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        public string Size
        {
            get
            {
                return _size;
            }
            // Ignores empty values and any FresType other than "F", so FresType must be set before
            // Size; otherwise _size and FormattedSize stay unset and no notification is raised.
            private set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (FresType == "F")
                    {
                        _size = value;
                        FormattedSize = FormatSize(value);
                        RaisePropertyChanged("Size");
                    }
                }
            }
        }

        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";
        private string _formattedSize;
        public string FormattedSize
        {
            get
            {
                return _formattedSize;
            }
            set
            {
                _formattedSize = value;
                RaisePropertyChanged("FormattedSize");
            }
        }
        public string Modified
        {
            get
            {
                return _modified;
            }
            // Text that parses under the current culture is stored in that culture's default
            // date-time form; text that fails to parse is stored unchanged.
            set
            {
                try
                {
                    _modified = DateTime.Parse(value, System.Globalization.CultureInfo.CurrentCulture).ToString();
                }
                catch
                {
                    _modified = value;
                }
                RaisePropertyChanged("Modified");
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // Notifies on every set, even when the value is unchanged, and then raises exactly one
            // of the two item events.
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
                if (_isSelected)
                    RaiseItemSelected();
                else
                    RaiseItemDeSelected();
            }
        }

        /// <summary>
        /// A name of "/" leaves every member unset. Otherwise a drive location keeps its name, and
        /// any other name loses its leading slashes and gains a "\\" prefix before the Name setter
        /// converts it. For example, "/srv/share" becomes "\\srv/share" going into
        /// ConvertToWinPath.
        /// </summary>
        public SearchResultModel(string name, string version, string size, string modified, string refId,string frestype)
        {
            if (name != "/")
            {
                FresType = frestype;
                Name = name;
                Size = size;
                Modified = modified;
                if (Util.IsDriveLocation(name))
                {
                    Name = name;
                }
                else
                {
                    Name = @"\\" + name.TrimStart(new char[] { '/' });
                }

                OrigName = name;
                RefId = refId;
                try
                {
                    // Written to the fields directly, so no change notification is raised for
                    // these two values.
                    this._version = version;
                    this._origSize = size;
                    DateTime modifiedDate = DateTime.UtcNow;
                    // Parses the already normalized Modified text and converts it to UTC; if
                    // parsing fails, the current UTC time is used instead.
                    if (DateTime.TryParse(this.Modified, out modifiedDate))
                    {
                        this.ConvertedDate = modifiedDate.ToUniversalTime();
                    }
                    else
                    {
                        this.ConvertedDate = DateTime.UtcNow;
                    }
                }
                catch (Exception ex)
                {
                    this.ConvertedDate = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Scales by powers of 1024 to two decimals in the current culture, for example "1536"
        /// gives "1.50 KB" and "1073741824" gives "1.00 GB"; a negative value gives "0.00 B" and
        /// non-numeric text gives "0 KB".
        /// </summary>
        private string FormatSize(string size)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            try
            {
                var len = Convert.ToInt64(size);
                double sizeVar = 0;
                if (len < 1024 && len >= 0)
                {
                    return string.Format("{0:0.00} {1}", len, sizes[0]);
                }
                else if (len >= 1024 && len < 1048576)
                {
                    sizeVar = (double)len / 1024;
                    return string.Format("{0:0.00} {1}", sizeVar, sizes[1]);
                }
                else if (len >= 1048576 && len < 1073741824)
                {
                    sizeVar = (double)len / 1024;
                    sizeVar = sizeVar / 1024;
                    return string.Format("{0:0.00} {1}", sizeVar, sizes[2]);
                }
                else if (len >= 1073741824 && len < 1099511627776)
                {
                    sizeVar = (double)len / 1024;
                    sizeVar = sizeVar / 1024;
                    sizeVar = sizeVar / 1024;
                    return string.Format("{0:0.00} {1}", sizeVar, sizes[3]);
                }
                else if (len >= 1099511627776)
                {
                    sizeVar = (double)len / 1024;
                    sizeVar = sizeVar / 1024;
                    sizeVar = sizeVar / 1024;
                    sizeVar = sizeVar / 1024;
                    return string.Format("{0:0.00} {1}", sizeVar, sizes[4]);
                }
                return string.Format("{0:0.00} {1}", 0, sizes[0]);
            }
            catch (Exception ex)
            {
                return "0 KB";
            }
        }

        private void RaiseItemSelected()
        {
            ItemSelected?.Invoke(this);
        }

        private void RaiseItemDeSelected()
        {
            ItemDeSelected?.Invoke(this);
        }
    }

    /// <summary>
    /// One version entry of a restore item; the dttime setter normalizes date text the same way as
    /// SearchResultModel.Modified.
    /// </summary>
    public class VersionClass
    {
        private string _dttime;
        public string Size { get; set; }
        public string Wlib { get; set; }
        public string dttime
        {
            get
            {
                return _dttime;
            }
            set
            {
                try
                {
                    _dttime = DateTime.Parse(value, System.Globalization.CultureInfo.CurrentCulture).ToString();
                }
                catch
                {
                    _dttime = value;
                }
            }
        }

        public int Version { get; set; }
    }

}
