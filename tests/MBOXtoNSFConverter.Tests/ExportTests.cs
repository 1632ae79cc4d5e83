/*
 * Drive the converter's export window end to end and check what each target leaves behind: one
 * EML, MSG or HTML file per message named by its subject, the 30-message trial cap, the PST store
 * listing and a second store beside it, the error shown when the destination is missing, and the
 * NSF document listing. Each test builds fresh mail and destination folders and mbox files through
 * the Mail helper and runs Mail.Export on a window from Mail.Window. It then compares the messages
 * shown, each as caption, colon, space and text, and the written files with what each target
 * should produce.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MimeKit;
using Xunit;

namespace MBOXtoNSFConverter.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about 10 seconds), because the PST file can appear
        /// after Export returns; if it never appears, File.ReadAllText throws FileNotFoundException
        /// and the test fails.
        /// </summary>
        private static string Listing(string path)
        {
            for (int i = 0; i < 100 && !File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(path);
        }

        [Theory]
        [InlineData("EML")]
        [InlineData("MSG")]
        [InlineData("HTML")]
        public void ExportWritesOneFilePerMessageNamedBySubject(string target)
        {
            string mailFolder = Mail.NewFolder();
            string destination = Mail.NewFolder();
            // Two messages share the subject Lunch, so one of them has to get a numbered file
            // name.
            Mail.WriteMbox(mailFolder, "Inbox.mbox", Mail.Report, Mail.Lunch, Mail.Plain("Lunch"));

            var seen = Mail.Export(Mail.Window(mailFolder, destination), target);

            // Exactly two messages: the trial notice with an empty caption, then the Done caption
            // with the completion text; nothing is shown per converted message.
            Assert.Equal(new[] { ": " + RES.STR_SELECTTREENODE, RES.STR_MBOXDONE + ": " + RES.STR_RESULTANT }, seen);
            string folder = Path.Combine(destination, "Inbox.mbox");
            string extension = "." + target.ToLowerInvariant();
            // Ordinal order puts 'Lunch (1)' before 'Lunch' because a space (0x20) sorts before a
            // dot (0x2E); passing the comparer keeps the check independent of culture.
            Assert.Equal(new[] { "Lunch (1)" + extension, "Lunch" + extension, "Report" + extension }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            string report = Path.Combine(folder, "Report" + extension);
            string lunch = Path.Combine(folder, "Lunch" + extension);
            if (target == "EML")
            {
                MimeMessage message = MimeMessage.Load(report);
                Assert.Equal("\"Ann Lee\" <ann@example.org>", message.From.ToString());
                Assert.Equal("bob@example.org", message.To.Mailboxes.Single().Address);
                Assert.Equal("Report", message.Subject);
                // The date has to keep 10:00 on 1 January 2024 with its zero offset.
                Assert.Equal(new DateTimeOffset(2024, 1, 1, 10, 0, 0, TimeSpan.Zero), message.Date);
                Assert.Contains("<b>Quarterly</b> report", message.HtmlBody);
                MimePart attachment = (MimePart)message.Attachments.Single();
                Assert.Equal("report.pdf", attachment.FileName);
                MemoryStream data = new MemoryStream();
                attachment.Content.DecodeTo(data);
                // The attachment decodes to 9 bytes, the size the NSF listing reports for
                // report.pdf.
                Assert.Equal("%PDF-1.4\n", Encoding.ASCII.GetString(data.ToArray()));
                Assert.Equal("carl@example.org", MimeMessage.Load(lunch).Cc.Mailboxes.Single().Address);
            }
            else if (target == "MSG")
            {
                byte[] msg = File.ReadAllBytes(lunch);
                // An MSG file is an OLE compound file, which begins with this 8-byte signature.
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }, msg.Take(8));
                // MSG string properties are stored as UTF-16, so the bytes are decoded as Unicode
                // before the text searches.
                string text = Encoding.Unicode.GetString(msg);
                Assert.Contains("Lunch", text);
                Assert.Contains("bob@example.org", text);
                Assert.Contains("See you at noon", text);
            }
            else
            {
                string html = File.ReadAllText(report);
                Assert.Contains("<b>Subject:</b> Report", html);
                // The sender's angle brackets have to be escaped as HTML entities in the HTML
                // output.
                Assert.Contains("Ann Lee &lt;ann@example.org&gt;", html);
                Assert.Contains("<b>Quarterly</b> report", html);
                Assert.Contains("carl@example.org", File.ReadAllText(lunch));
            }
        }

        [Fact]
        public void TrialConvertsThirtyMessagesOfAMailbox()
        {
            string mailFolder = Mail.NewFolder();
            string destination = Mail.NewFolder();
            // 31 messages: one more than the trial converts.
            Mail.WriteMbox(mailFolder, "Inbox.mbox", Enumerable.Range(1, 31).Select(i => Mail.Plain("Message " + i)).ToArray());

            var seen = Mail.Export(Mail.Window(mailFolder, destination), RES.STR_EML);

            Assert.Equal(": " + RES.STR_SELECTTREENODE, seen.First());
            // Only 30 files land in the mailbox folder, and the 31st message has no file.
            Assert.Equal(30, Directory.GetFiles(Path.Combine(destination, "Inbox.mbox")).Length);
            Assert.False(File.Exists(Path.Combine(destination, "Inbox.mbox", "Message 31.eml")));
        }

        [Fact]
        public void PstListsTheStoreItsFoldersAndMessagesAndANewExportWritesAnotherFile()
        {
            string mailFolder = Mail.NewFolder();
            string destination = Mail.NewFolder();
            Mail.WriteMbox(mailFolder, "Inbox.mbox", Mail.Report, Mail.Lunch);
            Mail.WriteMbox(mailFolder, "Work.mbox", Mail.Plain("Plan"), Mail.Plain("Budget"));

            Mail.Export(Mail.Window(mailFolder, destination), RES.STR_PST);
            string pst = Path.Combine(destination, RES.STR_DEFAULTSTORENAME + ".pst");
            string listing = Listing(pst);

            Assert.Contains("Store: " + RES.STR_DEFAULTSTORENAME, listing);
            Assert.Contains("Folder: \\Inbox [IPF.Note]", listing);
            Assert.Contains("Folder: \\Calendar [IPF.Appointment]", listing);
            // Cuts the listing at the mailbox's own folder, which sits beside the predefined
            // Inbox, so the following checks read from that folder onward; the cut keeps the rest
            // of the listing, Work.mbox included.
            string inbox = listing.Substring(listing.IndexOf("Folder: \\Inbox.mbox [IPF.Note]"));
            // The sender is listed as name then address, while a recipient without a display name
            // is only the bracketed address.
            Assert.Contains("Message: Report\r\n        From: Ann Lee <ann@example.org>\r\n        To: <bob@example.org>", inbox);
            Assert.Contains("Message: Lunch", inbox);
            Assert.Contains("Cc: Carl Day <carl@example.org>", inbox);
            Assert.Contains("Attachment: report.pdf", inbox);
            Assert.Contains("Folder: \\Work.mbox [IPF.Note]\r\n    Message: Plan", listing);
            Assert.Contains("Message: Budget", listing);

            // A second export into the same folder must not overwrite the first store; the loop
            // waits up to about 10 seconds for the second file to appear.
            Mail.Export(Mail.Window(mailFolder, destination), RES.STR_PST);
            for (int i = 0; i < 100 && Directory.GetFiles(destination).Length < 2; i++)
            {
                Thread.Sleep(100);
            }
            string second = Directory.GetFiles(destination).Single(path => path != pst);
            Assert.StartsWith(RES.STR_DEFAULTSTORENAME, Path.GetFileName(second));
            Assert.Contains("Message: Budget", Listing(second));
            // The first store's listing is still the same text after the second export.
            Assert.Equal(listing, File.ReadAllText(pst));
        }

        [Theory]
        [InlineData("PST", "")]
        [InlineData("Lotus NSF", RES.STR_MBOXLOTUSERRORTITLE)]
        public void StoreThatCannotBeCreatedShowsTheErrorAndNotDone(string target, string caption)
        {
            string mailFolder = Mail.NewFolder();
            // A destination inside a folder that does not exist, so the store file can't be
            // created there.
            string destination = Path.Combine(Mail.NewFolder(), "missing");
            Mail.WriteMbox(mailFolder, "Inbox.mbox", Mail.Lunch);
            ExportOSTtoPSTData window = Mail.Window(mailFolder, destination);
            // The export button, checked after the failure to be enabled again.
            Control export = window.Controls["btnExport"];

            var seen = Mail.Export(window, target);

            // Only the trial notice and the error: no Done message follows a failed store
            // creation.
            Assert.Equal(2, seen.Count);
            // PST errors carry an empty caption and NSF errors the Lotus Notes title; either way
            // the text names the destination path.
            Assert.StartsWith(caption + ": ", seen[1]);
            Assert.Contains(destination, seen[1]);
            Assert.True(export.Enabled);
        }

        [Fact]
        public void NsfListsEachDocumentWithHeadersBodyAttachmentAndFolder()
        {
            string mailFolder = Mail.NewFolder();
            string destination = Mail.NewFolder();
            Mail.WriteMbox(mailFolder, "Inbox.mbox", Mail.Report, Mail.Lunch);

            var seen = Mail.Export(Mail.Window(mailFolder, destination), RES.STR_LOTUSNSF);

            Assert.Equal(RES.STR_MBOXDONE + ": " + RES.STR_RESULTANT, seen.Last());
            string listing = File.ReadAllText(Path.Combine(destination, RES.STR_NSFSTORENAME + ".nsf"));
            // The database title and an access entry for Admin at reader level come as two
            // consecutive lines.
            Assert.Contains("Title: Email_Archives\r\nAccess: Admin ACLLEVEL_READER", listing);
            // To, Cc and From entries each end in ';', Cc and BCC stay as empty fields when the
            // message has none, and the From display name is quoted here, unlike in the PST
            // listing.
            Assert.Contains("Document 1\r\n    Form: Memo\r\n    Subject: Report\r\n    To: <bob@example.org>;\r\n    Cc: \r\n    BCC: \r\n    From: \"Ann Lee\" <ann@example.org>;\r\n", listing);
            Assert.Contains("    Content-Type: text/html; charset=UTF-8\r\n    Body: <html><body><b>Quarterly</b> report</body></html>", listing);
            // The attachment size is its decoded 9 bytes, and the folder is the mailbox file name
            // after the platform's directory separator, so the expected text differs between
            // Windows and Unix.
            Assert.Contains("    Attachment: report.pdf (9 bytes)\r\n    Folder: " + Path.DirectorySeparatorChar + "Inbox.mbox\r\n", listing);
            Assert.Contains("Document 2\r\n    Form: Memo\r\n    Subject: Lunch\r\n    To: <ann@example.org>;\r\n    Cc: \"Carl Day\" <carl@example.org>;\r\n", listing);
            Assert.Contains("    Content-Type: text/plain; charset=UTF-8\r\n    Body: See you at noon", listing);
        }
    }
}
