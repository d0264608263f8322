/*
 * Writes a one-record XML log file for a sync operation. Write checks its inputs and creates the
 * target folder when it is missing. Then, under a static lock, WriteNewXML replaces the file with
 * a records element holding a single record. Errors are traced, not thrown to the caller.
 */
using System;
using System.IO;
using System.Xml;

namespace Sync
{
    public class XMLogWriter
    {
        public enum OperationType { SyncUp, SyncDown, SyncDel, SyncRen };
        private static object lockThis = new object();
        public static void Write(string DateTime, string BriveDorUserId, string OperationType, string LogFile, string PathToWriteLog)
        {
            try
            {
                // The outer catch handles this exception, so missing values produce only a trace
                // entry.
                if (string.IsNullOrEmpty(DateTime) || string.IsNullOrEmpty(BriveDorUserId) || string.IsNullOrEmpty(OperationType) || string.IsNullOrEmpty(LogFile))
                {
                    throw new ArgumentNullException();
                }
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(PathToWriteLog)))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(PathToWriteLog));
                    }
                    catch(Exception ex)
                    {
                        TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception while creating folder in XMLLogWrite: " + PathToWriteLog + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        // If folder creation fails, the failure is traced and the write is
                        // skipped.
                        return;
                    }
                }
                // The static lock stops concurrent calls from opening the file at the same time.
                lock (lockThis)
                {
                    WriteNewXML(DateTime, BriveDorUserId, OperationType, LogFile, PathToWriteLog);
                }
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception while creating folder in XMLLogWrite1: " + PathToWriteLog + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);            
            }
       }

        private static void WriteNewXML(string DateTime, string BriveDorUserId, string OperationType, string LogFile, string PathToWriteLog)
        {
            // XmlWriter.Create overwrites an existing file, so the file only ever holds the latest
            // record; after two calls, only the second remains.
            using (XmlWriter w = XmlWriter.Create(PathToWriteLog))
            {
                w.WriteStartDocument();
                w.WriteStartElement("records");

                // Write elements.
                w.WriteStartElement("record");
                w.WriteElementString("DateTime", DateTime);
                w.WriteElementString("uname", BriveDorUserId);
                w.WriteElementString("optype", OperationType);
                w.WriteElementString("logfile", LogFile);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Close();
            };
        }
    }
}
