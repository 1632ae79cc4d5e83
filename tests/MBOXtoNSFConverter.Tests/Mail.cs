using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MBOXtoNSFConverter.Tests
{
    // Mail that the tests write, and the window that drives it as a person would
    internal static class Mail
    {
        // An HTML message with a PDF attachment (9 bytes), from a sender with a name
        public const string Report = "From: \"Ann Lee\" <ann@example.org>\nTo: bob@example.org\nSubject: Report\nDate: Mon, 1 Jan 2024 10:00:00 +0000\n" +
            "MIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\nContent-Type: text/html; charset=utf-8\n\n" +
            "<html><body><b>Quarterly</b> report</body></html>\n--b1\nContent-Type: application/pdf\nContent-Disposition: attachment; filename=\"report.pdf\"\n" +
            "Content-Transfer-Encoding: base64\n\nJVBERi0xLjQK\n--b1--\n";

        // A plain text message with a Cc
        public const string Lunch = "From: bob@example.org\nTo: ann@example.org\nCc: \"Carl Day\" <carl@example.org>\nSubject: Lunch\n" +
            "Date: Tue, 2 Jan 2024 12:00:00 +0000\n\nSee you at noon\n";

        public static string Plain(string subject)
        {
            return "From: dan@example.org\nTo: ann@example.org\nSubject: " + subject + "\nDate: Wed, 3 Jan 2024 09:00:00 +0000\n\nText of " + subject + "\n";
        }

        public static string NewFolder()
        {
            // A GUID in the name gives each test folders of its own.
            string folder = Path.Combine(Path.GetTempPath(), "mbox-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WriteMbox(string folder, string name, params string[] messages)
        {
            string path = Path.Combine(folder, name);
            // Each message is preceded by an mbox "From " separator line and followed by a blank
            // line, so the file's first line opens the first message.
            File.WriteAllText(path, string.Concat(messages.Select(message => "From sender@example.org Mon Jan  1 10:00:00 2024\n" + message + "\n")));
            return path;
        }

        // The window as the start makes it, with the destination set where BrowseButton_Click sets it
        public static ExportOSTtoPSTData Window(string mailFolder, string destination)
        {
            ExportOSTtoPSTData window = Program.CreateWindow(mailFolder);
            // If sdest is renamed, GetField gives null and SetValue then throws
            // NullReferenceException.
            typeof(ExportOSTtoPSTData).GetField("sdest", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, destination);
            return window;
        }

        // Shows the window, chooses the target and presses Export; answers the message boxes with OK
        public static List<string> Export(ExportOSTtoPSTData window, string target)
        {
            return Run(window, shown =>
            {
                ((ComboBox)shown.Controls["cmbConvertTo"]).SelectedItem = target;
                ((Button)shown.Controls["btnExport"]).PerformClick();
            }, caption => DialogResult.OK);
        }

        // Runs the window until it closes: each message box is recorded as "caption: text" and answered;
        // an export's window is closed once a box after the notice was answered, the Export button is back and no box came for over half a second
        public static List<string> Run(Form window, Action<Form> act, Func<string, DialogResult> answer)
        {
            List<string> seen = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            int quiet = 0;
            DateTime deadline = DateTime.Now.AddSeconds(60);
            // A Windows Forms timer ticks on the UI thread, and it keeps ticking while a modal box
            // runs its own loop.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // OpenForms spans the whole process, which is why the tests run one at a time.
                // Boxes are found by the type name MessageBoxForm and read through its private
                // field msgbox_text.
                List<Form> boxes = Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList();
                // A box stays in OpenForms until it has closed, so answered keeps it from being
                // recorded or answered twice.
                foreach (Form box in boxes.Where(form => form.Visible && answered.Add(form)))
                {
                    seen.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = answer(box.Text);
                }
                // quiet counts ticks in a row with no box open; more than 5 ticks of 100 ms is
                // over half a second.
                quiet = boxes.Count == 0 ? quiet + 1 : 0;
                // More than one box means the notice and at least one later box. The 60-second
                // deadline closes the window whatever the export does.
                if ((quiet > 5 && seen.Count > 1 && window.Controls["btnExport"].Enabled) || DateTime.Now > deadline)
                {
                    window.Close();
                }
            };
            // Acting on Shown means the button is visible, and PerformClick does nothing on a
            // button that cannot be selected.
            window.Shown += (sender, e) =>
            {
                timer.Start();
                act(window);
            };
            Application.Run(window);
            timer.Dispose();
            return seen;
        }
    }
}
