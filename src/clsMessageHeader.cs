namespace MBOXtoNSFConverter
{
    // The header line of one message read from a mailbox
    public class clsMessageHeader
    {
        public bool Att { get; set; }
        public int no { get; set; }
        public string Date { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
    }
}
