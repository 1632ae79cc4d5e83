/*
 * Takes the mail folder from the first argument, or from a folder dialog, and runs the
 * ExportOSTtoPSTData window on it. CreateWindow lists the folder's files, then its subfolders, as
 * checked children of one root node named by the folder path. It pairs each child with a
 * clsFolderList in the same order and gives the window the tree, the folder, that list and the
 * system temp path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace MBOXtoNSFConverter
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string mailFolder;
            if (args.Length > 0)
            {
                mailFolder = args[0];
            }
            else
            {
                using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                {
                    if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
                    {
                        // A cancelled dialog ends the program without opening any window.
                        return;
                    }
                    mailFolder = folderBrowserDialog.SelectedPath;
                }
            }
            Application.Run(CreateWindow(mailFolder));
        }

        // The window on a mail folder: each file in it is an MBOX mailbox, each subfolder a folder of .eml files
        public static ExportOSTtoPSTData CreateWindow(string mailFolder)
        {
            TreeView treeView = new TreeView();
            treeView.CheckBoxes = true;
            // With this separator a node's FullPath reads as a file path: the root path, a
            // separator, then the child's name.
            treeView.PathSeparator = Path.DirectorySeparatorChar.ToString();
            TreeNode root = treeView.Nodes.Add(mailFolder);
            List<clsFolderList> folderList = new List<clsFolderList>();
            foreach (string mailbox in Directory.GetFiles(mailFolder).Concat(Directory.GetDirectories(mailFolder)))
            {
                TreeNode node = root.Nodes.Add(Path.GetFileName(mailbox));
                node.Checked = true;
                // Only the node is set here, so MessageList and MessageHeaderList stay null.
                folderList.Add(new clsFolderList { TreeNode = node });
            }

            ExportOSTtoPSTData window = new ExportOSTtoPSTData();
            window.treeView = treeView;
            window.SourceFolderPath = mailFolder;
            window.FolderList = folderList;
            window.tempPath = Path.GetTempPath();
            return window;
        }
    }
}
