/*
 * Holds one backup set's display values as bindable properties. The three string setters store a
 * new value and raise PropertyChanged through RaisePropertyChanged only when it differs from the
 * stored one, while ImageIndex and Type are plain auto-properties.
 */
using BriveDor.ViewModels.Backup;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.ViewModels.Backup
{
    public class BackupSetModel : INotifyPropertyChanged
    {
        /// <summary>
        /// With no subscribers the null-conditional invoke does nothing; derived classes may
        /// override it.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts empty, not null. The name passed on notification must match the property,
        /// FilesCount, not this field.
        /// </summary>
        private string fileCount = string.Empty;
        public string FilesCount
        {
            get{
                return fileCount;
            } 
            set {
                if (fileCount != value)
                {
                    fileCount = value;
                    this.RaisePropertyChanged("FilesCount");
                }
            }
        }
        private string fileSize = string.Empty;
        public string FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                if (fileSize != value)
                {
                    fileSize = value;
                    this.RaisePropertyChanged("FileSize");
                }
            }
        }
        private string fileName = string.Empty;
        public string FileName 
        {
            get
            {
                return fileName;
            }
            set
            {
                if (fileName != value)
                {
                    fileName = value;
                    this.RaisePropertyChanged("FileName");
                }
            }
        }
        /// <summary>
        /// These raise no notification, so bindings won't see later changes.
        /// </summary>
        public int ImageIndex { get; set; }
        public FileType Type { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
