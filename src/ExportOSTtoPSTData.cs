/*
 * Exports mail messages to one of five targets: a PST store through Aspose.Email, a new Notes
 * database through the Domino classes, or one MSG, EML or HTML file per message under a chosen
 * directory. Clicking Export maps the combo box choice to whatToExport and runs LoadData on a
 * BackgroundWorker. LoadData visits each checked FolderList entry, calls PopulateFilesForChild to
 * parse that entry's messages with LumiSoft's Mime into the MessageList and MessageHeaderList
 * fields, and then converts and writes the messages one by one. UI updates from the worker go
 * through Invoke. The stopping field, set by Exit or by closing the form, is checked before each
 * message. For PST output, CreatePST opens pst, AddFolder and initFolder choose targetFolder for
 * each entry, and ReleaseStore disposes pst at the end of the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Outlook;
using LumiSoft.Net.Mime;
using Domino;
using MapiMessage = Aspose.Email.Outlook.MapiMessage;
using BodyContentType = Aspose.Email.Outlook.BodyContentType;
using MapiRecipientType = Aspose.Email.Outlook.MapiRecipientType;
using StandardIpmFolder = Aspose.Email.Outlook.Pst.StandardIpmFolder;
using FileFormatVersion = Aspose.Email.Outlook.Pst.FileFormatVersion;
using PersonalStorage = Aspose.Email.Outlook.Pst.PersonalStorage;
using saveOptions = Aspose.Email.Mail.SaveOptions;
using Path = System.IO.Path;

namespace MBOXtoNSFConverter
{
    /// <summary>
    /// All export state lives in instance fields, so an export depends on whatever earlier runs and
    /// handlers left there. LoadData disables Export while it runs. It enables the button again
    /// when it finishes normally or reports an error. A run ended by a stop request returns before
    /// that point and leaves the button disabled.
    /// </summary>
    public class ExportOSTtoPSTData : System.Windows.Forms.Form
    {
        #region Variables Declaration

        /// <summary>
        /// The chosen output kind, compared against the RES type constants in LoadData.
        /// btnExport_Click proceeds only when this is non-empty, and it then overwrites the value
        /// from cmbConvertTo. The SaveAs handlers and textBox1_TextChanged therefore only influence
        /// that non-empty check, never which branch runs.
        /// </summary>
        private string whatToExport = "";

        private string Labeldata;
        private Mime tempmime;
        /// <summary>
        /// Read only by btnExit_Click and the FormClosing handler, and both of them wrap that
        /// access in try/catch.
        /// </summary>
        private Thread workerThread;
        private ThreadStart tThread;
        public TreeView treeView
        {
            get; set;
        }
        /// <summary>
        /// Compared against RES.STR_DEMOMODE in two places. In btnExport_Click a difference shows
        /// RES.STR_SELECTTREENODE before the export starts. In every LoadData loop a difference
        /// stops the loop after 30 messages for each tree entry.
        /// </summary>
        public string SoftwareAs { get; set; }
        /// <summary>
        /// Set to RES.STR_DEFAULTSTORENAME when the form loads, and used both as the PST store's
        /// display name and inside the PST file name. GetNSFPath overwrites it with
        /// RES.STR_NSFSTORENAME. As a result, a PST export that follows a Notes export in the same
        /// form uses the Notes name.
        /// </summary>
        public string DestinationStoreName { get; set; }
        /// <summary>
        /// Removed as a plain substring from each tree node's FullPath to get the folder path
        /// relative to the source. For example, the prefix D:\src and the node path D:\src\Work\Box
        /// leave \Work\Box.
        /// </summary>
        public string SourceFolderPath { get; set; }
        /// <summary>
        /// LoadData visits every entry but reads and exports only those whose TreeNode is checked.
        /// Each node's FullPath must be a real directory or file path, because
        /// PopulateFilesForChild opens it directly. LoadData dereferences this list without a null
        /// check, so it must be assigned before Export is clicked.
        /// </summary>
        public List<clsFolderList> FolderList { get; set; }
        /// <summary>
        /// The Notes branch writes each attachment to tempPath followed directly by the
        /// attachment's file name, with no separator added in between. This value must therefore
        /// end with its own directory separator for the files to land inside the folder.
        /// </summary>
        public string tempPath { get; set; }
        /// <summary>
        /// Opened by CreatePST for PST exports and used by AddFolder and initFolder to walk and
        /// create folders. ReleaseStore disposes it at the end of every run, whatever the output
        /// kind.
        /// </summary>
        private PersonalStorage pst;
        private PersonalStorage pst1;
        /// <summary>
        /// Set by initFolder to the folder that the current tree entry's messages are added to. It
        /// is replaced for each checked entry before that entry's messages are written.
        /// </summary>
        private Aspose.Email.Outlook.Pst.FolderInfo targetFolder;
        /// <summary>
        /// The destination root chosen with Browse. Every output path (PST file, Notes database,
        /// MSG/EML/HTML directories) is built from it. While it is still empty, those paths begin
        /// with the directory separator.
        /// </summary>
        string sdest;
        /// <summary>
        /// Path of the Notes database created by the most recent Notes export, as returned by
        /// GetNSFPath.
        /// </summary>
        string nsfFilePath;
        int fileCount;
        string PSTFilePath;
        string selectedStore;
        /// <summary>
        /// Set to 1 by Exit or by closing the form, and reset to 0 by Export. Every export loop
        /// checks it before each message, so a stop takes effect at the next message boundary.
        /// LoadData then releases the store and returns without showing the completion message.
        /// </summary>
        int stopping;
        int messageCount;
        string currentFile;
        StreamWriter logWriter;
        /// <summary>
        /// Scratch lists that PopulateFilesForChild appends to. LoadData assigns fresh lists before
        /// each entry so one entry's messages never mix with the previous entry's.
        /// PopulateFilesForChild then hands these same list objects to the entry, which keeps them.
        /// </summary>
        private List<Mime> MessageList;
        private List<clsMessageHeader> MessageHeaderList;

        private System.ComponentModel.IContainer components = null;
        private TextBox txtdirectory;
        private GroupBox grpSource;
        private LinkLabel lnkSelMailFolder;
        private Button btnBrowse;
        private Button btnExport;
        private Button btnExit;
        private LinkLabel lnkSelect;
        private ProgressBar pbStatus;
        private Label lblLog;
        private FolderBrowserDialog folderBrowserDialog1;
        private LinkLabel lnkMailFolder;
        private Label lblConvertTo;
        private ComboBox cmbConvertTo;

        #endregion Variables Declaration

        #region Constructors

        /// <summary>
        /// whatToExport starts non-empty, so the first click on Export passes the non-empty check
        /// in btnExport_Click. Both lists exist before InitializeComponent wires up any handler
        /// that could reach them.
        /// </summary>
        public ExportOSTtoPSTData()
        {
            whatToExport = RES.STR_LOTUSNSFTYPE;
            sdest = "";
            nsfFilePath = "";
            MessageList = new List<Mime>();
            MessageHeaderList = new List<clsMessageHeader>();
            InitializeComponent();
        }

        #endregion Constructors


        /// <summary>
        /// Only changes whatToExport, which btnExport_Click recomputes from the combo box before
        /// the worker starts.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            whatToExport = RES.STR_EMLTYPE;
        }

        /// <summary>
        /// Starts an export. It picks the output kind from the combo box and runs LoadData on a
        /// BackgroundWorker so the form stays responsive while messages are written. If
        /// whatToExport is empty, or the button's text isn't RES.STR_EXPORT, the click closes the
        /// form instead. Exceptions raised while choosing the kind or starting the worker are
        /// swallowed by the inner catch. The outer catch shows any other exception in a message
        /// box.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                // Clears a stop request left by an earlier run. Without this, every loop in the
                // new run would break at its first message.
                stopping = 0;
                if (whatToExport != "" && btnExport.Text == RES.STR_EXPORT)
                {
                    // Outside RES.STR_DEMOMODE a modal message box appears first, and the export
                    // starts once it is dismissed.
                    if (SoftwareAs != RES.STR_DEMOMODE)
                    {
                        MessageBox.Show(RES.STR_SELECTTREENODE);
                    }

                    try
                    {
                        // cmbConvertTo is a drop-down list, so its text is one of its five items
                        // or empty when nothing is selected. Any text that matches none of the
                        // constants falls back to the PST type.
                        if (cmbConvertTo.Text == RES.STR_PST)
                        {
                            whatToExport = RES.STR_PSTTYPE;
                        }
                        else if (cmbConvertTo.Text == RES.STR_LOTUSNSF)
                        {
                            whatToExport = RES.STR_LOTUSNSFTYPE;
                        }
                        else if (cmbConvertTo.Text == RES.STR_EML)
                        {
                            whatToExport = RES.STR_EMLTYPE;
                        }
                        else if (cmbConvertTo.Text == RES.STR_MSG)
                        {
                            whatToExport = RES.STR_MSGTYPE;
                        }
                        else if (cmbConvertTo.Text == RES.STR_HTMLFILE)
                        {
                            whatToExport = RES.STR_HTMLFILETYPE;
                        }
                        else
                        {
                            whatToExport = RES.STR_PSTTYPE;
                        }

                        // No RunWorkerCompleted handler is attached. LoadData catches its own
                        // exceptions and re-enables the button itself, so the worker needs nothing
                        // further from this form.
                        System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();

                        bw.DoWork += new System.ComponentModel.DoWorkEventHandler(LoadData);

                        bw.RunWorkerAsync();
                    }
                    catch
                    {

                    }
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Runs on the BackgroundWorker thread, so every access to a control is routed through
        /// InvokeRequired and Invoke. It dispatches on whatToExport to one of five branches. Each
        /// branch visits the checked FolderList entries, loads their messages with
        /// PopulateFilesForChild, derives a destination folder from the node path, writes the
        /// messages one by one and advances pbStatus. Failures for a single message or a single
        /// entry are swallowed, so a bad message is skipped without ending the run.
        /// </summary>
        public void LoadData(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            try
            {
                // Export is disabled first so that a second click can't start another worker while
                // this one is running.
                if (btnExport.InvokeRequired)
                {
                    btnExport.Invoke((MethodInvoker)(() => btnExport.Enabled = false));
                }
                else
                {
                    btnExport.Enabled = false;
                }


                // whatToExport is read only in this if/else chain, so a change to it during the
                // run does not switch branches partway through.
                if (whatToExport == RES.STR_PSTTYPE)
                {
                    // The store is created or opened once per run, before any folder is added.
                    // getPSTPath inserts a timestamp into the name when the default file already
                    // exists.
                    CreatePST(getPSTPath(sdest), DestinationStoreName);
                    foreach (var item in FolderList)
                    {
                        // Unchecked entries are skipped entirely, and their messages are never
                        // loaded.
                        if (item.TreeNode.Checked == true)
                        {
                            // Fresh lists for this entry. PopulateFilesForChild appends to these
                            // fields and then attaches them to item, so reusing the old lists
                            // would carry the previous entry's messages into this one.
                            MessageList = new List<Mime>();
                            MessageHeaderList = new List<clsMessageHeader>();
                            PopulateFilesForChild(item);
                            string sourcePath = "";
                            string parentPath = "";

                            // A null header list means PopulateFilesForChild attached nothing to
                            // this entry, such as for an empty directory or a read that failed, so
                            // the entry is skipped.
                            if (item.MessageHeaderList != null)
                            {
                                // With exactly one header, the parent node's path names the
                                // folder; otherwise the node's own path does. For example, node
                                // D:\src\Work\Box with source D:\src goes to \Work when it holds
                                // one message, and to \Work\Box when it holds two.
                                if (item.MessageHeaderList.Count == 1)
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.Parent.FullPath;
                                }
                                else
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.FullPath;
                                }

                                // The source prefix is stripped to leave a separator-delimited
                                // folder chain. A leading separator leaves an empty first segment,
                                // which AddFolder and initFolder look up like any other name.
                                var path = parentPath.Replace(SourceFolderPath, "");
                                // AddFolder creates the missing folders with
                                // RES.STR_FOLDERTYPEDEFAULT as their container type. initFolder
                                // then walks the same chain, now finds each folder, and sets
                                // targetFolder. AddFolder has no outer try, so an exception from
                                // it ends the whole run through the outer catch.
                                AddFolder(path, RES.STR_FOLDERTYPEDEFAULT);
                                initFolder(path);

                                try
                                {
                                    if (item.MessageList.Count() > 0)
                                    {
                                        int countfile = item.MessageList.Count();
                                        // sourcePath is always SourceFolderPath, so the label
                                        // names the source root rather than the entry being
                                        // exported.
                                        if (lnkMailFolder.InvokeRequired)
                                        {
                                            lnkMailFolder.Invoke((MethodInvoker)delegate ()
                                            {
                                                // The progress maximum is this entry's message
                                                // count. counti runs from 1 upward and stays within
                                                // that maximum.
                                                pbStatus.Maximum = countfile;
                                                lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                            });
                                        }
                                        else
                                        {
                                            pbStatus.Maximum = countfile;
                                            lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                        }

                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (Mime message in item.MessageList)
                                            {
                                                counti++;
                                                // Outside RES.STR_DEMOMODE, the thirty-first message
                                                // breaks the loop, so at most 30 messages are
                                                // written for each entry. counti has already been
                                                // incremented when this check and the stop check
                                                // run.
                                                if (SoftwareAs != RES.STR_DEMOMODE)
                                                {
                                                    if (counti > 30)
                                                    {
                                                        break;
                                                    }
                                                }
                                                // A stop request breaks only this entry's loop. The
                                                // outer loop still visits the remaining checked
                                                // entries: each one is loaded and, in this branch,
                                                // gets its folders before breaking at its first
                                                // message.
                                                if (stopping == 1)
                                                {
                                                    break;
                                                }

                                                try
                                                {
                                                    // A null entity array means the parsed message had
                                                    // no entities. The MapiMessage is then added with no
                                                    // header, attachments or body.
                                                    MimeEntity[] me = message.MimeEntities;
                                                    MapiMessage mapiMessage = new MapiMessage();
                                                    string subject = "";
                                                    if (me != null)
                                                    {
                                                        try
                                                        {
                                                            // Copies sender, recipients, subject and dates into
                                                            // the MapiMessage. A failure here also skips the
                                                            // read flag, but the message is still built and
                                                            // added.
                                                            GetMessageHeader(message, mapiMessage);
                                                            subject = message.MainEntity.Subject;
                                                            mapiMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                                                        }
                                                        catch { }

                                                        // Only attachments with a ContentDisposition file
                                                        // name are copied. If adding the decoded Data
                                                        // throws, the encoded bytes are tried next. If both
                                                        // fail, the attachment is left out without notice.
                                                        int attachSize = message.Attachments.Length;
                                                        for (int ai = 0; ai < attachSize; ai++)
                                                        {
                                                            if (message.Attachments[ai].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].Data);
                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].DataEncoded);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
                                                        try
                                                        {
                                                            // The body is chosen in this order: the HTML body;
                                                            // then the text body, marked Rtf when it contains
                                                            // the literal <html> and plain otherwise; then the
                                                            // raw data of the MIME entities. In that last case,
                                                            // each entity with data replaces the body set before
                                                            // it, so the last such entity wins.
                                                            if (message.BodyHtml != null)
                                                            {
                                                                mapiMessage.SetBodyContent(message.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (message.BodyText != null)
                                                            {
                                                                if (message.BodyText.Contains("<html>"))
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.Rtf);
                                                                }
                                                                else
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.PlainText);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                int entityCount = message.MimeEntities.Length;

                                                                if (entityCount > 0)
                                                                {
                                                                    for (int ei = 0; ei < entityCount; ei++)
                                                                    {
                                                                        MimeEntity entity = message.MimeEntities[ei];
                                                                        if (entity.Data != null)
                                                                        {
                                                                            mapiMessage.SetBodyContent(GetStringFromStream(entity.Data), BodyContentType.Rtf);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch { }
                                                    }

                                                    // Adds the message to the folder that initFolder
                                                    // chose for this entry. If this throws, the catch
                                                    // below loses only this message, and the loop goes
                                                    // on with counti already counted.
                                                    targetFolder.AddMessage(mapiMessage);

                                                    // Only the Invoke path updates pbStatus. The direct
                                                    // path runs only if LoadData is called on the UI
                                                    // thread.
                                                    if (lblLog.InvokeRequired)
                                                    {
                                                        lblLog.Invoke((MethodInvoker)delegate ()
                                                        {
                                                            pbStatus.Value = counti;
                                                            lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                        });
                                                    }
                                                    else
                                                    {
                                                        lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                    }
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                else if (whatToExport == RES.STR_LOTUSNSFTYPE)
                {
                    // Notes export. The whole branch sits inside one outer try. An error outside
                    // the per-entry catches, such as failing to open any template database,
                    // re-enables Export, shows the message and returns, skipping both the
                    // completion message and ReleaseStore.
                    try
                    {
                        string strToMsg = "";
                        string strFromMsg = "";
                        string strCCMsg = "";
                        string strBCCMsg = "";
                        if (btnExport.InvokeRequired)
                        {
                            btnExport.Invoke((MethodInvoker)(() => btnExport.Enabled = false));
                        }
                        else
                        {
                            btnExport.Enabled = false;
                        }
                        // A Notes session is initialised and its database directory is used to
                        // open a template database. Both calls take empty string arguments.
                        NotesSession s = new NotesSessionClass();
                        s.Initialize("");
                        NotesDbDirectory d = null;
                        NotesDatabase db = null;
                        NotesDatabase bulkmaildb = null;
                        d = s.GetDbDirectory("");
                        int idccount = 0;
                        // The template is looked up along a fixed list of paths. Each path is
                        // tried only when the previous open threw, and the first one that opens
                        // wins. If all of them fail, a warning is shown and bulkmaildb stays null,
                        // so CreateFromTemplate below throws into this branch's outer catch.
                        try
                        {
                            bulkmaildb = d.OpenDatabase("BulkMail/db2.nsf", true);
                        }
                        catch
                        {
                            try
                            {
                                bulkmaildb = d.OpenDatabase("BulkMail/dbOld28-05-15.nsf", true);
                            }
                            catch
                            {
                                try
                                {
                                    bulkmaildb = d.OpenDatabase("BulkMail/db0.nsf", true);
                                }
                                catch
                                {
                                    try
                                    {
                                        bulkmaildb = d.OpenDatabase("BulkMail/db2014.nsf", true);
                                    }
                                    catch
                                    {
                                        try
                                        {
                                            bulkmaildb = d.OpenDatabase("bulkmailer/dbOld10-09-14.nsf", true);
                                        }
                                        catch
                                        {
                                            try
                                            {
                                                bulkmaildb = d.OpenDatabase("BulkMail\\dbold26-04-14.nsf", true);
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    bulkmaildb = d.OpenDatabase("bulkmail\\dbold19jan16.nsf", true);
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        bulkmaildb = d.OpenDatabase("bulkmail\\dbold13jun-old.nsf", true);
                                                    }
                                                    catch
                                                    {
                                                        try
                                                        {
                                                            bulkmaildb = d.OpenDatabase(RES.STR_BULKMAILDBLAST, true);
                                                        }
                                                        catch
                                                        {
                                                            MessageBox.Show("Sorry! Unable to locate Bulk Mail database", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // GetNSFPath also sets DestinationStoreName to RES.STR_NSFSTORENAME, and
                        // it inserts a timestamp into the name when the default database file
                        // already exists in sdest.
                        nsfFilePath = GetNSFPath(sdest, false);
                        // The new database takes its design from the template. Each document
                        // created below is saved into it and then filed into a folder by name.
                        db = bulkmaildb.CreateFromTemplate("", nsfFilePath, true, 0);
                        db.Title = "Email_Archives";
                        db.GrantAccess("Admin", ACLLEVEL.ACLLEVEL_READER);
                        // Same entry walk and folder choice as the PST branch. Folders are not
                        // created up front here: PutInFolder creates each folder chain when the
                        // first document is filed into it.
                        foreach (var item in FolderList)
                        {
                            if (item.TreeNode.Checked == true)
                            {
                                MessageList = new List<Mime>();
                                MessageHeaderList = new List<clsMessageHeader>();
                                PopulateFilesForChild(item);
                                string sourcePath = "";
                                string parentPath = "";
                                if (item.MessageHeaderList != null)
                                {
                                    if (item.MessageHeaderList.Count == 1)
                                    {
                                        sourcePath = SourceFolderPath;
                                        parentPath = item.TreeNode.Parent.FullPath;
                                    }
                                    else
                                    {
                                        sourcePath = SourceFolderPath;
                                        parentPath = item.TreeNode.FullPath;
                                    }

                                    var path = parentPath.Replace(SourceFolderPath, "");

                                    try
                                    {
                                        int countfile = item.MessageHeaderList.Count();
                                        if (lnkMailFolder.InvokeRequired)
                                        {
                                            lnkMailFolder.Invoke((MethodInvoker)delegate ()
                                            {
                                                pbStatus.Maximum = countfile;
                                                lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                            });
                                        }
                                        else
                                        {
                                            pbStatus.Maximum = countfile;
                                            lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                        }

                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (var message in item.MessageList)
                                            {
                                                counti++;
                                                if (SoftwareAs != RES.STR_DEMOMODE)
                                                {
                                                    if (counti > 30)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (stopping == 1)
                                                {
                                                    break;
                                                }
                                                try
                                                {
                                                    // The address strings are declared outside the loop
                                                    // and built by appending, so they are reset for
                                                    // every message. Otherwise each message would carry
                                                    // the previous message's recipients.
                                                    strToMsg = "";
                                                    strFromMsg = "";
                                                    strCCMsg = "";
                                                    strBCCMsg = "";
                                                    string text = "";
                                                    string content = "";
                                                    MimeEntity[] me = message.MimeEntities;

                                                    string subject = "";
                                                    if (me != null)
                                                    {
                                                        try
                                                        {
                                                            // Body choice follows the same order as the
                                                            // MapiMessage branches. text records which content
                                                            // type is used below: RES.STR_FOLDERTYPEINLINE for
                                                            // HTML, including text that contains <html>, and
                                                            // RES.STR_FOLDERTYPETEXTPLAIN otherwise.
                                                            if (message.BodyHtml != null)
                                                            {
                                                                content = message.BodyHtml;
                                                                text = RES.STR_FOLDERTYPEINLINE;
                                                            }
                                                            else if (message.BodyText != null)
                                                            {
                                                                if (message.BodyText.Contains("<html>"))
                                                                {
                                                                    content = message.BodyText;
                                                                    text = RES.STR_FOLDERTYPEINLINE;
                                                                }
                                                                else
                                                                {
                                                                    content = message.BodyText;
                                                                    text = RES.STR_FOLDERTYPETEXTPLAIN;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                int entityCount = message.MimeEntities.Length;

                                                                if (entityCount > 0)
                                                                {
                                                                    for (int ei = 0; ei < entityCount; ei++)
                                                                    {
                                                                        MimeEntity entity = message.MimeEntities[ei];
                                                                        if (entity.Data != null)
                                                                        {
                                                                            content = GetStringFromStream(entity.Data);
                                                                            text = RES.STR_FOLDERTYPETEXTPLAIN;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch { }
                                                    }

                                                    // For each entity, the From, Cc, Bcc and To
                                                    // mailboxes are joined as MailboxString followed by
                                                    // ';'. For example, two To mailboxes m1 and m2 give
                                                    // m1;m2; with a trailing separator. The last
                                                    // non-null Subject among the entities is the one
                                                    // kept.
                                                    int meSize = me.Length;
                                                    for (int u = 0; u < meSize; u++)
                                                    {
                                                        if (me[u].From != null)
                                                        {
                                                            try
                                                            {
                                                                AddressList al = me[u].From;
                                                                for (int j = 0; j < al.Count; j++)
                                                                {
                                                                    if (al[idccount] != null)
                                                                    {
                                                                        try
                                                                        {
                                                                            MailboxAddress ma = (MailboxAddress)al[j];
                                                                            if (ma != null)
                                                                            {
                                                                                strFromMsg = strFromMsg + ma.MailboxString + ";";
                                                                            }
                                                                        }
                                                                        catch (Exception) { }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception) { }
                                                        }

                                                        if (me[u].Cc != null)
                                                        {
                                                            try
                                                            {
                                                                AddressList al = me[u].Cc;
                                                                for (int j = 0; j < al.Count; j++)
                                                                {
                                                                    if (al[j] != null)
                                                                    {
                                                                        try
                                                                        {
                                                                            MailboxAddress ma = (MailboxAddress)al[j];
                                                                            if (ma != null)
                                                                            {
                                                                                strCCMsg = strCCMsg + ma.MailboxString + ";";
                                                                            }
                                                                        }
                                                                        catch (Exception) { }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception) { }
                                                        }

                                                        if (me[u].Bcc != null)
                                                        {
                                                            try
                                                            {
                                                                AddressList al = me[u].Bcc;
                                                                for (int j = 0; j < al.Count; j++)
                                                                {
                                                                    if (al[j] != null)
                                                                    {
                                                                        try
                                                                        {
                                                                            MailboxAddress ma = (MailboxAddress)al[j];
                                                                            if (ma != null)
                                                                            {
                                                                                strBCCMsg = strBCCMsg + ma.MailboxString + ";";
                                                                            }
                                                                        }
                                                                        catch (Exception) { }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception) { }
                                                        }

                                                        if (me[u].To != null)
                                                        {
                                                            try
                                                            {
                                                                AddressList al = me[u].To;
                                                                for (int j = 0; j < al.Count; j++)
                                                                {
                                                                    if (al[idccount] != null)
                                                                    {
                                                                        try
                                                                        {
                                                                            MailboxAddress ma = (MailboxAddress)al[j];
                                                                            if (ma != null)
                                                                            {
                                                                                strToMsg = strToMsg + ma.MailboxString + ";";
                                                                            }
                                                                        }
                                                                        catch (Exception) { }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception) { }
                                                        }

                                                        if (me[u].Subject != null)
                                                        {
                                                            subject = me[u].Subject;
                                                        }
                                                    }

                                                    // One stream per message carries the body text into
                                                    // the MIME entity. It is closed once
                                                    // SetContentFromText has consumed it.
                                                    NotesStream strm = s.CreateStream();

                                                    // Each message becomes a Memo document whose Body
                                                    // item is a MIME entity. Subject, To, Cc, BCC and
                                                    // From are set as headers on that entity from the
                                                    // joined strings built above.
                                                    NotesDocument newDoc = db.CreateDocument();
                                                    newDoc.ReplaceItemValue("Form", "Memo");

                                                    NotesMIMEEntity MIMEBody = newDoc.CreateMIMEEntity("Body");

                                                    NotesMIMEHeader MIMEHeader = MIMEBody.CreateHeader("Subject");
                                                    MIMEHeader.SetHeaderVal(subject);

                                                    MIMEHeader = MIMEBody.CreateHeader("To");
                                                    MIMEHeader.SetHeaderVal(strToMsg);

                                                    MIMEHeader = MIMEBody.CreateHeader("Cc");

                                                    MIMEHeader.SetHeaderVal(strCCMsg);

                                                    MIMEHeader = MIMEBody.CreateHeader("BCC");

                                                    MIMEHeader.SetHeaderVal(strBCCMsg);

                                                    MIMEHeader = MIMEBody.CreateHeader("From");

                                                    MIMEHeader.SetHeaderVal(strFromMsg);

                                                    // PostedDate comes from the main entity's Date
                                                    // header, not from any of the entities scanned
                                                    // above.
                                                    newDoc.ReplaceItemValue("PostedDate", message.MainEntity.Date);
                                                    strm.WriteText(content, EOL_TYPE.EOL_PLATFORM);
                                                    MIME_ENCODING enc = default(MIME_ENCODING);
                                                    // HTML bodies are set with the default MIME_ENCODING
                                                    // value, and the session's ConvertMime is switched
                                                    // on afterwards. Plain bodies use ENC_NONE.
                                                    if (text == RES.STR_FOLDERTYPEINLINE)
                                                    {
                                                        MIMEBody.SetContentFromText(strm, @"text/html; charset=UTF-8", enc);
                                                        s.ConvertMime = true;
                                                    }
                                                    else
                                                    {
                                                        MIMEBody.SetContentFromText(strm, @"text/plain; charset=UTF-8", MIME_ENCODING.ENC_NONE);
                                                    }

                                                    strm.Close();

                                                    // Attachments go into a separate Body2 rich text
                                                    // item, which is created on every pass. The file
                                                    // name keeps only the part after the last backslash,
                                                    // slash or colon, with tabs removed; for example,
                                                    // C:\docs\a.pdf gives a.pdf. The file is written
                                                    // under tempPath and embedded from there. If the
                                                    // decoded bytes fail, the encoded bytes are tried.
                                                    int attachSize = message.Attachments.Length;
                                                    for (int t = 0; t < attachSize; t++)
                                                    {
                                                        NotesRichTextItem rtNote = newDoc.CreateRichTextItem("Body2");

                                                        if (message.Attachments[t].ContentDisposition_FileName != null)
                                                        {
                                                            var name = message.Attachments[t].ContentDisposition_FileName;
                                                            name = name.Replace("\t", "");
                                                            name = name.Substring(name.LastIndexOfAny(new[] { '\\', '/', ':' }) + 1);
                                                            string filename = tempPath + name;

                                                            try
                                                            {
                                                                ByteArrayToFile(filename, message.Attachments[t].Data);

                                                                rtNote.EmbedObject(EMBED_TYPE.EMBED_ATTACHMENT, "", filename, "Body2");
                                                            }
                                                            catch
                                                            {
                                                                try
                                                                {
                                                                    ByteArrayToFile(filename, message.Attachments[t].DataEncoded);

                                                                    rtNote.EmbedObject(EMBED_TYPE.EMBED_ATTACHMENT, "", filename, "Body2");
                                                                }
                                                                catch { }
                                                            }
                                                        }
                                                    }

                                                    // The document is saved and then filed under the
                                                    // relative folder path. The second argument of
                                                    // PutInFolder creates that folder when it doesn't
                                                    // exist yet.
                                                    newDoc.Save(true, true, false);

                                                    newDoc.PutInFolder(path, true);

                                                    newDoc = null;

                                                    if (lblLog.InvokeRequired)
                                                    {
                                                        lblLog.Invoke((MethodInvoker)delegate ()
                                                        {
                                                            pbStatus.Value = counti;
                                                            lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                        });
                                                    }
                                                    else
                                                    {
                                                        lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception excp)
                    {
                        if (btnExport.InvokeRequired)
                        {
                            btnExport.Invoke((MethodInvoker)delegate ()
                            {
                                btnExport.Enabled = true;
                                MessageBox.Show(excp.Message, RES.STR_MBOXLOTUSERRORTITLE);
                            });
                        }
                        else
                        {
                            btnExport.Enabled = true;
                            MessageBox.Show(excp.Message, RES.STR_MBOXLOTUSERRORTITLE);
                        }
                        return;
                    }
                }
                else if (whatToExport == RES.STR_MSGTYPE)
                {
                    // MSG export. Each entry's folder chain becomes a directory below sdest, and
                    // every message is saved there as its own file.
                    foreach (var item in FolderList)
                    {
                        if (item.TreeNode.Checked == true)
                        {
                            MessageList = new List<Mime>();
                            MessageHeaderList = new List<clsMessageHeader>();
                            PopulateFilesForChild(item);
                            string sourcePath = "";
                            string parentPath = "";
                            if (item.MessageHeaderList != null)
                            {
                                if (item.MessageHeaderList.Count == 1)
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.Parent.FullPath;
                                }
                                else
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.FullPath;
                                }

                                // Joining can double the separator. For example, sdest E:\out and
                                // the relative path \Inbox give E:\out\\Inbox, which the Replace
                                // collapses to E:\out\Inbox. CreateDirectory then makes any
                                // missing levels and does nothing for levels that already exist.
                                var path = sdest + Path.DirectorySeparatorChar +
                                    parentPath.Replace(SourceFolderPath, "");
                                path = path.Replace(@"\\", @"\");
                                Directory.CreateDirectory(path);

                                try
                                {
                                    if (item.MessageList.Count() > 0)
                                    {
                                        var countfile = item.MessageList.Count();
                                        if (lnkMailFolder.InvokeRequired)
                                        {
                                            lnkMailFolder.Invoke((MethodInvoker)delegate ()
                                            {
                                                pbStatus.Maximum = countfile;
                                                lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                            });
                                        }
                                        else
                                        {
                                            pbStatus.Maximum = countfile;
                                            lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                        }

                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (var message in item.MessageList)
                                            {
                                                counti++;
                                                if (SoftwareAs != RES.STR_DEMOMODE)
                                                {
                                                    if (counti > 30)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (stopping == 1)
                                                {
                                                    break;
                                                }
                                                try
                                                {
                                                    MimeEntity[] me = message.MimeEntities;

                                                    // The MSG, EML and HTML branches build the
                                                    // MapiMessage exactly as the PST branch does. They
                                                    // differ only in where and how the finished message
                                                    // is saved.
                                                    MapiMessage mapiMessage = new MapiMessage();
                                                    string subject = "";
                                                    if (me != null)
                                                    {
                                                        try
                                                        {
                                                            GetMessageHeader(message, mapiMessage);
                                                            subject = message.MainEntity.Subject;
                                                            mapiMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                                                        }
                                                        catch { }
                                                        int attachSize = message.Attachments.Length;
                                                        for (int ai = 0; ai < attachSize; ai++)
                                                        {
                                                            if (message.Attachments[ai].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].Data);
                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].DataEncoded);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }

                                                        try
                                                        {
                                                            if (message.BodyHtml != null)
                                                            {
                                                                mapiMessage.SetBodyContent(message.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (message.BodyText != null)
                                                            {
                                                                if (message.BodyText.Contains("<html>"))
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.Rtf);
                                                                }
                                                                else
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.PlainText);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                int entityCount = message.MimeEntities.Length;

                                                                if (entityCount > 0)
                                                                {
                                                                    for (int ei = 0; ei < entityCount; ei++)
                                                                    {
                                                                        MimeEntity entity = message.MimeEntities[ei];
                                                                        if (entity.Data != null)
                                                                        {
                                                                            mapiMessage.SetBodyContent(GetStringFromStream(entity.Data), BodyContentType.Rtf);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch { }
                                                    }

                                                    // Hyphens, backslashes, colons and slashes become
                                                    // spaces before GetFreeFilePath replaces any
                                                    // remaining invalid file-name characters. For
                                                    // example, the subject Re: a/b becomes Re  a b, with
                                                    // two spaces.
                                                    string sub = mapiMessage.Subject.Replace("-", " ").Replace(@"\", " ").Replace(":", " ").Replace("/", " ");
                                                    // Saved through the library's Save(path) without
                                                    // options, with RES.STR_MSGEXT as the extension.
                                                    // GetFreeFilePath picks a name that doesn't exist
                                                    // yet, so earlier files are not overwritten.
                                                    mapiMessage.Save(GetFreeFilePath(path, sub, RES.STR_MSGEXT));

                                                    if (lblLog.InvokeRequired)
                                                    {
                                                        lblLog.Invoke((MethodInvoker)delegate ()
                                                        {
                                                            pbStatus.Value = counti;
                                                            lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                        });
                                                    }
                                                    else
                                                    {
                                                        lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                else if (whatToExport == RES.STR_EMLTYPE)
                {
                    // EML export. It uses the same directory layout and message building as the
                    // MSG branch; only the save call differs.
                    foreach (var item in FolderList)
                    {
                        if (item.TreeNode.Checked == true)
                        {
                            MessageList = new List<Mime>();
                            MessageHeaderList = new List<clsMessageHeader>();
                            PopulateFilesForChild(item);
                            string sourcePath = "";
                            string parentPath = "";
                            if (item.MessageHeaderList != null)
                            {
                                if (item.MessageHeaderList.Count == 1)
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.Parent.FullPath;
                                }
                                else
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.FullPath;
                                }

                                var path = sdest + Path.DirectorySeparatorChar +
                                    parentPath.Replace(SourceFolderPath, "");
                                path = path.Replace(@"\\", @"\");
                                Directory.CreateDirectory(path);

                                try
                                {
                                    if (item.MessageList.Count() > 0)
                                    {
                                        var countfile = item.MessageList.Count();
                                        if (lnkMailFolder.InvokeRequired)
                                        {
                                            lnkMailFolder.Invoke((MethodInvoker)delegate ()
                                            {
                                                pbStatus.Maximum = countfile;
                                                lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                            });
                                        }
                                        else
                                        {
                                            pbStatus.Maximum = countfile;
                                            lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                        }

                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (var message in item.MessageList)
                                            {
                                                counti++;
                                                if (SoftwareAs != RES.STR_DEMOMODE)
                                                {
                                                    if (counti > 30)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (stopping == 1)
                                                {
                                                    break;
                                                }
                                                try
                                                {
                                                    MimeEntity[] me = message.MimeEntities;

                                                    // This building follows the MSG branch step for
                                                    // step. A change to attachment or body handling has
                                                    // to be made in all four MapiMessage branches to
                                                    // keep their outputs consistent.
                                                    MapiMessage mapiMessage = new MapiMessage();
                                                    string subject = "";
                                                    if (me != null)
                                                    {
                                                        try
                                                        {
                                                            GetMessageHeader(message, mapiMessage);
                                                            subject = message.MainEntity.Subject;
                                                            mapiMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                                                        }
                                                        catch { }
                                                        int attachSize = message.Attachments.Length;
                                                        for (int ai = 0; ai < attachSize; ai++)
                                                        {
                                                            if (message.Attachments[ai].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].Data);
                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].DataEncoded);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }

                                                        try
                                                        {
                                                            if (message.BodyHtml != null)
                                                            {
                                                                mapiMessage.SetBodyContent(message.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (message.BodyText != null)
                                                            {
                                                                if (message.BodyText.Contains("<html>"))
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.Rtf);
                                                                }
                                                                else
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.PlainText);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                int entityCount = message.MimeEntities.Length;

                                                                if (entityCount > 0)
                                                                {
                                                                    for (int ei = 0; ei < entityCount; ei++)
                                                                    {
                                                                        MimeEntity entity = message.MimeEntities[ei];
                                                                        if (entity.Data != null)
                                                                        {
                                                                            mapiMessage.SetBodyContent(GetStringFromStream(entity.Data), BodyContentType.Rtf);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch { }
                                                    }

                                                    string sub = mapiMessage.Subject.Replace("-", " ").Replace(@"\", " ").Replace(":", " ").Replace("/", " ");
                                                    // saveOptions.DefaultEml selects EML output under
                                                    // RES.STR_FOLDERTYPEEMLEXT. That is the same
                                                    // extension PopulateFilesForChild reads from a
                                                    // directory, so files written here can be read back
                                                    // in as a source.
                                                    mapiMessage.Save(GetFreeFilePath(path, sub, RES.STR_FOLDERTYPEEMLEXT), saveOptions.DefaultEml);

                                                    if (lblLog.InvokeRequired)
                                                    {
                                                        lblLog.Invoke((MethodInvoker)delegate ()
                                                        {
                                                            pbStatus.Value = counti;
                                                            lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                        });
                                                    }
                                                    else
                                                    {
                                                        lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                else if (whatToExport == RES.STR_HTMLFILETYPE)
                {
                    // HTML export. It builds each message like the MSG and EML branches and saves
                    // it with saveOptions.DefaultHtml.
                    foreach (var item in FolderList)
                    {
                        if (item.TreeNode.Checked == true)
                        {
                            MessageList = new List<Mime>();
                            MessageHeaderList = new List<clsMessageHeader>();
                            PopulateFilesForChild(item);
                            string sourcePath = "";
                            string parentPath = "";

                            if (item.MessageHeaderList != null)
                            {
                                if (item.MessageHeaderList.Count == 1)
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.Parent.FullPath;
                                }
                                else
                                {
                                    sourcePath = SourceFolderPath;
                                    parentPath = item.TreeNode.FullPath;
                                }

                                // The same relative folder as the other file branches, built in
                                // two steps.
                                string folder = parentPath;
                                folder = folder.Replace(SourceFolderPath, "");
                                var path = sdest + Path.DirectorySeparatorChar + folder;

                                path = path.Replace(@"\\", @"\");
                                Directory.CreateDirectory(path);

                                try
                                {
                                    if (item.MessageList.Count() > 0)
                                    {
                                        var countfile = item.MessageList.Count();
                                        if (lnkMailFolder.InvokeRequired)
                                        {
                                            lnkMailFolder.Invoke((MethodInvoker)delegate ()
                                            {
                                                pbStatus.Maximum = countfile;
                                                lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                            });
                                        }
                                        else
                                        {
                                            pbStatus.Maximum = countfile;
                                            lnkMailFolder.Text = RES.STR_EXPORTDEPLOY + sourcePath + "'";
                                        }

                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (var message in item.MessageList)
                                            {
                                                counti++;
                                                if (SoftwareAs != RES.STR_DEMOMODE)
                                                {
                                                    if (counti > 30)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (stopping == 1)
                                                {
                                                    break;
                                                }
                                                try
                                                {
                                                    MimeEntity[] me = message.MimeEntities;

                                                    MapiMessage mapiMessage = new MapiMessage();
                                                    string subject = "";
                                                    if (me != null)
                                                    {
                                                        try
                                                        {
                                                            GetMessageHeader(message, mapiMessage);
                                                            subject = message.MainEntity.Subject;
                                                            mapiMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                                                        }
                                                        catch { }
                                                        int attachSize = message.Attachments.Length;
                                                        for (int ai = 0; ai < attachSize; ai++)
                                                        {
                                                            if (message.Attachments[ai].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].Data);
                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        mapiMessage.Attachments.Add(message.Attachments[ai].ContentDisposition_FileName, message.Attachments[ai].DataEncoded);
                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }

                                                        try
                                                        {
                                                            if (message.BodyHtml != null)
                                                            {
                                                                mapiMessage.SetBodyContent(message.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (message.BodyText != null)
                                                            {
                                                                if (message.BodyText.Contains("<html>"))
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.Rtf);
                                                                }
                                                                else
                                                                {
                                                                    mapiMessage.SetBodyContent(message.BodyText, BodyContentType.PlainText);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                int entityCount = message.MimeEntities.Length;

                                                                if (entityCount > 0)
                                                                {
                                                                    for (int ei = 0; ei < entityCount; ei++)
                                                                    {
                                                                        MimeEntity entity = message.MimeEntities[ei];
                                                                        if (entity.Data != null)
                                                                        {
                                                                            mapiMessage.SetBodyContent(GetStringFromStream(entity.Data), BodyContentType.Rtf);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch { }
                                                    }

                                                    string sub = mapiMessage.Subject.Replace("-", " ").Replace(@"\", " ").Replace(":", " ").Replace("/", " ");
                                                    // The .html extension is written here as a literal,
                                                    // while the other branches take their extension from
                                                    // RES.
                                                    mapiMessage.Save(GetFreeFilePath(path, sub, @".html"), saveOptions.DefaultHtml);

                                                    if (lblLog.InvokeRequired)
                                                    {
                                                        lblLog.Invoke((MethodInvoker)delegate ()
                                                        {
                                                            pbStatus.Value = counti;
                                                            lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                        });
                                                    }
                                                    else
                                                    {
                                                        lblLog.Text = RES.STR_MIGRATEEMAIL + counti + RES.STR_TONSF + subject + "'";
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                // A stopped run still calls ReleaseStore, so a PST file opened by that run is
                // disposed before the method returns.
                if (stopping == 1)
                {
                    ReleaseStore();
                    return;
                }

                // Normal end: Export is re-enabled and completion is reported on the UI thread.
                if (btnExport.InvokeRequired)
                {
                    btnExport.Invoke((MethodInvoker)delegate ()
                    {
                        btnExport.Enabled = true;
                        MessageBox.Show(RES.STR_RESULTANT, RES.STR_MBOXDONE);
                    });
                }
                else
                {
                    btnExport.Enabled = true;
                    MessageBox.Show(RES.STR_RESULTANT, RES.STR_MBOXDONE);
                }

                // The store is disposed after the completion message. In runs that never opened a
                // store, ReleaseStore's catch absorbs the failure.
                ReleaseStore();
            }
            catch (Exception ex)
            {
                // Any exception that escapes still releases the store. Invoke is called directly
                // because, when the BackgroundWorker calls this method, the handler runs on the
                // worker thread.
                ReleaseStore();
                btnExport.Invoke((MethodInvoker)delegate ()
                {
                    btnExport.Enabled = true;
                    MessageBox.Show(ex.Message);
                });
            }
        }

        // The subject's file in folder, with characters a file name can't hold made spaces and a number added where that file is there already
        private static string GetFreeFilePath(string folder, string subject, string extension)
        {
            // An empty subject still yields a name made of the extension alone, directly inside
            // the folder.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                subject = subject.Replace(c, ' ');
            }
            string file = folder + Path.DirectorySeparatorChar + subject + extension;
            // When the plain name exists, i counts 1, 2 and so on, and each candidate inserts
            // string.Format(RES.STR_FILENUMBERFORMAT, i) between the subject and the extension.
            // The first candidate that doesn't exist is returned. For example, with the plain name
            // and the i=1 name both taken, the i=2 name is returned.
            for (int i = 1; File.Exists(file); i++)
            {
                file = folder + Path.DirectorySeparatorChar + subject + string.Format(RES.STR_FILENUMBERFORMAT, i) + extension;
            }
            return file;
        }

        /// <summary>
        /// Decodes the bytes as text using StreamReader defaults: UTF-8, unless a byte-order mark
        /// at the start names another encoding. The callers pass only non-null entity data, and
        /// they use the result as a body string.
        /// </summary>
        private static string GetStringFromStream(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Builds sdest, a separator, the store name, an optional suffix and RES.STR_NSFEXT. The
        /// suffix is RES.STR_NSFARCHIVESUFFIX only when isArchive is true. Setting
        /// DestinationStoreName is a side effect that the rest of the form sees, including later
        /// PST exports.
        /// </summary>
        private string GetNSFPath(string SelectedFolder, bool isArchive)
        {
            string suffix = "";
            DestinationStoreName = RES.STR_NSFSTORENAME;
            if (isArchive)
            {
                suffix = RES.STR_NSFARCHIVESUFFIX;
            }
            string s = sdest + Path.DirectorySeparatorChar + DestinationStoreName + suffix + RES.STR_NSFEXT;

            // When the file already exists, the current time's text goes between the name and the
            // suffix, with hyphens, backslashes, RES.STR_DATESEPARATOR and colons removed. For
            // instance, a time part 10:15:30 contributes 101530. Any spaces in that text remain.
            if (File.Exists(s))
            {
                string timeStamp = DateTime.Now.ToString();
                timeStamp = timeStamp.Replace("-", "");
                timeStamp = timeStamp.Replace(@"\", "");
                timeStamp = timeStamp.Replace(RES.STR_DATESEPARATOR, "");
                timeStamp = timeStamp.Replace(@":", "");
                s = sdest + Path.DirectorySeparatorChar + DestinationStoreName +
                    timeStamp + suffix + RES.STR_NSFEXT;
            }
            return s;
        }

        /// <summary>
        /// Copies header data from every MIME entity of tempmime into msg. From sets the sender,
        /// To, Cc and Bcc add recipients with the matching MAPI type, and a non-null Subject
        /// replaces msg.Subject. For the sender and the subject, the last entity that has one wins.
        /// Nothing at all is set when the entity array is null.
        /// </summary>
        public void GetMessageHeader(Mime tempmime, MapiMessage msg)
        {
            MimeEntity[] me = tempmime.MimeEntities;

            if (me != null)
            {
                var meSize = me.Length;
                for (int i = 0; i < meSize; i++)
                {
                    // When there are several From mailboxes, the last one ends up as the sender.
                    // The sender name is the display name, or the address when the display name is
                    // empty.
                    if (me[i].From != null)
                    {
                        try
                        {
                            AddressList al = me[i].From;
                            for (int j = 0; j < al.Count; j++)
                            {
                                if (al[j] != null)
                                {
                                    try
                                    {
                                        MailboxAddress ma = (MailboxAddress)al[j];
                                        if (ma != null)
                                        {
                                            if (ma.DisplayName != "")
                                            {
                                                msg.SenderName = ma.DisplayName;
                                            }
                                            else
                                            {
                                                msg.SenderName = ma.EmailAddress;
                                            }

                                            msg.SenderEmailAddress = ma.EmailAddress;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    // Recipients are appended in entity order: within each entity, Cc comes before
                    // Bcc and Bcc before To.
                    if (me[i].Cc != null)
                    {
                        try
                        {
                            AddressList al = me[i].Cc;
                            for (int j = 0; j < al.Count; j++)
                            {
                                if (al[j] != null)
                                {
                                    try
                                    {
                                        MailboxAddress ma = (MailboxAddress)al[j];
                                        if (ma != null)
                                        {
                                            msg.Recipients.Add(ma.EmailAddress, ma.DisplayName, MapiRecipientType.MAPI_CC);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    if (me[i].Bcc != null)
                    {
                        try
                        {
                            AddressList al = me[i].Bcc;
                            for (int j = 0; j < al.Count; j++)
                            {
                                if (al[j] != null)
                                {
                                    try
                                    {
                                        MailboxAddress ma = (MailboxAddress)al[j];
                                        if (ma != null)
                                        {
                                            msg.Recipients.Add(ma.EmailAddress, ma.DisplayName, MapiRecipientType.MAPI_BCC);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    if (me[i].To != null)
                    {
                        try
                        {
                            AddressList al = me[i].To;
                            for (int j = 0; j < al.Count; j++)
                            {
                                if (al[j] != null)
                                {
                                    try
                                    {
                                        MailboxAddress ma = (MailboxAddress)al[j];
                                        if (ma != null)
                                        {
                                            msg.Recipients.Add(ma.EmailAddress, ma.DisplayName, MapiRecipientType.MAPI_TO);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    if (me[i].Subject != null)
                    {
                        msg.Subject = me[i].Subject;
                    }
                }

                // Delivery time and submit time both take the main entity's Date, whichever
                // entities supplied the other headers.
                msg.DeliveryTime = tempmime.MainEntity.Date;
                msg.ClientSubmitTime = tempmime.MainEntity.Date;
            }
        }

        /// <summary>
        /// Removes hyphens and spaces entirely. For example, Re - Q 3 first loses the hyphen and
        /// then every space, giving ReQ3.
        /// </summary>
        private string CleanSubject(string subject)
        {
            subject = subject.Replace("-", "");
            return subject.Replace(" ", string.Empty);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file with that name. If opening or writing fails,
        /// the exception is written to the console and false is returned. The Notes branch ignores
        /// the result and goes straight on to EmbedObject.
        /// </summary>
        public bool ByteArrayToFile(string _FileName, byte[] _ByteArray)
        {
            try
            {
                // Open file for writing
                System.IO.FileStream _FileStream = new System.IO.FileStream(_FileName,
                                                        System.IO.FileMode.Create, System.IO.FileAccess.Write);
                // Writes a block of bytes to this stream using data from a byte array.
                _FileStream.Write(_ByteArray, 0, _ByteArray.Length);

                // close file stream
                _FileStream.Close();

                return true;
            }
            catch (Exception _Exception)
            {
                // Error
                Console.WriteLine("Exception caught in process: {0}", _Exception.ToString());
            }

            // error occured, return false
            return false;
        }

        /// <summary>
        /// Walks FolderPath one separator-delimited segment at a time, starting from the PST root.
        /// For each segment it descends into the child whose DisplayName matches, or creates one
        /// with AddSubFolder (no type), then stores the last folder reached in targetFolder. It
        /// returns that folder's full path. A segment whose lookup or creation throws leaves parent
        /// unchanged, so the segments after it are placed one level higher.
        /// </summary>
        public string initFolder(string FolderPath)
        {
            try
            {
                var folders = FolderPath.Split(Path.DirectorySeparatorChar);
                Aspose.Email.Outlook.Pst.FolderInfo parent = pst.RootFolder;
                foreach (var folder in folders)
                {
                    if (pst != null)
                    {
                        try
                        {
                            var currentFolders = parent.EnumerateFolders();

                            bool exists = false;

                            // Matching compares DisplayName exactly, including case, and doesn't
                            // stop at the first hit. With two children of the same name, the last
                            // one listed is used.
                            foreach (var f in currentFolders)
                            {
                                if (f.DisplayName == folder)
                                {
                                    exists = true;
                                    parent = f;
                                }
                            }

                            if (!exists)
                                parent = parent.AddSubFolder(folder);
                        }
                        catch
                        {
                        }
                    }
                }
                targetFolder = parent;
            }
            catch
            {
            }
            return targetFolder.RetrieveFullPath();
        }

        /// <summary>
        /// Walks folderPath like initFolder, but creates missing folders with a container type. It
        /// returns the root's full path, not the folder it reached, and it leaves targetFolder
        /// untouched. That is why LoadData calls initFolder after it.
        /// </summary>
        public string AddFolder(string folderPath, string FolderType)
        {
            var folders = folderPath.Split(Path.DirectorySeparatorChar);
            // Maps several spellings of a folder kind to the matching RES UPPER value that is
            // passed to AddSubFolder. A value that matches none of them is passed on unchanged.
            if (FolderType == RES.STR_FOLDERTYPEJUNKUNDER ||
                    FolderType == RES.STR_OSTFOLDERJUNK)
            {
                FolderType = RES.STR_FOLDERTYPEJUNKUPPER;
            }
            else if (FolderType == RES.STR_OSTFOLDERPERSONAL ||
                   FolderType == RES.STR_FOLDERTYPEPERSONALUNDER)
            {
                FolderType = RES.STR_FOLDERTYPEPERSONALUPPER;
            }
            else if (FolderType == RES.STR_OSTFOLDERDELETED ||
                    FolderType == RES.STR_FOLDERTYPEDELETEDUNDER)
            {
                FolderType = RES.STR_FOLDERTYPEDELETEDUPPER;
            }
            else if (FolderType == RES.STR_OSTFOLDERSENT ||
                    FolderType == RES.STR_FOLDERTYPESENTUNDER)
            {
                FolderType = RES.STR_FOLDERTYPESENTUPPER;
            }
            else if (FolderType == RES.STR_OSTFOLDERTASK ||
                    FolderType == RES.STR_FOLDERTYPETASKUNDER)
            {
                FolderType = RES.STR_FOLDERTYPETASKUPPER;
            }
            // There is no outer try in this method. An exception from reading the root, or from
            // anything outside the per-segment try, propagates to the caller.
            Aspose.Email.Outlook.Pst.FolderInfo parent = pst.RootFolder;
            foreach (var folder in folders)
            {
                if (pst != null)
                {
                    try
                    {
                        IEnumerable<Aspose.Email.Outlook.Pst.FolderInfo> currentFolders = parent.EnumerateFolders();

                        bool exists = false;

                        foreach (Aspose.Email.Outlook.Pst.FolderInfo f in currentFolders)
                        {
                            if (f.DisplayName == folder)
                            {
                                exists = true;
                                parent = f;
                            }
                        }

                        if (!exists)
                        {
                            // A type is picked only when FolderType is empty, based on the name of
                            // the first missing segment and the chain below. Because FolderType is
                            // no longer empty after that, every later missing segment in the same
                            // call reuses that type.
                            if (FolderType == "")
                            {
                                if (folder == RES.STR_OSTFOLDERCALENDAR)
                                {
                                    FolderType = RES.STR_FOLDERTYPEMAILUPPER;
                                }
                                else if (folder == RES.STR_OSTFOLDERJOURNAL)
                                {
                                    FolderType = RES.STR_FOLDERTYPETASKUPPER;
                                }
                                else if (folder == RES.STR_OSTFOLDERINBOX)
                                {
                                    FolderType = RES.STR_FOLDERTYPEJUNKUPPER;
                                }
                                else if (folder == RES.STR_OSTFOLDEROUTBOX)
                                {
                                    FolderType = RES.STR_FOLDERTYPEPERSONALUPPER;
                                }
                                else if (folder == RES.STR_OSTFOLDERSENT)
                                {
                                    FolderType = RES.STR_FOLDERTYPESENTUPPER;
                                }
                                else if (folder == RES.STR_OSTFOLDERTRASH)
                                {
                                    FolderType = RES.STR_FOLDERTYPEDELETEDUPPER;
                                }
                                else
                                {
                                    FolderType = RES.STR_FOLDERTYPEMAILUPPER;
                                }
                            }
                            // The new child becomes the parent for the next segment, so a path
                            // such as A\B\C creates three nested folders.
                            parent = parent.AddSubFolder(folder, FolderType);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return pst.RootFolder.RetrieveFullPath();
        }

        /// <summary>
        /// Builds a multipart/mixed MIME message and writes it to filePath. Its inputs are
        /// ';'-separated address lists, a ';'-separated list of attachment file paths, a body
        /// string and a date string. Each stage has its own catch, so a bad address list, date or
        /// attachment is skipped and the rest is still written. The path is returned whether or not
        /// the write succeeded.
        /// </summary>
        private string CreateEmlFile(string filePath, string folderName, string contents, string bodyType,
           string mailAttach, string mailFrom, string mailTo, string mailCc, string mailBcc, string recipDate,
           string subject)
        {
            string attachmentName = "";
            try
            {
                // Initialize main entity
                Mime mimemessage = new Mime();
                MimeEntity me = mimemessage.MainEntity;

                // To always gets an address list, even when it stays empty. From, Cc and Bcc get
                // one only when their string is non-empty.
                me.To = new AddressList();
                mailTo.Trim();
                if (mailTo != "")
                {
                    try
                    {
                        // Each entry is either a bare address or address:display. For example,
                        // m1:Name;m2 adds m1 with the display Name and m2 on its own. Parts after
                        // a second colon are ignored, double quotes in the display become spaces,
                        // and a display equal to the address is dropped.
                        string[] addresses = System.Text.RegularExpressions.Regex.Split(mailTo, @";");
                        foreach (string address in addresses)
                        {
                            if (address != "")
                            {
                                string[] parts = System.Text.RegularExpressions.Regex.Split(address, @":");
                                int lenSplit = parts.Length;
                                string newMail = "";
                                string newMailTo1 = "";
                                if (lenSplit == 1)
                                {
                                    me.To.Add(new MailboxAddress(address));
                                }
                                else
                                {
                                    if (lenSplit > 1)
                                    {
                                        newMail = parts[0];
                                        newMailTo1 = parts[1];
                                        // For replacing apostrophe
                                        newMailTo1 = newMailTo1.Replace(@"""", " ");
                                    }
                                    if (newMail == newMailTo1)
                                    {
                                        me.To.Add(new MailboxAddress(newMail));
                                    }
                                    else
                                    {
                                        me.To.Add(new MailboxAddress(newMail, newMailTo1));
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                if (mailFrom != "")
                {
                    try
                    {
                        // The list is assigned before parsing. An exception partway through leaves
                        // From with the addresses added before it.
                        me.From = new AddressList();
                        mailFrom.Trim();
                        string[] addresses = System.Text.RegularExpressions.Regex.Split(mailFrom, @";");
                        foreach (string address in addresses)
                        {
                            if (address != "")
                            {
                                string[] parts = System.Text.RegularExpressions.Regex.Split(address, @":");
                                int lenSplit = parts.Length;
                                if (lenSplit == 1)
                                {
                                    me.From.Add(new MailboxAddress(address));
                                }
                                else
                                {
                                    string newMail = "";
                                    string newMailTo1 = "";
                                    if (lenSplit > 1)
                                    {
                                        newMail = parts[0];
                                        newMailTo1 = parts[1];
                                        // For replacing apostrophe
                                        newMailTo1 = newMailTo1.Replace(@"""", " ");
                                    }
                                    if (newMail == newMailTo1)
                                    {
                                        me.From.Add(new MailboxAddress(newMail));
                                    }
                                    else
                                    {
                                        me.From.Add(new MailboxAddress(newMail, newMailTo1));
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                if (mailCc != "")
                {
                    try
                    {
                        // Cc is parsed the same way as From. A failing entry ends the Cc parsing
                        // but keeps the Cc addresses added before it.
                        me.Cc = new AddressList();
                        mailCc.Trim();
                        string[] addresses = System.Text.RegularExpressions.Regex.Split(mailCc, @";");
                        foreach (string address in addresses)
                        {
                            if (address != "")
                            {
                                string[] parts = System.Text.RegularExpressions.Regex.Split(address, @":");
                                int lenSplit = parts.Length;
                                if (lenSplit == 1)
                                {
                                    me.Cc.Add(new MailboxAddress(address));
                                }
                                else
                                {
                                    string newMail = "";
                                    string newMailTo1 = "";

                                    if (lenSplit > 1)
                                    {
                                        newMail = parts[0];
                                        newMailTo1 = parts[1];
                                        // For replacing apostrophe
                                        newMailTo1 = newMailTo1.Replace(@"""", " ");
                                    }
                                    if (newMail == newMailTo1)
                                    {
                                        me.Cc.Add(new MailboxAddress(newMail));
                                    }
                                    else
                                    {
                                        me.Cc.Add(new MailboxAddress(newMail, newMailTo1));
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                if (mailBcc != "")
                {
                    try
                    {
                        // Bcc follows the same rule: the list is assigned first, so a failure
                        // keeps the earlier entries.
                        me.Bcc = new AddressList();
                        mailBcc.Trim();
                        string[] addresses = System.Text.RegularExpressions.Regex.Split(mailBcc, @";");
                        foreach (string address in addresses)
                        {
                            if (address != "")
                            {
                                string[] parts = System.Text.RegularExpressions.Regex.Split(address, @":");
                                int lenSplit = parts.Length;
                                if (lenSplit == 1)
                                {
                                    me.Bcc.Add(new MailboxAddress(address));
                                }
                                else
                                {
                                    string newMail = "";
                                    string newMailTo1 = "";

                                    if (lenSplit > 1)
                                    {
                                        newMail = parts[0];
                                        newMailTo1 = parts[1];
                                        // For replacing apostrophe
                                        newMailTo1 = newMailTo1.Replace(@"""", " ");
                                    }
                                    if (newMail == newMailTo1)
                                    {
                                        me.Bcc.Add(new MailboxAddress(newMail));
                                    }
                                    else
                                    {
                                        me.Bcc.Add(new MailboxAddress(newMail, newMailTo1));
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

                // DateTime.Parse follows the current culture. A string it can't parse throws, and
                // the message is written without a date.
                if (recipDate != null && recipDate != "")
                {
                    try
                    {
                        me.Date = DateTime.Parse(recipDate);
                    }
                    catch
                    {

                    }
                }

                if (subject != null)
                {
                    me.Subject = subject;
                }

                // Add attachment
                try
                {
                    // Attachments are added as child entities before the body, so the body ends up
                    // as the last child. Each file is read in with base64 transfer encoding and
                    // named by the file-name part of its path. One try covers the whole loop, so
                    // an unreadable file stops the attachments that come after it.
                    me.ContentType = MediaType_enum.Multipart_mixed;

                    if (mailAttach != "")
                    {
                        string[] attachments = System.Text.RegularExpressions.Regex.Split(mailAttach, @";");

                        foreach (string attach in attachments)
                        {
                            if (attach != "")
                            {
                                attachmentName = System.IO.Path.GetFileName(attach);
                                MimeEntity attachment = me.ChildEntities.Add();
                                attachment.ContentType = MediaType_enum.Application_octet_stream;
                                attachment.ContentDisposition = ContentDisposition_enum.Attachment;
                                attachment.ContentTransferEncoding = ContentTransferEncoding_enum.Base64;
                                attachment.ContentDisposition_FileName = attachmentName;
                                attachment.DataFromFile(attach);
                            }
                        }
                    }
                }
                catch
                {

                }
                try
                {
                    // Add email body
                    MimeEntity body = me.ChildEntities.Add();
                    // A bodyType that matches neither constant leaves the added body entity with
                    // no type and no data.
                    if (bodyType == RES.STR_FOLDERTYPETEXTPLAIN)
                    {
                        body.ContentType = MediaType_enum.Text_plain;
                        body.ContentTransferEncoding = ContentTransferEncoding_enum.QuotedPrintable;
                        body.ContentDisposition = ContentDisposition_enum.Inline;
                        body.DataText = contents;
                    }
                    else if (bodyType == RES.STR_FOLDERTYPEINLINE)
                    {
                        body.ContentType = MediaType_enum.Text_html;
                        body.ContentTransferEncoding = ContentTransferEncoding_enum.QuotedPrintable;
                        body.ContentDisposition = ContentDisposition_enum.Inline;
                        body.DataText = contents;
                    }
                }
                catch
                {
                }
                mimemessage.ToFile(filePath);
            }
            catch
            {

            }
            return filePath;
        }

        /// <summary>
        /// Reads the file as UTF-8, honouring a byte-order mark, one character at a time, and drops
        /// every U+0000. For example, the bytes a, 0, b give ab. The do/while reads a character
        /// before it first tests EndOfStream.
        /// </summary>
        private static string ReadTextWithoutNulls(string filePath)
        {
            StreamReader reader;
            string result = "";
            char ch;
            reader = new StreamReader(filePath, Encoding.UTF8, true);
            do
            {
                ch = (char)reader.Read();
                if (Convert.ToInt32(ch) != 0)
                {
                    result = result + ch;
                }
            } while (!reader.EndOfStream);
            reader.Close();
            reader.Dispose();
            return result;
        }

        /// <summary>
        /// Turns HTML into plain text through a fixed chain of regex replacements, and their order
        /// matters. Whitespace is flattened first, then head, script and style blocks are removed.
        /// Layout tags become tabs and line breaks, all remaining tags are stripped, entities are
        /// decoded, and finally runs of line breaks and tabs are shortened.
        /// </summary>
        public static string ConvertHtmlToText(string source)
        {
            string result;

            // Replace line breaks with space
            // because browsers inserts space
            result = source.Replace("\r", " ");
            // Replace line breaks with space
            // because browsers inserts space
            result = result.Replace("\n", " ");
            // Remove step-formatting
            result = result.Replace("\t", string.Empty);
            // Remove repeating spaces because browsers ignore them
            result = System.Text.RegularExpressions.Regex.Replace(result,
                                                                  @"( )+", " ");
            // Remove the header (prepare first by clearing attributes)
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*head([^>])*>", "<head>",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"(<( )*(/)( )*head( )*>)", "</head>",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // \r and \n were already turned into spaces, so . can reach across what were separate
            // lines. A head block spanning many lines is therefore removed in one match.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     "(<head>).*(</head>)", string.Empty,
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // remove all scripts (prepare first by clearing attributes)
            result = System.Text.RegularExpressions.Regex.Replace(result,
                 @"<( )*script([^>])*>", "<script>",
                 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                 @"(<( )*(/)( )*script( )*>)", "</script>",
                 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Whole blocks are removed, contents included. A <script> with no closing tag doesn't
            // match here; its tag is stripped later as an ordinary tag, and its content stays in
            // the text.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"(<script>).*(</script>)", string.Empty,
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // remove all styles (prepare first by clearing attributes)
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*style([^>])*>", "<style>",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"(<( )*(/)( )*style( )*>)", "</style>",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Style blocks follow the same normalise-then-remove sequence, so CSS text between the
            // tags never reaches the output.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"(<style>).*(</style>)", string.Empty,
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // insert tabs in spaces of <td> tags
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*td([^>])*>", "\t",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // insert line breaks in places of <BR> and <LI> tags
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*br( )*>", "\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Like <br>, <li> gets one line break. These patterns allow no attributes or slash, so
            // <br /> or <li class=x> aren't matched here and are simply dropped by the catch-all
            // tag removal below.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*li( )*>", "\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // insert line paragraphs (double line breaks) in place
            // if <P>, <DIV> and <TR> tags
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*div([^>])*>", "\r\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // These run before the catch-all tag removal so their replacements survive it. The <p
            // pattern matches any opening tag whose name starts with p, such as <pre>, while
            // closing tags like </p> are left for the catch-all.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*tr([^>])*>", "\r\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<( )*p([^>])*>", "\r\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Remove remaining tags like <a>, links, images,
            // comments etc - anything thats enclosed inside < >
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"<[^>]*>", string.Empty,
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // replace special characters:
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @" ", " ",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"&bull;", " * ",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"&lsaquo;", "<",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"&rsaquo;", ">",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"&trade;", "(tm)",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"&frasl;", "/",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Entities are decoded only after the tags are stripped. A &lt; or &gt; that turns
            // into < or > here is therefore kept as text and not removed as part of a tag.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"&lt;", "<",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     @"&gt;", ">",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // RES.STR_HTMLENTITY1 and RES.STR_HTMLENTITY2 are used as regex patterns with their
            // replacement texts. RES.STR_HTMLENTITYANY runs last and removes whatever it matches,
            // so the specific replacements act first.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     RES.STR_HTMLENTITY1, RES.STR_HTMLENTITY1TEXT,
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     RES.STR_HTMLENTITY2, RES.STR_HTMLENTITY2TEXT,
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     RES.STR_HTMLENTITYANY, string.Empty,
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Remove extra line breaks and tabs:
            // replace over 2 breaks with 2 and over 4 tabs with 4.
            // Prepare first to remove any whitespaces inbetween
            // the escaped characters and remove redundant tabs in between line breaks
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     "(\r)( )+(\r)", "\r\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Whitespace between tabs and breaks is squeezed out before the run-shortening loop.
            // For example, \r followed by spaces and \r becomes two adjacent \r characters, which
            // then count as one run.
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     "(\t)( )+(\t)", "\t\t",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     "(\t)( )+(\r)", "\t\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     "(\r)( )+(\t)", "\r\t",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Remove redundant tabs
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     "(\r)(\t)+(\r)", "\r\r",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Remove multiple tabs following a line break with just one tab
            result = System.Text.RegularExpressions.Regex.Replace(result,
                     "(\r)(\t)+", "\r\t",
                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Initial replacement target string for line breaks
            string breaks = "\r\r\r";
            // Initial replacement target string for tabs
            string tabs = "\t\t\t\t\t";
            // Each pass replaces runs of the current target length with the shorter form and then
            // lengthens the target by one. For example, five \r in a row become four on the pass
            // for three, because the first three shrink to two, and then become two on the pass
            // for four. The loop bound is re-read on every pass from the shrinking result.
            for (int index = 0; index < result.Length; index++)
            {
                result = result.Replace(breaks, "\r\r");

                result = result.Replace(tabs, "\t\t\t\t");
                breaks = breaks + "\r";
                tabs = tabs + "\t";
            }

            return result;
        }

        /// <summary>
        /// Every run of characters outside letters, digits, underscore and dot becomes a single
        /// space. For example, a+b!!c.txt gives a b c.txt.
        /// </summary>
        public string RemoveSpecialCharacters(string str)
        {
            return Regex.Replace(str, "[^a-zA-Z0-9_.]+", " ", RegexOptions.Compiled);
        }

        /// <summary>
        /// Input that isn't valid base64 makes Convert.FromBase64String throw FormatException. The
        /// decoded bytes are read as UTF-8, so for example aGk= gives hi.
        /// </summary>
        private string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// null maps to RES.STR_NONACCEPTCHARACTER. Any other value must be an object array whose
        /// first element is non-null, and that element's ToString is returned. Other inputs throw
        /// InvalidCastException, IndexOutOfRangeException or NullReferenceException.
        /// </summary>
        private static string ErrorCheck(object o)
        {
            if (o == null)
                return RES.STR_NONACCEPTCHARACTER;
            return ((object[])o)[0].ToString();
        }

        /// <summary>
        /// Depth-first pre-order search: each node is compared before its children, and siblings
        /// are visited in collection order. The first node whose FullPath equals path is returned,
        /// or null when none does. FullPath joins node texts with the tree's PathSeparator, so path
        /// must use that separator.
        /// </summary>
        public TreeNode GetNodeFromPath(TreeNodeCollection nodes, string path)
        {
            TreeNode treeNode = null;

            foreach (TreeNode node in nodes)
            {
                if (node.FullPath == path)
                    return node;
                if (node.Nodes.Count > 0)
                    treeNode = GetNodeFromPath(node.Nodes, path);
                if (treeNode != null)
                    return treeNode;
            }
            return null;
        }

        /// <summary>
        /// sdest and the text box change only when the dialog returns OK. Cancelling keeps the
        /// previous destination.
        /// </summary>
        private void BrowseButton_Click(object sender, System.EventArgs e)
        {
            // Show the FolderBrowserDialog.
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            DialogResult result = folderBrowserDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                sdest = folderBrowserDialog1.SelectedPath;
                txtdirectory.Text = sdest;
            }
        }

        /// <summary>
        /// Builds sdest, a separator, DestinationStoreName and RES.STR_FOLDERTYPEPERSONALDATAFILE.
        /// When that file exists, a timestamp is inserted before the suffix. Unlike GetNSFPath,
        /// this strips slashes from the time text instead of RES.STR_DATESEPARATOR; hyphens,
        /// backslashes and colons go in both.
        /// </summary>
        public string getPSTPath(string SelectedFolder)
        {
            string s = sdest + Path.DirectorySeparatorChar + DestinationStoreName + RES.STR_FOLDERTYPEPERSONALDATAFILE;

            if (File.Exists(s))
            {
                string timeStamp = DateTime.Now.ToString();
                timeStamp = timeStamp.Replace("-", "");
                timeStamp = timeStamp.Replace(@"\", "");
                timeStamp = timeStamp.Replace("/", "");
                timeStamp = timeStamp.Replace(@":", "");
                s = sdest + Path.DirectorySeparatorChar + DestinationStoreName +
                    timeStamp + RES.STR_FOLDERTYPEPERSONALDATAFILE;
            }
            return s;
        }

        /// <summary>
        /// Like the other SaveAs handlers below, this only sets whatToExport. btnExport_Click
        /// replaces that value from the combo box before the worker starts.
        /// </summary>
        private void SaveAsPST_Click(object sender, System.EventArgs e)
        {
            whatToExport = RES.STR_PSTTYPE;
        }

        private void SaveAsNSF_Click(object sender, System.EventArgs e)
        {
            whatToExport = RES.STR_NSF;
        }

        private void SaveAsEML97OrFlatFiles_Checked(object sender, EventArgs e)
        {
            whatToExport = RES.STR_EML97ORFLATFILES;
        }

        private void SaveAsMSG_Click(object sender, EventArgs e)
        {
            whatToExport = RES.STR_MSGTYPE;
        }

        private void SaveAsMSGEOFT_Checked(object sender, EventArgs e)
        {
            whatToExport = RES.STR_MSGEOFT;
        }

        /// <summary>
        /// Asks for confirmation first. On Yes it sets stopping, so LoadData's loops break at the
        /// next message, and then closes the form. The thread handling is wrapped in try/catch, so
        /// any exception from it is ignored and Close still runs.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(RES.STR_STOPCONVERTING, RES.STR_STOPPINGCONVERTATION, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                stopping = 1;
                try
                {
                    if (workerThread.ThreadState.ToString() == System.Threading.ThreadState.Running.ToString())
                    {
                        if (workerThread != null)
                        {
                            workerThread.Suspend();
                            tThread = null;
                        }
                    }
                }
                catch
                {

                }
                Close();
            }
        }

        /// <summary>
        /// Sets the stop flag for every close, including the Close called by btnExit_Click. The
        /// close itself is never cancelled here.
        /// </summary>
        private void ExportOSTtoPSTData_FormClosing(object sender, FormClosingEventArgs e)
        {
            stopping = 1;
            try
            {
                if (workerThread.ThreadState.ToString() == System.Threading.ThreadState.Running.ToString())
                {
                    if (workerThread != null)
                    {
                        workerThread.Suspend();
                        tThread = null;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Creates a Unicode-format PST at Path, or opens the existing file, and keeps it in pst.
        /// With a non-empty store name, it renames the store and adds the predefined folders. Those
        /// calls share one try, so the first failure skips the ones after it. With an empty name,
        /// neither step happens.
        /// </summary>
        public void CreatePST(string Path, string PSTStoreName)
        {
            if (!File.Exists(Path))
                pst = PersonalStorage.Create(Path, FileFormatVersion.Unicode);
            else
                pst = PersonalStorage.FromFile(Path, true);
            if (PSTStoreName != "")
            {
                pst.Store.ChangeDisplayName(PSTStoreName);
                try
                {
                    pst.CreatePredefinedFolder(RES.STR_OSTFOLDERINBOX, StandardIpmFolder.Inbox);
                    pst.CreatePredefinedFolder(RES.STR_OSTFOLDERJOURNAL, StandardIpmFolder.Journal);
                    pst.CreatePredefinedFolder(RES.STR_OSTFOLDEROUTBOX, StandardIpmFolder.Outbox);
                    pst.CreatePredefinedFolder(RES.STR_OSTFOLDERCALENDAR, StandardIpmFolder.Appointments);
                    pst.CreatePredefinedFolder(RES.STR_OSTFOLDERDELETEDITEMS, StandardIpmFolder.DeletedItems);
                    pst.CreatePredefinedFolder(RES.STR_OSTFOLDERDRAFTS, StandardIpmFolder.Drafts);
                    pst.CreatePredefinedFolder(RES.STR_OSTFOLDERNOTES, StandardIpmFolder.Notes);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Disposes pst and swallows any exception, including the one raised when no store was ever
        /// opened. pst still refers to the disposed store afterwards, so CreatePST must run again
        /// before the next PST export; LoadData does that at the start of each PST run.
        /// </summary>
        public void ReleaseStore()
        {
            try
            {
                pst.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Loads the messages behind one tree entry into the MessageList and MessageHeaderList
        /// fields, then attaches both lists to the entry. A directory path is read file by file.
        /// Any other path is opened as one text file and split into messages at lines starting with
        /// RES.STR_MBOXSEPARATOR. Each header records an index, a date, the joined From addresses,
        /// the subject and whether a named attachment exists. An escaping exception is shown unless
        /// a stop was requested.
        /// </summary>
        void PopulateFilesForChild(clsFolderList cFolderInfo)
        {
            try
            {
                // Directory.Exists is false both for files and for paths that don't exist. Both
                // cases fall through to the text-file branch, where File.OpenText throws for a
                // path that doesn't exist.
                if (Directory.Exists(cFolderInfo.TreeNode.FullPath))
                {
                    if (lnkMailFolder.InvokeRequired)
                    {
                        lblLog.Invoke((MethodInvoker)(() => lnkMailFolder.Text = RES.STR_READING + cFolderInfo.TreeNode.FullPath + "'"));
                    }
                    else
                    {
                        lnkMailFolder.Text = RES.STR_READING + cFolderInfo.TreeNode.FullPath + "'";
                    }
                    DirectoryInfo dinfo = new DirectoryInfo(cFolderInfo.TreeNode.FullPath);
                    // The lists are attached only when the directory holds at least one file. An
                    // empty directory leaves the entry's lists as they were, and LoadData skips an
                    // entry whose header list is null.
                    if (dinfo.GetFiles().Count() > 0)
                    {
                        int count = dinfo.GetFiles().Count();
                        if (count > 0)
                        {
                            int messageIndex = 0;
                            foreach (var df in dinfo.GetFiles())
                            {
                                var origExtension = df.Extension;
                                // Only files whose Extension equals RES.STR_FOLDERTYPEEMLEXT
                                // exactly, case included, are parsed, and all others are ignored.
                                // A file that fails in Mime.Parse is skipped by the catch below
                                // without using up an index.
                                if (origExtension == RES.STR_FOLDERTYPEEMLEXT)
                                {
                                    try
                                    {
                                        // Every entry keeps its own list, so all messages parsed
                                        // during a run stay referenced from FolderList until the
                                        // entries are replaced or given new lists.
                                        Mime message = Mime.Parse(df.FullName);

                                        MessageList.Add(message);

                                        clsMessageHeader messageHeader = new clsMessageHeader();

                                        string senderEmail = "";
                                        string cCMail = "";
                                        string bCCMail = "";
                                        string subject = "";
                                        string toMail = "";
                                        string date = "";
                                        MimeEntity[] me = message.MimeEntities;

                                        // When the entity array is null, the addresses, subject
                                        // and date stay empty, but the header is still recorded
                                        // with its index.
                                        if (me != null)
                                        {
                                            int meSize = me.Length;
                                            for (int ai = 0; ai < meSize; ai++)
                                            {
                                                if (me[ai].From != null)
                                                {
                                                    try
                                                    {
                                                        AddressList al = me[ai].From;
                                                        for (int j = 0; j < al.Count; j++)
                                                        {
                                                            if (al[j] != null)
                                                            {
                                                                try
                                                                {
                                                                    MailboxAddress ma = (MailboxAddress)al[j];
                                                                    if (ma != null)
                                                                    {
                                                                        senderEmail = senderEmail + ma.MailboxString + ";";
                                                                    }
                                                                }
                                                                catch (Exception) { }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }

                                                if (me[ai].Cc != null)
                                                {
                                                    try
                                                    {
                                                        AddressList al = me[ai].Cc;
                                                        for (int j = 0; j < al.Count; j++)
                                                        {
                                                            if (al[j] != null)
                                                            {
                                                                try
                                                                {
                                                                    MailboxAddress ma = (MailboxAddress)al[j];
                                                                    if (ma != null)
                                                                    {
                                                                        cCMail = cCMail + ma.MailboxString + ";";
                                                                    }
                                                                }
                                                                catch (Exception) { }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }

                                                if (me[ai].Bcc != null)
                                                {
                                                    try
                                                    {
                                                        AddressList al = me[ai].Bcc;
                                                        for (int j = 0; j < al.Count; j++)
                                                        {
                                                            if (al[j] != null)
                                                            {
                                                                try
                                                                {
                                                                    MailboxAddress ma = (MailboxAddress)al[j];
                                                                    if (ma != null)
                                                                    {
                                                                        bCCMail = bCCMail + ma.MailboxString + ";";
                                                                    }
                                                                }
                                                                catch (Exception) { }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }

                                                if (me[ai].To != null)
                                                {
                                                    try
                                                    {
                                                        AddressList al = me[ai].To;
                                                        for (int j = 0; j < al.Count; j++)
                                                        {
                                                            if (al[j] != null)
                                                            {
                                                                try
                                                                {
                                                                    MailboxAddress ma = (MailboxAddress)al[j];
                                                                    if (ma != null)
                                                                    {
                                                                        toMail = toMail + ma.MailboxString + ";";
                                                                    }
                                                                }
                                                                catch (Exception) { }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }

                                                if (me[ai].Subject != null)
                                                {
                                                    subject = me[ai].Subject;
                                                }
                                            }
                                            // For Date
                                            date = message.MainEntity.Date.ToString();
                                        }
                                        // Att becomes true when any attachment has a disposition
                                        // file name. The text-file branch below also accepts a
                                        // content-type name.
                                        messageHeader.Att = false;
                                        int attachSize = message.Attachments.Length;
                                        for (int ai = 0; ai < attachSize; ai++)
                                        {
                                            if (message.Attachments[ai].ContentDisposition_FileName != null)
                                            {
                                                messageHeader.Att = true;
                                            }
                                        }
                                        // no numbers the messages of this directory from 0, in the
                                        // order the files were read.
                                        messageHeader.no = messageIndex;
                                        messageHeader.Date = date;
                                        messageHeader.From = senderEmail;
                                        messageHeader.Subject = subject;
                                        MessageHeaderList.Add(messageHeader);
                                        messageIndex++;

                                        if (lnkMailFolder.InvokeRequired)
                                        {
                                            lblLog.Invoke((MethodInvoker)delegate ()
                                            {
                                                lblLog.Text = RES.STR_FOUNDSUBJECT + subject + "'";
                                            });
                                        }
                                        else
                                        {
                                            lblLog.Text = RES.STR_FOUNDSUBJECT + subject + "'";
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        // Both lists are handed to the entry by reference. LoadData assigns new
                        // lists to the fields before the next entry, so this entry keeps its own.
                        cFolderInfo.MessageList = MessageList;
                        cFolderInfo.MessageHeaderList = MessageHeaderList;
                    }
                }
                else
                {
                    // Text-file branch: each message is copied into a numbered file in a temp
                    // folder and parsed back with Mime.Parse. Unlike the directory branch, there
                    // is no per-message try here. One message that fails therefore ends the whole
                    // file, and the lists are not attached to the entry.
                    StreamReader reader = File.OpenText(cFolderInfo.TreeNode.FullPath);
                    string line = null;
                    bool firstLine = true;
                    long processedLength = 0;
                    if (lnkMailFolder.InvokeRequired)
                    {
                        lblLog.Invoke((MethodInvoker)(() => lnkMailFolder.Text = RES.STR_READING + cFolderInfo.TreeNode.FullPath + "'"));
                    }
                    else
                    {
                        lnkMailFolder.Text = RES.STR_READING + cFolderInfo.TreeNode.FullPath + "'";
                    }
                    // The temp folder sits under the current user's temp path and is emptied
                    // first. Message file names are appended directly to it, so the files land
                    // inside it only if RES.STR_MBOXTEMPFOLDER ends with a separator.
                    string tempFolder = Path.GetTempPath() + RES.STR_MBOXTEMPFOLDER;
                    if (Directory.Exists(tempFolder))
                    {
                        DeleteDirectoryContents(tempFolder);
                    }
                    Directory.CreateDirectory(tempFolder);
                    StringBuilder messageBuilder = new StringBuilder();
                    int messageIndex = 0;
                    clsMessageHeader messageHeader = null;
                    while (!reader.EndOfStream)
                    {
                        line = reader.ReadLine();
                        // A line starting with RES.STR_MBOXSEPARATOR, or reaching the end of the
                        // stream, closes the message built so far, and the separator line itself
                        // is not added to any message. The very first line is appended instead of
                        // closing anything, because firstLine is still true.
                        if ((line.StartsWith(RES.STR_MBOXSEPARATOR) || reader.EndOfStream) && !firstLine)
                        {
                            string messageText = messageBuilder.ToString();
                            // The index is formatted with RES.STR_EMLFILEINDEXFORMAT to name the
                            // temp file. The third message found uses index 2, and the same names
                            // are reused for every file read.
                            string fileIndex = messageIndex.ToString(RES.STR_EMLFILEINDEXFORMAT);
                            string emlFile = tempFolder + fileIndex + RES.STR_FOLDERTYPEEMLEXT;
                            // File.WriteAllText writes UTF-8 without a byte-order mark and
                            // replaces a file left by an earlier message with the same index.
                            File.WriteAllText(emlFile, messageText);
                            string senderEmail = "";
                            string toMail = "";
                            string cCMail = "";
                            string bCCMail = "";
                            string subject = "";
                            string date = "";
                            Mime message = Mime.Parse(emlFile);
                            MessageList.Add(message);
                            messageHeader = new clsMessageHeader();
                            MimeEntity[] me = message.MimeEntities;
                            if (me != null)
                            {
                                int meSize = me.Length;
                                for (int ai = 0; ai < meSize; ai++)
                                {
                                    if (me[ai].From != null)
                                    {
                                        try
                                        {
                                            AddressList al = me[ai].From;
                                            for (int j = 0; j < al.Count; j++)
                                            {
                                                if (al[j] != null)
                                                {
                                                    try
                                                    {
                                                        MailboxAddress ma = (MailboxAddress)al[j];
                                                        if (ma != null)
                                                        {
                                                            senderEmail = senderEmail + ma.MailboxString + ";";
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }
                                            }
                                        }
                                        catch (Exception) { }
                                    }

                                    if (me[ai].Cc != null)
                                    {
                                        try
                                        {
                                            AddressList al = me[ai].Cc;
                                            for (int j = 0; j < al.Count; j++)
                                            {
                                                if (al[j] != null)
                                                {
                                                    try
                                                    {
                                                        MailboxAddress ma = (MailboxAddress)al[j];
                                                        if (ma != null)
                                                        {
                                                            cCMail = cCMail + ma.MailboxString + ";";
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }
                                            }
                                        }
                                        catch (Exception) { }
                                    }

                                    if (me[ai].Bcc != null)
                                    {
                                        try
                                        {
                                            AddressList al = me[ai].Bcc;
                                            for (int j = 0; j < al.Count; j++)
                                            {
                                                if (al[j] != null)
                                                {
                                                    try
                                                    {
                                                        MailboxAddress ma = (MailboxAddress)al[j];
                                                        if (ma != null)
                                                        {
                                                            bCCMail = bCCMail + ma.MailboxString + ";";
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }
                                            }
                                        }
                                        catch (Exception) { }
                                    }

                                    if (me[ai].To != null)
                                    {
                                        try
                                        {
                                            AddressList al = me[ai].To;
                                            for (int j = 0; j < al.Count; j++)
                                            {
                                                if (al[j] != null)
                                                {
                                                    try
                                                    {
                                                        MailboxAddress ma = (MailboxAddress)al[j];
                                                        if (ma != null)
                                                        {
                                                            string mailbox = ma.MailboxString;
                                                            // In the To list, the text [],  followed by a space
                                                            // is removed from each mailbox string. With a single
                                                            // To address, toMail is just that mailbox, with no
                                                            // trailing ';'.
                                                            mailbox = mailbox.Replace("[], ", "");
                                                            if (al.Count == 1)
                                                            {
                                                                toMail = mailbox;
                                                            }
                                                            else
                                                            {
                                                                toMail = toMail + mailbox + ";";
                                                            }
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                }
                                            }
                                        }
                                        catch (Exception) { }
                                    }

                                    if (me[ai].Subject != null)
                                    {
                                        subject = me[ai].Subject;
                                    }
                                }
                                date = message.MainEntity.Date.ToString();
                                // A date equal to default(DateTime) means there was no usable Date
                                // header. GetDateFromText then scans the raw message text, and it
                                // falls back to the current time.
                                if (date == default(DateTime).ToString())
                                {
                                    date = GetDateFromText(messageText).ToString();
                                }
                            }
                            messageHeader.Att = false;
                            int attachSize = message.Attachments.Length;
                            for (int ai = 0; ai < attachSize; ai++)
                            {
                                if (message.Attachments[ai].ContentDisposition_FileName != null || message.Attachments[ai].ContentType_Name != null)
                                {
                                    messageHeader.Att = true;
                                }
                            }
                            // messageIndex numbers the messages of this file from 0, and it
                            // advances only after a message has been fully recorded.
                            messageHeader.no = messageIndex;
                            messageHeader.Date = date;
                            messageHeader.From = senderEmail;
                            messageHeader.Subject = subject;
                            MessageHeaderList.Add(messageHeader);

                            if (lnkMailFolder.InvokeRequired)
                            {
                                lblLog.Invoke((MethodInvoker)delegate ()
                                {
                                    lblLog.Text = RES.STR_FOUNDSUBJECT + subject + "'";
                                });
                            }
                            else
                            {
                                lblLog.Text = RES.STR_FOUNDSUBJECT + subject + "'";
                            }
                            processedLength += messageBuilder.Length;
                            // The builder is cleared so that the next message starts empty.
                            messageBuilder.Remove(0, messageBuilder.Length);
                            messageIndex++;
                        }
                        else
                        {
                            messageBuilder.AppendLine(line);
                        }
                        firstLine = false;
                    }
                    cFolderInfo.MessageList = MessageList;
                    cFolderInfo.MessageHeaderList = MessageHeaderList;
                }
            }
            catch (Exception ex)
            {
                // Errors raised after a stop request are not shown.
                if (stopping == 0)
                    MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the files, then empties and removes each subdirectory recursively, but keeps
        /// path itself. Each level has one try around both loops, so the first failure ends that
        /// level's walk. A subdirectory whose emptying failed then fails to delete, which ends its
        /// parent's walk as well.
        /// </summary>
        private void DeleteDirectoryContents(string path)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(path);
                foreach (FileInfo file in directory.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                {
                    DeleteDirectoryContents(subDirectory.FullName);
                    subDirectory.Delete();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes the first case-insensitive match of RES.STR_DATEPATTERN and parses it with
        /// DateTime.TryParse under the current culture. No match, or a match that won't parse, both
        /// give DateTime.Now.
        /// </summary>
        private DateTime GetDateFromText(string text)
        {
            string pattern = RES.STR_DATEPATTERN;
            Match match = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                string value = match.Value.ToString();
                DateTime parsed;
                if (DateTime.TryParse(value, out parsed))
                {
                    return parsed;
                }
                return DateTime.Now;
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Preselects the RES.STR_LOTUSNSF item, which sets the combo text that btnExport_Click
        /// maps to an output kind. If no item matches exactly, FindStringExact returns -1 and
        /// nothing is selected, so an export falls back to the PST type.
        /// </summary>
        private void ExportOSTtoPSTData_Load(object sender, EventArgs e)
        {
            cmbConvertTo.SelectedIndex = cmbConvertTo.FindStringExact(RES.STR_LOTUSNSF);
            DestinationStoreName = RES.STR_DEFAULTSTORENAME;
        }

        /// <summary>
        /// Releases only the designer components. pst is released by ReleaseStore, not here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls, and wires Browse, Export, Exit, Load and FormClosing
        /// to their handlers. The combo box is a drop-down list of the five RES output names, so
        /// its text is always one of them or empty. ControlBox is false, so the title bar has no
        /// close button and Exit is the on-form way to close.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportOSTtoPSTData));
            this.txtdirectory = new System.Windows.Forms.TextBox();
            this.grpSource = new System.Windows.Forms.GroupBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lnkSelMailFolder = new System.Windows.Forms.LinkLabel();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.lnkSelect = new System.Windows.Forms.LinkLabel();
            this.pbStatus = new System.Windows.Forms.ProgressBar();
            this.lblLog = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.lnkMailFolder = new System.Windows.Forms.LinkLabel();
            this.lblConvertTo = new System.Windows.Forms.Label();
            this.cmbConvertTo = new System.Windows.Forms.ComboBox();
            this.grpSource.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtdirectory
            // 
            this.txtdirectory.Enabled = false;
            this.txtdirectory.Location = new System.Drawing.Point(11, 16);
            this.txtdirectory.Multiline = true;
            this.txtdirectory.Name = "txtdirectory";
            this.txtdirectory.Size = new System.Drawing.Size(501, 32);
            this.txtdirectory.TabIndex = 5;
            // 
            // grpSource
            // 
            this.grpSource.Controls.Add(this.btnBrowse);
            this.grpSource.Controls.Add(this.txtdirectory);
            this.grpSource.Location = new System.Drawing.Point(9, 44);
            this.grpSource.Name = "grpSource";
            this.grpSource.Size = new System.Drawing.Size(605, 56);
            this.grpSource.TabIndex = 12;
            this.grpSource.TabStop = false;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(520, 16);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 32);
            this.btnBrowse.TabIndex = 6;
            this.btnBrowse.Text = RES.STR_BROWSE;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // lnkSelMailFolder
            // 
            this.lnkSelMailFolder.AutoSize = true;
            this.lnkSelMailFolder.Font = new System.Drawing.Font(RES.STR_FONTNAME, 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lnkSelMailFolder.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lnkSelMailFolder.Location = new System.Drawing.Point(13, 28);
            this.lnkSelMailFolder.Name = "lnkSelMailFolder";
            this.lnkSelMailFolder.Size = new System.Drawing.Size(111, 16);
            this.lnkSelMailFolder.TabIndex = 13;
            this.lnkSelMailFolder.TabStop = true;
            this.lnkSelMailFolder.Text = RES.STR_SELECTDESTINATION;
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(222, 328);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(120, 40);
            this.btnExport.TabIndex = 14;
            this.btnExport.Text = RES.STR_EXPORT;
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(348, 328);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(85, 40);
            this.btnExit.TabIndex = 15;
            this.btnExit.Text = RES.STR_EXIT;
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // lnkSelect
            // 
            this.lnkSelect.AutoSize = true;
            this.lnkSelect.Font = new System.Drawing.Font(RES.STR_FONTNAME, 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lnkSelect.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lnkSelect.Location = new System.Drawing.Point(13, 176);
            this.lnkSelect.Name = "lnkSelect";
            this.lnkSelect.Size = new System.Drawing.Size(48, 16);
            this.lnkSelect.TabIndex = 16;
            this.lnkSelect.TabStop = true;
            this.lnkSelect.Text = RES.STR_STATUS;
            // 
            // pbStatus
            // 
            this.pbStatus.Location = new System.Drawing.Point(14, 296);
            this.pbStatus.Name = "pbStatus";
            this.pbStatus.Size = new System.Drawing.Size(600, 18);
            this.pbStatus.TabIndex = 17;
            // 
            // lblLog
            // 
            this.lblLog.Font = new System.Drawing.Font(RES.STR_LOGFONTNAME, 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblLog.Location = new System.Drawing.Point(13, 244);
            this.lblLog.Name = "lblLog";
            this.lblLog.Size = new System.Drawing.Size(601, 49);
            this.lblLog.TabIndex = 18;
            // 
            // lnkMailFolder
            // 
            this.lnkMailFolder.Font = new System.Drawing.Font(RES.STR_FONTNAME, 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lnkMailFolder.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lnkMailFolder.Location = new System.Drawing.Point(14, 199);
            this.lnkMailFolder.Name = "lnkMailFolder";
            this.lnkMailFolder.Size = new System.Drawing.Size(600, 36);
            this.lnkMailFolder.TabIndex = 19;
            this.lnkMailFolder.TabStop = true;
            this.lnkMailFolder.Text = RES.STR_MAILFOLDERLINK;
            // 
            // lblConvertTo
            // 
            this.lblConvertTo.AutoSize = true;
            this.lblConvertTo.Font = new System.Drawing.Font(RES.STR_FONTNAME, 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblConvertTo.Location = new System.Drawing.Point(14, 124);
            this.lblConvertTo.Name = "lblConvertTo";
            this.lblConvertTo.Size = new System.Drawing.Size(100, 16);
            this.lblConvertTo.TabIndex = 20;
            this.lblConvertTo.Text = RES.STR_CONVERTTO;
            // 
            // cmbConvertTo
            // 
            this.cmbConvertTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbConvertTo.FormattingEnabled = true;
            this.cmbConvertTo.Items.AddRange(new object[] {
            RES.STR_LOTUSNSF,
            RES.STR_PST,
            RES.STR_EML,
            RES.STR_MSG,
            RES.STR_HTMLFILE});
            this.cmbConvertTo.Location = new System.Drawing.Point(110, 124);
            this.cmbConvertTo.Name = "cmbConvertTo";
            this.cmbConvertTo.Size = new System.Drawing.Size(504, 21);
            this.cmbConvertTo.TabIndex = 21;
            // 
            // ExportOSTtoPSTData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.ClientSize = new System.Drawing.Size(626, 379);
            this.ControlBox = false;
            this.Controls.Add(this.cmbConvertTo);
            this.Controls.Add(this.lblConvertTo);
            this.Controls.Add(this.lnkMailFolder);
            this.Controls.Add(this.lblLog);
            this.Controls.Add(this.pbStatus);
            this.Controls.Add(this.lnkSelect);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.lnkSelMailFolder);
            this.Controls.Add(this.grpSource);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportOSTtoPSTData";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = RES.STR_EXPORTFORMTITLE;
            this.Load += new System.EventHandler(this.ExportOSTtoPSTData_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportOSTtoPSTData_FormClosing);
            this.grpSource.ResumeLayout(false);
            this.grpSource.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
