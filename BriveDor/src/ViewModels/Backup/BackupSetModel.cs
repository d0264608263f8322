/*
 * Holds the display values for one backup-set row and tells bound views through PropertyChanged
 * when its name, count or size text changes.
 */
using System.ComponentModel;
using UserControls;

namespace BriveDor.ViewModels.Backup
{
    public class BackupSetModel : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Methods

        /// <summary>
        /// When there are no subscribers the event is null and nothing is raised.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Methods



        #region Properties

        private string fileCount = string.Empty;
        private string fileSize = string.Empty;
        private string fileName = string.Empty;


        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                // Setters raise the event only on a real change, so assigning the same string
                // again sends no notification.
                if (fileName != value)
                {
                    fileName = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }

        public string FilesCount
        {
            get
            {
                return fileCount;
            }
            set
            {
                if (fileCount != value)
                {
                    fileCount = value;
                    // The raised name must match the property FilesCount rather than its field
                    // fileCount, or bindings miss the update.
                    RaisePropertyChanged("FilesCount");
                }
            }
        }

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
                    RaisePropertyChanged("FileSize");
                }
            }
        }
        /// <summary>
        /// These auto-properties raise no notification, so bound views do not see later changes to
        /// them. FileSizeBytes is stored apart from the FileSize text and is not kept in step with
        /// it.
        /// </summary>
        public int ImageIndex { get; set; }

        public FileType Type { get; set; }

        public long FileSizeBytes { get; set; }

        #endregion Properties
    }
}
