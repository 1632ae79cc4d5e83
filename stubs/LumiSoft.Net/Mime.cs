// Stand-in for LumiSoft.Net's Mime class (LumiSoft.Net is not served by the package registry):
// only the members that MBOXtoNSFConverter calls, handing parsing and writing on to MimeKit.
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace LumiSoft.Net.Mime
{
    public class Mime
    {
        public Mime()
        {
            MainEntity = new MimeEntity();
        }

        public MimeEntity MainEntity { get; private set; }

        // Every entity, the main one first, then the children depth-first
        public MimeEntity[] MimeEntities
        {
            get { return MainEntity.Flatten().ToArray(); }
        }

        public MimeEntity[] Attachments
        {
            get { return MainEntity.Flatten().Where(entity => entity.IsAttachment).ToArray(); }
        }

        public string BodyText
        {
            get { return GetBody("plain"); }
        }

        public string BodyHtml
        {
            get { return GetBody("html"); }
        }

        // The message is read whole into memory: the file may be deleted once it is parsed
        public static Mime Parse(string fileName)
        {
            MimeMessage message = MimeMessage.Load(fileName);
            MimeKit.MimeEntity body = message.Body ?? new TextPart("plain");
            for (int i = 0; i < message.Headers.Count; i++)
            {
                body.Headers.Insert(i, message.Headers[i]);
            }
            Mime mime = new Mime();
            mime.MainEntity = new MimeEntity(body);
            return mime;
        }

        public void ToFile(string fileName)
        {
            MainEntity.Build().WriteTo(fileName);
        }

        // The text of the first text/<subtype> entity that is not an attachment
        private string GetBody(string subtype)
        {
            MimeEntity body = MainEntity.Flatten().FirstOrDefault(entity => !entity.IsAttachment && entity.Entity.ContentType.IsMimeType("text", subtype));
            return body == null ? null : body.DataText;
        }
    }

    public class MimeEntityCollection
    {
        internal readonly List<MimeEntity> Items = new List<MimeEntity>();

        public MimeEntity Add()
        {
            MimeEntity entity = new MimeEntity();
            Items.Add(entity);
            return entity;
        }
    }

    public class AddressList
    {
        private readonly List<MailboxAddress> addresses = new List<MailboxAddress>();
        private MimeEntity owner;
        private string field;

        public int Count
        {
            get { return addresses.Count; }
        }

        public MailboxAddress this[int index]
        {
            get { return addresses[index]; }
        }

        public void Add(MailboxAddress address)
        {
            addresses.Add(address);
            if (owner != null)
            {
                Write();
            }
        }

        // Ties the list to a header of an entity, which each Add writes anew
        internal AddressList Attach(MimeEntity entity, string headerField)
        {
            owner = entity;
            field = headerField;
            return this;
        }

        internal void Write()
        {
            InternetAddressList list = new InternetAddressList(addresses.Select(address => new MimeKit.MailboxAddress(address.DisplayName, address.EmailAddress)));
            owner.Entity.Headers[field] = list.ToString();
        }
    }

    public class MailboxAddress
    {
        public MailboxAddress(string emailAddress) : this("", emailAddress)
        {
        }

        public MailboxAddress(string displayName, string emailAddress)
        {
            DisplayName = displayName;
            EmailAddress = emailAddress;
        }

        public string DisplayName { get; private set; }

        public string EmailAddress { get; private set; }

        public string MailboxString
        {
            get { return DisplayName == "" ? "<" + EmailAddress + ">" : "\"" + DisplayName + "\" <" + EmailAddress + ">"; }
        }
    }

    /// <summary>
    /// Only the four media types the program sets; LumiSoft's enum has many more. The ContentType
    /// setter splits a name at its first underscore, so Application_octet_stream becomes
    /// application/octet-stream.
    /// </summary>
    public enum MediaType_enum
    {
        Text_plain,
        Text_html,
        Application_octet_stream,
        Multipart_mixed
    }

    public enum ContentDisposition_enum
    {
        Attachment,
        Inline
    }

    /// <summary>
    /// Only two encodings here; LumiSoft's enum also names 7bit, 8bit and binary.
    /// </summary>
    public enum ContentTransferEncoding_enum
    {
        QuotedPrintable,
        Base64
    }
}
