/*
 * Classifies a file-system entry as a drive, a folder or an ordinary file.
 */
using System.IO;
using System.Windows.Forms;

namespace UserControls
{
    public enum FileType
    {
        Drive,
        Folder,
        File
    };

}
