/*
 * Writes an mbox file and a folder of EML files, runs an EML export through the window, then
 * checks the sender, subject, attachment flag and date read for each message, in file order for
 * the mbox and by subject for the folder
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MBOXtoNSFConverter.Tests
{
    public class ReadingTests
    {
        [Fact]
        public void MboxAndEmlFolderGiveTheirMessageHeaders()
        {
            string mailFolder = Mail.NewFolder();
            // Has no Date header, so its date is expected from the Received line, taken as written
            // and not converted to local time
            string undated = "From: \"Eve\" <eve@example.org>\nTo: ann@example.org\nSubject: Undated\nReceived: by mx.example.org; 5 Feb 2024 08:30:15 +0000\n\nNo date\n";
            Mail.WriteMbox(mailFolder, "Inbox.mbox", Mail.Report, undated, Mail.Lunch);
            string saved = Directory.CreateDirectory(Path.Combine(mailFolder, "Saved")).FullName;
            File.WriteAllText(Path.Combine(saved, "1.eml"), Mail.Report);
            File.WriteAllText(Path.Combine(saved, "2.eml"), Mail.Lunch);
            // Not an EML file, so the folder is expected to list only the two messages
            File.WriteAllText(Path.Combine(saved, "notes.txt"), Mail.Plain("Not mail"));
            ExportOSTtoPSTData window = Mail.Window(mailFolder, Mail.NewFolder());

            Mail.Export(window, RES.STR_EML);

            // Date headers in UTC are expected as local time, so 10:00 +0000 shows in the
            // machine's own zone
            string reportDate = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString();
            string lunchDate = new DateTime(2024, 1, 2, 12, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString();
            var mbox = window.FolderList.Single(item => item.TreeNode.Text == "Inbox.mbox").MessageHeaderList;
            // A named sender keeps its quotes, a bare address is put in angle brackets, and each
            // ends with a semicolon
            Assert.Equal(new[] { "\"Ann Lee\" <ann@example.org>;", "\"Eve\" <eve@example.org>;", "<bob@example.org>;" }, mbox.Select(header => header.From));
            Assert.Equal(new[] { "Report", "Undated", "Lunch" }, mbox.Select(header => header.Subject));
            Assert.Equal(new[] { true, false, false }, mbox.Select(header => header.Att));
            Assert.Equal(new[] { reportDate, new DateTime(2024, 2, 5, 8, 30, 15).ToString(), lunchDate }, mbox.Select(header => header.Date));
            var folder = window.FolderList.Single(item => item.TreeNode.Text == "Saved").MessageHeaderList.OrderBy(header => header.Subject);
            Assert.Equal(new[] { "Lunch", "Report" }, folder.Select(header => header.Subject));
            Assert.Equal(new[] { false, true }, folder.Select(header => header.Att));
            Assert.Equal(new[] { lunchDate, reportDate }, folder.Select(header => header.Date));
        }
    }
}
