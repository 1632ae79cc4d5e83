// Stand-in for Aspose.Email's Outlook message (Aspose.Email needs a paid licence and is not used):
// only the members that MBOXtoNSFConverter calls. It keeps what the form sets and saves it as an
// Outlook .msg through MsgKit, as MIME through MimeKit, or as a plain HTML page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;
using MsgKit;

namespace Aspose.Email.Outlook
{
    public enum BodyContentType
    {
        PlainText,
        Html,
        Rtf
    }

    public enum MapiRecipientType
    {
        MAPI_TO,
        MAPI_CC,
        MAPI_BCC
    }

    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 1
    }

    public class MapiMessage
    {
        internal string Body;
        internal BodyContentType BodyType;
        internal MapiMessageFlags Flags;

        public MapiMessage()
        {
            Subject = "";
            Recipients = new MapiRecipientCollection();
            Attachments = new MapiAttachmentCollection();
        }

        public string Subject { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public DateTime DeliveryTime { get; set; }
        public DateTime ClientSubmitTime { get; set; }
        public MapiRecipientCollection Recipients { get; private set; }
        public MapiAttachmentCollection Attachments { get; private set; }

        public void SetBodyContent(string content, BodyContentType contentType)
        {
            Body = content;
            BodyType = contentType;
        }

        /// <summary>
        /// The flags are stored, but neither Save writes them, so a saved message is not marked
        /// read here; Aspose.Email keeps them as a property of the saved message.
        /// </summary>
        public void SetMessageFlags(MapiMessageFlags flags)
        {
            Flags = flags;
        }

        // An Outlook .msg file
        public void Save(string fileName)
        {
            using (MsgKit.Email email = new MsgKit.Email(new Sender(SenderEmailAddress ?? "", SenderName ?? ""), Subject))
            {
                foreach (MapiRecipient recipient in Recipients.Items)
                {
                    if (recipient.Type == MapiRecipientType.MAPI_TO)
                    {
                        email.Recipients.AddTo(recipient.EmailAddress, recipient.DisplayName);
                    }
                    else if (recipient.Type == MapiRecipientType.MAPI_CC)
                    {
                        email.Recipients.AddCc(recipient.EmailAddress, recipient.DisplayName);
                    }
                    else
                    {
                        email.Recipients.AddBcc(recipient.EmailAddress, recipient.DisplayName);
                    }
                }
                // Both times are written only when ClientSubmitTime is set, so a DeliveryTime on
                // its own is dropped; Aspose.Email keeps each time as its own property.
                if (ClientSubmitTime != default(DateTime))
                {
                    email.SentOn = ClientSubmitTime;
                    email.ReceivedOn = DeliveryTime;
                }
                if (BodyType == BodyContentType.Html)
                {
                    email.BodyHtml = Body;
                }
                else if (BodyType == BodyContentType.Rtf)
                {
                    email.BodyRtf = Body;
                }
                else
                {
                    email.BodyText = Body;
                }
                foreach (KeyValuePair<string, byte[]> attachment in Attachments.Items)
                {
                    email.Attachments.Add(new MemoryStream(attachment.Value), attachment.Key);
                }
                email.Save(fileName);
            }
        }

        // MIME (SaveOptions.DefaultEml) or one plain HTML page (SaveOptions.DefaultHtml)
        public void Save(string fileName, Aspose.Email.Mail.SaveOptions options)
        {
            if (options == Aspose.Email.Mail.SaveOptions.DefaultHtml)
            {
                StringBuilder html = new StringBuilder("<html><body>\r\n");
                foreach (string[] line in new[] { new[] { "From", Sender }, new[] { "Sent", ClientSubmitTime.ToString() }, new[] { "To", Recipients.List(MapiRecipientType.MAPI_TO) }, new[] { "Cc", Recipients.List(MapiRecipientType.MAPI_CC) }, new[] { "Subject", Subject } })
                {
                    html.Append("<b>" + line[0] + ":</b> " + WebUtility.HtmlEncode(line[1]) + "<br>\r\n");
                }
                html.Append("<hr>\r\n" + (BodyType == BodyContentType.Html ? Body : "<pre>" + WebUtility.HtmlEncode(Body) + "</pre>") + "\r\n</body></html>\r\n");
                File.WriteAllText(fileName, html.ToString());
                return;
            }
            MimeMessage message = new MimeMessage();
            if (SenderEmailAddress != null)
            {
                message.From.Add(new MailboxAddress(SenderName, SenderEmailAddress));
            }
            foreach (MapiRecipient recipient in Recipients.Items)
            {
                InternetAddressList list = recipient.Type == MapiRecipientType.MAPI_TO ? message.To : recipient.Type == MapiRecipientType.MAPI_CC ? message.Cc : message.Bcc;
                list.Add(new MailboxAddress(recipient.DisplayName, recipient.EmailAddress));
            }
            message.Subject = Subject;
            if (ClientSubmitTime != default(DateTime))
            {
                message.Date = ClientSubmitTime;
            }
            BodyBuilder builder = new BodyBuilder();
            if (BodyType == BodyContentType.Html)
            {
                builder.HtmlBody = Body;
            }
            else
            {
                builder.TextBody = Body;
            }
            foreach (KeyValuePair<string, byte[]> attachment in Attachments.Items)
            {
                builder.Attachments.Add(attachment.Key, attachment.Value);
            }
            message.Body = builder.ToMessageBody();
            message.WriteTo(fileName);
        }

        internal string Sender
        {
            get { return SenderName + " <" + SenderEmailAddress + ">"; }
        }
    }

    public class MapiRecipientCollection
    {
        internal readonly List<MapiRecipient> Items = new List<MapiRecipient>();

        public void Add(string emailAddress, string displayName, MapiRecipientType recipientType)
        {
            Items.Add(new MapiRecipient { EmailAddress = emailAddress, DisplayName = displayName, Type = recipientType });
        }

        // The recipients of one kind, "Name <address>; ..."
        internal string List(MapiRecipientType recipientType)
        {
            return string.Join("; ", Items.Where(recipient => recipient.Type == recipientType).Select(recipient => (recipient.DisplayName + " <" + recipient.EmailAddress + ">").Trim()));
        }
    }

    internal class MapiRecipient
    {
        internal string EmailAddress;
        internal string DisplayName;
        internal MapiRecipientType Type;
    }

    public class MapiAttachmentCollection
    {
        internal readonly List<KeyValuePair<string, byte[]>> Items = new List<KeyValuePair<string, byte[]>>();

        public void Add(string name, byte[] data)
        {
            Items.Add(new KeyValuePair<string, byte[]>(name, data));
        }
    }
}

namespace Aspose.Email.Mail
{
    public class SaveOptions
    {
        public static readonly SaveOptions DefaultEml = new SaveOptions();
        public static readonly SaveOptions DefaultHtml = new SaveOptions();
    }
}
