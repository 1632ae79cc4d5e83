/*
 * Starts the window on a temporary mail folder and checks what it lists and offers, that Exit asks
 * before closing, that Exit stops a running export, and the public helpers for HTML text, names
 * and tree lookups
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MBOXtoNSFConverter.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsEachMailboxCheckedAndOffersTheFiveTargets()
        {
            string mailFolder = Mail.NewFolder();
            string mbox = Mail.WriteMbox(mailFolder, "Inbox.mbox", Mail.Lunch);
            string emlFolder = Directory.CreateDirectory(Path.Combine(mailFolder, "Saved")).FullName;
            ExportOSTtoPSTData window = Program.CreateWindow(mailFolder);

            // Only the mbox file and the EML folder are listed, not the mail folder itself; paths
            // are sorted because their order is not checked
            Assert.Equal(new[] { mbox, emlFolder }, window.FolderList.Select(item => item.TreeNode.FullPath).OrderBy(path => path));
            Assert.All(window.FolderList, item => Assert.True(item.TreeNode.Checked));
            ComboBox targets = null;
            // The combo box is read once the window is shown, and the window is closed at once so
            // Run returns
            Mail.Run(window, shown =>
            {
                targets = (ComboBox)shown.Controls["cmbConvertTo"];
                shown.Close();
            }, caption => DialogResult.OK);
            Assert.Equal(new[] { "Lotus NSF", "PST", "EML", "MSG", "HTML" }, targets.Items.Cast<string>());
            Assert.Equal(RES.STR_LOTUSNSF, targets.SelectedItem);
        }

        [Fact]
        public void ExitAsksFirstAndClosesOnlyOnYes()
        {
            ExportOSTtoPSTData window = Program.CreateWindow(Mail.NewFolder());
            bool openAfterNo = false;
            int asked = 0;
            var seen = Mail.Run(window, shown =>
            {
                Button exit = (Button)shown.Controls["btnExit"];
                exit.PerformClick();
                openAfterNo = shown.Visible && !shown.IsDisposed;
                // The first answer is No, so the window must still be open before this second
                // click, which is answered Yes
                exit.PerformClick();
            }, caption => ++asked == 1 ? DialogResult.No : DialogResult.Yes);

            Assert.True(openAfterNo);
            Assert.Equal(2, seen.Count(line => line == RES.STR_STOPPINGCONVERTATION + ": " + RES.STR_STOPCONVERTING));
            Assert.True(window.IsDisposed);
        }

        [Fact]
        public void ExitDuringAnExportStopsIt()
        {
            string mailFolder = Mail.NewFolder();
            string destination = Mail.NewFolder();
            // 20 mailboxes of 30 messages give 600 messages, enough that Exit comes while the
            // export is still writing
            for (int i = 1; i <= 20; i++)
            {
                Mail.WriteMbox(mailFolder, "Box" + i + ".mbox", Enumerable.Range(1, 30).Select(j => Mail.Plain("Message " + j)).ToArray());
            }
            var seen = Mail.Run(Mail.Window(mailFolder, destination), shown =>
            {
                ((ComboBox)shown.Controls["cmbConvertTo"]).SelectedItem = RES.STR_EML;
                ((Button)shown.Controls["btnExport"]).PerformClick();
                ((Button)shown.Controls["btnExit"]).PerformClick();
            }, caption => caption == RES.STR_STOPPINGCONVERTATION ? DialogResult.Yes : DialogResult.OK);
            int written = Directory.GetFiles(destination, "*.eml", SearchOption.AllDirectories).Length;
            // Waits so that a file written after the stop would be counted by the second look
            Thread.Sleep(1000);

            // Only the empty-caption notice and the stop question are expected, with no later box
            Assert.Equal(new[] { ": " + RES.STR_SELECTTREENODE, RES.STR_STOPPINGCONVERTATION + ": " + RES.STR_STOPCONVERTING }, seen);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), form => form.GetType().Name == "MessageBoxForm");
            // At most one more file may appear after the window closed, and never all 600; 40
            // files at close allow 0 to 41
            Assert.InRange(Directory.GetFiles(destination, "*.eml", SearchOption.AllDirectories).Length, 0, Math.Min(written + 1, 599));
        }

        [Fact]
        public void PublicCallsConvertHtmlCleanNamesAndFindNodes()
        {
            // The title is dropped, the paragraph gives two carriage returns and the break one,
            // and &copy; and &reg; become (c) and (r)
            string text = ExportOSTtoPSTData.ConvertHtmlToText("<html><head><title>T</title></head><body><p>A&copy; B</p>C<br>D &reg; &lt;E&gt; &amp;F</body></html>");
            Assert.Equal("\r\rA(c) BC\rD (r) <E> F", text);

            string mailFolder = Mail.NewFolder();
            string mbox = Mail.WriteMbox(mailFolder, "Inbox.mbox", Mail.Lunch);
            ExportOSTtoPSTData window = Program.CreateWindow(mailFolder);
            // The colon is dropped and the question mark becomes a space, while letters, digits,
            // spaces and the dot stay
            Assert.Equal("Re Lunch at 12.30 ", window.RemoveSpecialCharacters("Re: Lunch at 12.30?"));
            Assert.Same(window.FolderList[0].TreeNode, window.GetNodeFromPath(window.treeView.Nodes, mbox));
            // A path with no matching node gives null
            Assert.Null(window.GetNodeFromPath(window.treeView.Nodes, mbox + "x"));
            window.Dispose();
        }
    }
}
