// Stand-in for LumiSoft.Net's MimeEntity class (LumiSoft.Net is not served by the package registry):
// only the members that MBOXtoNSFConverter calls, each entity held by a MimeKit entity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using MimeKit.Utils;

namespace LumiSoft.Net.Mime
{
    public class MimeEntity
    {
        internal MimeKit.MimeEntity Entity;

        public MimeEntity() : this(new TextPart("plain"))
        {
        }

        internal MimeEntity(MimeKit.MimeEntity entity)
        {
            Entity = entity;
            ChildEntities = new MimeEntityCollection();
            Multipart multipart = entity as Multipart;
            if (multipart != null)
            {
                ChildEntities.Items.AddRange(multipart.Select(child => new MimeEntity(child)));
            }
        }

        public MimeEntityCollection ChildEntities { get; private set; }

        public AddressList From
        {
            get { return GetAddresses("From"); }
            set { value.Attach(this, "From").Write(); }
        }

        public AddressList To
        {
            get { return GetAddresses("To"); }
            set { value.Attach(this, "To").Write(); }
        }

        public AddressList Cc
        {
            get { return GetAddresses("Cc"); }
            set { value.Attach(this, "Cc").Write(); }
        }

        public AddressList Bcc
        {
            get { return GetAddresses("Bcc"); }
            set { value.Attach(this, "Bcc").Write(); }
        }

        public string Subject
        {
            get { return Entity.Headers[HeaderId.Subject]; }
            set { Entity.Headers[HeaderId.Subject] = value; }
        }

        public DateTime Date
        {
            get
            {
                DateTimeOffset date;
                string value = Entity.Headers[HeaderId.Date];
                return value != null && DateUtils.TryParse(value, out date) ? date.LocalDateTime : default(DateTime);
            }
            set { Entity.Headers[HeaderId.Date] = DateUtils.FormatDate(new DateTimeOffset(value)); }
        }

        // A new type may change the kind of entity (multipart, text or other part): the headers and content move over
        public MediaType_enum ContentType
        {
            set
            {
                string[] type = value.ToString().ToLowerInvariant().Split(new[] { '_' }, 2);
                string subtype = type[1].Replace('_', '-');
                MimeKit.MimeEntity entity = type[0] == "multipart" ? new Multipart(subtype) : type[0] == "text" ? new TextPart(subtype) : (MimeKit.MimeEntity)new MimePart(type[0], subtype);
                foreach (Header header in Entity.Headers.Where(header => header.Id != HeaderId.ContentType))
                {
                    entity.Headers.Add(header);
                }
                if (entity is MimePart && Entity is MimePart)
                {
                    ((MimePart)entity).Content = ((MimePart)Entity).Content;
                }
                Entity = entity;
            }
        }

        public ContentDisposition_enum ContentDisposition
        {
            set { GetDisposition().Disposition = value.ToString().ToLowerInvariant(); }
        }

        /// <summary>
        /// ContentType, ContentDisposition and ContentTransferEncoding can only be set in this
        /// stub, whereas LumiSoft's MimeEntity also lets them be read.
        /// </summary>
        public ContentTransferEncoding_enum ContentTransferEncoding
        {
            set { ((MimePart)Entity).ContentTransferEncoding = (ContentEncoding)Enum.Parse(typeof(ContentEncoding), value.ToString()); }
        }

        public string ContentDisposition_FileName
        {
            get { return Entity.ContentDisposition == null ? null : Entity.ContentDisposition.FileName; }
            set { GetDisposition().FileName = value; }
        }

        public string ContentType_Name
        {
            get { return Entity.ContentType.Name; }
        }

        // The decoded body; null for a multipart
        public byte[] Data
        {
            get
            {
                if (Entity is Multipart)
                {
                    return null;
                }
                MimePart part = Entity as MimePart;
                if (part == null || part.Content == null)
                {
                    return DataEncoded;
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    part.Content.DecodeTo(stream);
                    return stream.ToArray();
                }
            }
        }

        // The body as it stands encoded in the message
        public byte[] DataEncoded
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    Build().WriteTo(stream, true);
                    return stream.ToArray();
                }
            }
        }

        public string DataText
        {
            get { return Entity is TextPart ? ((TextPart)Entity).Text : null; }
            set { ((TextPart)Entity).Text = value; }
        }

        public void DataFromFile(string fileName)
        {
            ((MimePart)Entity).Content = new MimeContent(new MemoryStream(File.ReadAllBytes(fileName)));
        }

        internal bool IsAttachment
        {
            get { return Entity.IsAttachment || ContentDisposition_FileName != null || ContentType_Name != null; }
        }

        internal IEnumerable<MimeEntity> Flatten()
        {
            return new[] { this }.Concat(ChildEntities.Items.SelectMany(child => child.Flatten()));
        }

        // The MimeKit entity with the children added since it was read
        internal MimeKit.MimeEntity Build()
        {
            Multipart multipart = Entity as Multipart;
            if (multipart != null)
            {
                multipart.Clear();
                foreach (MimeEntity child in ChildEntities.Items)
                {
                    multipart.Add(child.Build());
                }
            }
            return Entity;
        }

        private AddressList GetAddresses(string field)
        {
            int index = Entity.Headers.IndexOf(field);
            if (index < 0)
            {
                return null;
            }
            InternetAddressList list;
            AddressList addresses = new AddressList();
            if (InternetAddressList.TryParse(Entity.Headers[index].RawValue, out list))
            {
                foreach (MimeKit.MailboxAddress mailbox in list.Mailboxes)
                {
                    addresses.Add(new MailboxAddress(mailbox.Name ?? "", mailbox.Address));
                }
            }
            return addresses.Attach(this, field);
        }

        private MimeKit.ContentDisposition GetDisposition()
        {
            if (Entity.ContentDisposition == null)
            {
                Entity.ContentDisposition = new MimeKit.ContentDisposition();
            }
            return Entity.ContentDisposition;
        }
    }
}
