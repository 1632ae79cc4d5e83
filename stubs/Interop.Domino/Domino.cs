// Plain stand-in for the Lotus Notes client's COM interop (Notes/Domino is a host program that does not
// run here): only the members that MBOXtoNSFConverter calls. A database created from a template writes
// itself to the file at its path as a plain-text listing of what was saved in it, not in the NSF format.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Domino
{
    public enum ACLLEVEL
    {
        ACLLEVEL_READER
    }

    public enum EOL_TYPE
    {
        EOL_PLATFORM
    }

    public enum MIME_ENCODING
    {
        ENC_NONE
    }

    public enum EMBED_TYPE
    {
        EMBED_ATTACHMENT
    }

    public class NotesSession
    {
        public bool ConvertMime { get; set; }

        /// <summary>
        /// The password is ignored here; in Notes it unlocks the user ID, and a wrong one makes
        /// Initialize fail.
        /// </summary>
        public void Initialize(string password)
        {
        }

        public NotesDbDirectory GetDbDirectory(string server)
        {
            return new NotesDbDirectory();
        }

        public NotesStream CreateStream()
        {
            return new NotesStream();
        }
    }

    public class NotesSessionClass : NotesSession
    {
    }

    public class NotesDbDirectory
    {
        // The template database of that name
        public NotesDatabase OpenDatabase(string dbFile, bool failover)
        {
            return new NotesDatabase(dbFile, null);
        }
    }

    public class NotesDatabase
    {
        private readonly string filePath;
        private readonly string template;
        private readonly List<string> access = new List<string>();
        private readonly List<NotesDocument> documents = new List<NotesDocument>();
        private string title = "";

        internal NotesDatabase(string filePath, string template)
        {
            this.filePath = filePath;
            this.template = template;
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                Write();
            }
        }

        /// <summary>
        /// The server, inheritance flag and size limit are ignored, and the new database is only a
        /// text file at dbFile.
        /// </summary>
        public NotesDatabase CreateFromTemplate(string server, string dbFile, bool inherit, int maxSize)
        {
            NotesDatabase database = new NotesDatabase(dbFile, filePath);
            database.Write();
            return database;
        }

        public void GrantAccess(string name, ACLLEVEL level)
        {
            access.Add(name + " " + level);
            Write();
        }

        public NotesDocument CreateDocument()
        {
            return new NotesDocument(this);
        }

        internal void Save(NotesDocument document)
        {
            if (!documents.Contains(document))
            {
                documents.Add(document);
            }
            Write();
        }

        private void Write()
        {
            StringBuilder listing = new StringBuilder("Plain-text listing of a Lotus Notes database written by the Notes stand-in of MBOXtoNSFConverter; it is not the NSF format.\r\n");
            listing.Append("Template: " + template + "\r\nTitle: " + title + "\r\n");
            listing.Append(string.Concat(access.Select(entry => "Access: " + entry + "\r\n")));
            for (int i = 0; i < documents.Count; i++)
            {
                listing.Append("Document " + (i + 1) + "\r\n" + string.Concat(documents[i].Lines.Select(line => "    " + line + "\r\n")));
            }
            File.WriteAllText(filePath, listing.ToString());
        }
    }

    // A document keeps its items, MIME headers, body, attachments and folder as the lines of its listing
    public class NotesDocument
    {
        internal readonly List<string> Lines = new List<string>();
        private readonly NotesDatabase database;

        internal NotesDocument(NotesDatabase database)
        {
            this.database = database;
        }

        public void ReplaceItemValue(string itemName, object value)
        {
            Lines.RemoveAll(line => line.StartsWith(itemName + ": "));
            Lines.Add(itemName + ": " + value);
        }

        public NotesMIMEEntity CreateMIMEEntity(string itemName)
        {
            return new NotesMIMEEntity(this);
        }

        public NotesRichTextItem CreateRichTextItem(string itemName)
        {
            return new NotesRichTextItem(this);
        }

        public void Save(bool force, bool makeResponse, bool markRead)
        {
            database.Save(this);
        }

        public void PutInFolder(string folderName, bool createOnFail)
        {
            Lines.Add("Folder: " + folderName);
            database.Save(this);
        }
    }

    public class NotesMIMEEntity
    {
        private readonly NotesDocument document;

        internal NotesMIMEEntity(NotesDocument document)
        {
            this.document = document;
        }

        public NotesMIMEHeader CreateHeader(string headerName)
        {
            return new NotesMIMEHeader(document, headerName);
        }

        public void SetContentFromText(NotesStream stream, string contentType, MIME_ENCODING encoding)
        {
            document.Lines.Add("Content-Type: " + contentType);
            document.Lines.Add("Body: " + stream.Text);
        }
    }

    public class NotesMIMEHeader
    {
        private readonly NotesDocument document;
        private readonly string headerName;

        internal NotesMIMEHeader(NotesDocument document, string headerName)
        {
            this.document = document;
            this.headerName = headerName;
        }

        public void SetHeaderVal(string headerValue)
        {
            document.Lines.Add(headerName + ": " + headerValue);
        }
    }

    public class NotesStream
    {
        internal readonly StringBuilder Text = new StringBuilder();

        public void WriteText(string text, EOL_TYPE eolType)
        {
            Text.Append(text);
        }

        public void Close()
        {
        }
    }

    public class NotesRichTextItem
    {
        private readonly NotesDocument document;

        internal NotesRichTextItem(NotesDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// The type, class and name are ignored, and the file is only measured, not stored; Notes
        /// stores the file's contents in the rich-text item.
        /// </summary>
        public void EmbedObject(EMBED_TYPE type, string objectClass, string source, string name)
        {
            document.Lines.Add("Attachment: " + Path.GetFileName(source) + " (" + new FileInfo(source).Length + " bytes)");
        }
    }
}
