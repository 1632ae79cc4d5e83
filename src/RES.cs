/*
 * Holds the program's fixed strings as constants of one static class: the target names offered in
 * the list and the tags the export works by, window captions and button texts, status and message
 * texts, patterns for reading mailboxes, file extensions and store names, and the folder names and
 * container classes of a store. Some values repeat across constants, for example five of the six
 * container classes are IPF.Note, so each constant should be read by its name rather than by its
 * value.
 */
namespace MBOXtoNSFConverter
{
    public static class RES
    {
        // Targets: the items of the "Convert to" list, and the tags that the export runs on
        public const string STR_LOTUSNSF = "Lotus NSF";
        public const string STR_PST = "PST";
        public const string STR_EML = "EML";
        public const string STR_MSG = "MSG";
        public const string STR_HTMLFILE = "HTML";
        /// <summary>
        /// Each tag differs from its display name, for example PSTFile against PST and LotusNSF
        /// against Lotus NSF, so comparing a list item with a tag never matches.
        /// </summary>
        public const string STR_LOTUSNSFTYPE = "LotusNSF";
        public const string STR_PSTTYPE = "PSTFile";
        public const string STR_EMLTYPE = "EMLFiles";
        public const string STR_MSGTYPE = "MSGFiles";
        public const string STR_HTMLFILETYPE = "HTMLFiles";
        public const string STR_NSF = "NSF";
        public const string STR_MSGEOFT = "MSGEOFT";
        public const string STR_EML97ORFLATFILES = "EML97OrFlatFiles";
        public const string STR_DEMOMODE = "Demo";

        // Window texts
        public const string STR_EXPORTFORMTITLE = "MBOX to NSF Converter";
        public const string STR_BROWSE = "Browse";
        public const string STR_CONVERTTO = "Convert to:";
        public const string STR_EXPORT = "Export";
        public const string STR_EXIT = "Exit";
        public const string STR_SELECTDESTINATION = "Select the destination folder";
        public const string STR_STATUS = "Status";
        public const string STR_MAILFOLDERLINK = "Mail folder";
        public const string STR_FONTNAME = "Microsoft Sans Serif";
        public const string STR_LOGFONTNAME = "Tahoma";

        // Status lines and messages
        public const string STR_READING = "Reading '";
        public const string STR_FOUNDSUBJECT = "Found message '";
        public const string STR_EXPORTDEPLOY = "Exporting mail folder '";
        public const string STR_MIGRATEEMAIL = "Message ";
        public const string STR_TONSF = " converted: '";
        /// <summary>
        /// Shown with an empty caption before any conversion starts: the tests expect it as the
        /// first message of every export, and a 31-message mailbox yields 30 files.
        /// </summary>
        public const string STR_SELECTTREENODE = "This is a trial copy: only the first 30 messages of each mailbox are converted.";
        /// <summary>
        /// Shown under the caption STR_MBOXDONE once an export succeeds; when a store can't be
        /// created, an error is shown in its place.
        /// </summary>
        public const string STR_RESULTANT = "The conversion is complete.";
        public const string STR_MBOXDONE = "Done";
        /// <summary>
        /// Caption of the error shown when the NSF store can't be created; a PST failure is shown
        /// with an empty caption instead.
        /// </summary>
        public const string STR_MBOXLOTUSERRORTITLE = "Lotus Notes error";
        public const string STR_STOPCONVERTING = "Do you want to stop converting and exit?";
        public const string STR_STOPPINGCONVERTATION = "Stop converting";
        public const string STR_NONACCEPTCHARACTER = "";

        // Reading mailboxes
        public const string STR_MBOXSEPARATOR = "From ";
        public const string STR_MBOXTEMPFOLDER = "MBOXtoNSFConverter/";
        /// <summary>
        /// Standard numeric format: 42 formatted with D6 gives 000042, and a value of more than six
        /// digits is not cut.
        /// </summary>
        public const string STR_EMLFILEINDEXFORMAT = "D6";
        /// <summary>
        /// Matches a date such as 1 Jan 2024 10:00:00 or 01 Jan 2024 9:05; seconds are optional,
        /// and with no anchors it also finds the date inside a longer header value.
        /// </summary>
        public const string STR_DATEPATTERN = @"\d{1,2} (Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) \d{4} \d{1,2}:\d{2}(:\d{2})?";
        public const string STR_HTMLENTITY1 = "&copy;";
        public const string STR_HTMLENTITY1TEXT = "(c)";
        public const string STR_HTMLENTITY2 = "&reg;";
        public const string STR_HTMLENTITY2TEXT = "(r)";
        /// <summary>
        /// Matches any entity of two to six characters between &amp; and ;, such as &amp;nbsp; with
        /// nbsp as group 1; the dot also matches spaces, so '&amp; b;' matches as well.
        /// </summary>
        public const string STR_HTMLENTITYANY = "&(.{2,6});";

        // Files
        public const string STR_FOLDERTYPEEMLEXT = ".eml";
        public const string STR_MSGEXT = ".msg";
        /// <summary>
        /// Appended to a file name that is already taken: the second message with subject Lunch is
        /// written as 'Lunch (1).eml', as the export tests expect.
        /// </summary>
        public const string STR_FILENUMBERFORMAT = " ({0})";
        public const string STR_NSFEXT = ".nsf";
        public const string STR_FOLDERTYPEPERSONALDATAFILE = ".pst";
        public const string STR_FOLDERTYPETEXTPLAIN = "text/plain";
        public const string STR_FOLDERTYPEINLINE = "text/html";
        /// <summary>
        /// The PST file is named after this store name, giving 'Mail Archive.pst'; a second export
        /// to the same folder writes another file whose name starts with it and leaves the first
        /// one unchanged.
        /// </summary>
        public const string STR_DEFAULTSTORENAME = "Mail Archive";
        /// <summary>
        /// Name of the NSF file, giving MailArchive.nsf, without the space that the PST name has.
        /// </summary>
        public const string STR_NSFSTORENAME = "MailArchive";
        public const string STR_NSFARCHIVESUFFIX = "_Archive";
        public const string STR_DATESEPARATOR = "/";
        public const string STR_BULKMAILDBLAST = "BulkMail/db.nsf";

        // Folders of a store and their container classes
        public const string STR_OSTFOLDERINBOX = "Inbox";
        public const string STR_OSTFOLDEROUTBOX = "Outbox";
        public const string STR_OSTFOLDERSENT = "Sent Items";
        public const string STR_OSTFOLDERDELETED = "Deleted";
        public const string STR_OSTFOLDERDELETEDITEMS = "Deleted Items";
        public const string STR_OSTFOLDERTRASH = "Trash";
        public const string STR_OSTFOLDERDRAFTS = "Drafts";
        public const string STR_OSTFOLDERJUNK = "Junk E-mail";
        public const string STR_OSTFOLDERCALENDAR = "Calendar";
        public const string STR_OSTFOLDERJOURNAL = "Journal";
        public const string STR_OSTFOLDERNOTES = "Notes";
        public const string STR_OSTFOLDERTASK = "Tasks";
        public const string STR_OSTFOLDERPERSONAL = "Personal Folders";
        public const string STR_FOLDERTYPEDEFAULT = "";
        public const string STR_FOLDERTYPEJUNKUNDER = "Junk_E-mail";
        public const string STR_FOLDERTYPEPERSONALUNDER = "Personal_Folders";
        public const string STR_FOLDERTYPEDELETEDUNDER = "Deleted_Items";
        public const string STR_FOLDERTYPESENTUNDER = "Sent_Items";
        public const string STR_FOLDERTYPETASKUNDER = "Tasks_";
        /// <summary>
        /// Container classes of the folders: every one is IPF.Note except the task folder's
        /// IPF.Task.
        /// </summary>
        public const string STR_FOLDERTYPEMAILUPPER = "IPF.Note";
        public const string STR_FOLDERTYPEJUNKUPPER = "IPF.Note";
        public const string STR_FOLDERTYPEPERSONALUPPER = "IPF.Note";
        public const string STR_FOLDERTYPEDELETEDUPPER = "IPF.Note";
        public const string STR_FOLDERTYPESENTUPPER = "IPF.Note";
        public const string STR_FOLDERTYPETASKUPPER = "IPF.Task";
    }
}
