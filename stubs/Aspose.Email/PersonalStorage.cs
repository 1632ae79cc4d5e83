// Plain stand-in for Aspose.Email's PST store (no served package writes the Outlook PST format):
// only the members that MBOXtoNSFConverter calls. It keeps the store's folder tree and messages and
// writes them to the file at its path as a plain-text listing, which FromFile reads back to add to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Outlook;

namespace Aspose.Email.Outlook.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public enum StandardIpmFolder
    {
        Inbox,
        Outbox,
        DeletedItems,
        Drafts,
        Appointments,
        Journal,
        Notes
    }

    public class PersonalStorage : IDisposable
    {
        private const string Heading = "Plain-text listing of a PST store written by the PST stand-in of MBOXtoNSFConverter; it is not the Outlook PST format.";
        private readonly string path;

        private PersonalStorage(string path)
        {
            this.path = path;
            Store = new MessageStore();
            RootFolder = new FolderInfo(null, "", "");
        }

        public MessageStore Store { get; private set; }
        public FolderInfo RootFolder { get; private set; }

        // Writes the empty store at once, so a path that can't be written fails here
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            PersonalStorage pst = new PersonalStorage(path);
            pst.Write();
            return pst;
        }

        /// <summary>
        /// The writable argument is ignored and the store is always written back on Dispose, while
        /// Aspose.Email opens the store read-only when writable is false.
        /// </summary>
        public static PersonalStorage FromFile(string path, bool writable)
        {
            PersonalStorage pst = new PersonalStorage(path);
            FolderInfo folder = pst.RootFolder;
            foreach (string line in File.ReadAllLines(path).Skip(1))
            {
                if (line.StartsWith("Store: "))
                {
                    pst.Store.ChangeDisplayName(line.Substring(7));
                }
                else if (line.StartsWith("Folder: "))
                {
                    int classStart = line.LastIndexOf(" [");
                    string containerClass = line.Substring(classStart + 2, line.Length - classStart - 3);
                    folder = pst.RootFolder;
                    foreach (string name in line.Substring(8, classStart - 8).Split('\\').Skip(1))
                    {
                        folder = folder.EnumerateFolders().FirstOrDefault(f => f.DisplayName == name) ?? folder.AddSubFolder(name, containerClass);
                    }
                }
                else
                {
                    folder.Lines.Add(line);
                }
            }
            return pst;
        }

        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folderType)
        {
            string containerClass = folderType == StandardIpmFolder.Appointments ? "IPF.Appointment" : folderType == StandardIpmFolder.Journal ? "IPF.Journal" : folderType == StandardIpmFolder.Notes ? "IPF.StickyNote" : "IPF.Note";
            return RootFolder.AddSubFolder(name, containerClass);
        }

        /// <summary>
        /// This stub rewrites the whole file only on Create and Dispose, while Aspose.Email writes
        /// each change to the store file as it is made.
        /// </summary>
        public void Dispose()
        {
            Write();
        }

        // The store's listing: its name, then each folder with its messages
        private void Write()
        {
            List<string> lines = new List<string> { Heading, "Store: " + Store.DisplayName };
            RootFolder.List(lines);
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
        }
    }

    public class MessageStore
    {
        internal string DisplayName = "";

        public void ChangeDisplayName(string displayName)
        {
            DisplayName = displayName;
        }
    }

    public class FolderInfo
    {
        internal readonly List<string> Lines = new List<string>();
        private readonly List<FolderInfo> folders = new List<FolderInfo>();
        private readonly FolderInfo parent;
        private readonly string containerClass;

        internal FolderInfo(FolderInfo parent, string displayName, string containerClass)
        {
            this.parent = parent;
            DisplayName = displayName;
            this.containerClass = containerClass;
        }

        public string DisplayName { get; private set; }

        public IEnumerable<FolderInfo> EnumerateFolders()
        {
            return folders;
        }

        public FolderInfo AddSubFolder(string name)
        {
            return AddSubFolder(name, "IPF.Note");
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            if (name == "" || folders.Any(folder => folder.DisplayName == name))
            {
                throw new ArgumentException("A folder needs a name that no other folder beside it has: '" + name + "'");
            }
            FolderInfo subFolder = new FolderInfo(this, name, containerClass);
            folders.Add(subFolder);
            return subFolder;
        }

        public string RetrieveFullPath()
        {
            return parent == null ? "" : parent.RetrieveFullPath() + "\\" + DisplayName;
        }

        /// <summary>
        /// Only the subject, sender, recipients, delivery time, body type and attachment names are
        /// kept, as text lines; the body and attachment data are dropped, unlike Aspose.Email,
        /// which stores the whole message.
        /// </summary>
        public void AddMessage(MapiMessage message)
        {
            Lines.Add("    Message: " + message.Subject);
            Lines.Add("        From: " + message.Sender);
            Lines.Add("        To: " + message.Recipients.List(MapiRecipientType.MAPI_TO));
            Lines.Add("        Cc: " + message.Recipients.List(MapiRecipientType.MAPI_CC));
            Lines.Add("        Bcc: " + message.Recipients.List(MapiRecipientType.MAPI_BCC));
            Lines.Add("        Delivered: " + message.DeliveryTime);
            Lines.Add("        Body: " + message.BodyType);
            Lines.AddRange(message.Attachments.Items.Select(attachment => "        Attachment: " + attachment.Key));
        }

        internal void List(List<string> lines)
        {
            if (parent != null)
            {
                lines.Add("Folder: " + RetrieveFullPath() + " [" + containerClass + "]");
            }
            lines.AddRange(Lines);
            foreach (FolderInfo folder in folders)
            {
                folder.List(lines);
            }
        }
    }
}
