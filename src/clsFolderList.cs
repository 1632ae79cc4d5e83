using System.Collections.Generic;
using System.Windows.Forms;
using LumiSoft.Net.Mime;

namespace MBOXtoNSFConverter
{
    // A mailbox of the mail folder: its node in the tree, and the messages read from it
    public class clsFolderList
    {
        public TreeNode TreeNode { get; set; }
        public List<Mime> MessageList { get; set; }
        public List<clsMessageHeader> MessageHeaderList { get; set; }
    }
}
