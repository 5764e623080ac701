// Stand-in for the MAPI ActiveX controls (msmapi32.ocx, "Microsoft MAPI Controls") as wrapped by
// aximp in AxMSMAPI: the members OEMFDTContainer.Controls.Reporter calls, written from those calls.
// There is no mail system: Send writes the composed message as a text file into an outbox folder,
// the appSettings key "AxMSMAPI.Outbox" (default: <temp>/MapiOutbox).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace AxMSMAPI
{
    /// <summary>
    /// The MAPI session control: SignOn opens a session and gives its SessionID, SignOff ends it.
    /// Invisible at run time, like the ActiveX control.
    /// </summary>
    public class AxMAPISession : Control
    {
        private int sessionId;

        public AxMAPISession()
        {
            Visible = false;
        }

        /// <summary>
        /// Id of the open session; 0 while signed off.
        /// </summary>
        public int SessionID
        {
            get { return sessionId; }
        }

        /// <summary>
        /// Opens a session. MAPI refuses a second SignOn on a control that is signed on.
        /// </summary>
        public void SignOn()
        {
            if (sessionId != 0)
            {
                throw new InvalidOperationException("MAPI: the session control is already signed on (SessionID " + sessionId.ToString(CultureInfo.InvariantCulture) + ").");
            }

            sessionId = MapiSessions.Open();
        }

        /// <summary>
        /// Ends the session; messages that still use its id can no longer be sent.
        /// </summary>
        public void SignOff()
        {
            if (sessionId == 0)
            {
                throw new InvalidOperationException("MAPI: the session control is not signed on.");
            }

            MapiSessions.Close(sessionId);
            sessionId = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && sessionId != 0)
            {
                MapiSessions.Close(sessionId);
                sessionId = 0;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The MAPI messages control: composes one message in its compose buffer (Compose, recipient,
    /// note text, attachments) and sends it within the session given by SessionID.
    /// Invisible at run time, like the ActiveX control.
    /// </summary>
    public class AxMAPIMessages : Control
    {
        /// <summary>
        /// appSettings key naming the outbox folder.
        /// </summary>
        private const string OutboxSettingKey = "AxMSMAPI.Outbox";

        private readonly List<Attachment> attachments = new List<Attachment>();
        private int attachmentIndex;
        private string recipDisplayName;
        private string recipAddress;
        private string msgNoteText;
        private bool composing;

        public AxMAPIMessages()
        {
            Visible = false;
        }

        /// <summary>
        /// Session the message is sent in (AxMAPISession.SessionID after SignOn).
        /// </summary>
        public int SessionID { get; set; }

        /// <summary>
        /// Display name of the recipient; "[SMTP:address]" names an address literally. Setting it
        /// clears an earlier resolution.
        /// </summary>
        public string RecipDisplayName
        {
            get { return recipDisplayName; }
            set
            {
                CheckComposing("RecipDisplayName");
                recipDisplayName = value;
                recipAddress = null;
            }
        }

        /// <summary>
        /// Body of the message.
        /// </summary>
        public string MsgNoteText
        {
            get { return msgNoteText; }
            set
            {
                CheckComposing("MsgNoteText");
                msgNoteText = value;
            }
        }

        /// <summary>
        /// Selects the attachment the other Attachment properties refer to; selecting the next
        /// free index adds an attachment.
        /// </summary>
        public int AttachmentIndex
        {
            get { return attachmentIndex; }
            set
            {
                CheckComposing("AttachmentIndex");
                if (value < 0 || value > attachments.Count)
                {
                    throw new ArgumentOutOfRangeException("value", value, "MAPI: invalid attachment index; the message has " + attachments.Count.ToString(CultureInfo.InvariantCulture) + " attachment(s).");
                }

                if (value == attachments.Count)
                {
                    attachments.Add(new Attachment());
                }
                attachmentIndex = value;
            }
        }

        /// <summary>
        /// Full path of the selected attachment's file.
        /// </summary>
        public string AttachmentPathName
        {
            get { return CurrentAttachment("AttachmentPathName").PathName; }
            set { CurrentAttachment("AttachmentPathName").PathName = value; }
        }

        /// <summary>
        /// Character position in the note text where the selected attachment is placed.
        /// </summary>
        public int AttachmentPosition
        {
            get { return CurrentAttachment("AttachmentPosition").Position; }
            set { CurrentAttachment("AttachmentPosition").Position = value; }
        }

        /// <summary>
        /// Starts a new message in the compose buffer; recipient, note and attachments are cleared.
        /// </summary>
        public void Compose()
        {
            composing = true;
            recipDisplayName = null;
            recipAddress = null;
            msgNoteText = null;
            attachments.Clear();
            attachmentIndex = 0;
        }

        /// <summary>
        /// Resolves RecipDisplayName to an address. Without an address book only literal
        /// addresses resolve: "[SMTP:someone@example.com]" or a plain "someone@example.com".
        /// </summary>
        public void ResolveName()
        {
            CheckComposing("ResolveName");
            CheckSession("ResolveName");
            recipAddress = Resolve(recipDisplayName);
        }

        /// <summary>
        /// Sends the composed message: it is written as a text file into the outbox folder.
        /// Needs a signed-on session and a recipient; an unresolved recipient is resolved first.
        /// </summary>
        /// <param name="showDialog">
        /// With MAPI, true shows the mail client's compose window first; here it is only noted in
        /// the written message.
        /// </param>
        public void Send(bool showDialog)
        {
            CheckComposing("Send");
            CheckSession("Send");

            if (recipAddress == null)
            {
                recipAddress = Resolve(recipDisplayName);
            }

            foreach (var attachment in attachments)
            {
                if (string.IsNullOrEmpty(attachment.PathName) || !File.Exists(attachment.PathName))
                {
                    throw new FileNotFoundException("MAPI: attachment not found: " + attachment.PathName, attachment.PathName);
                }
            }

            string outbox = GetOutboxFolder();
            Directory.CreateDirectory(outbox);

            DateTime now = DateTime.Now;
            string fileName = string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMdd-HHmmss-fff}-{1:N}.txt", now, Guid.NewGuid());
            string path = Path.Combine(outbox, fileName);

            var text = new StringBuilder();
            text.Append("To: ").Append(recipAddress).AppendLine();
            text.Append("Recipient-Display-Name: ").Append(recipDisplayName).AppendLine();
            text.Append("Date: ").Append(now.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture)).AppendLine();
            text.Append("Session-ID: ").Append(SessionID.ToString(CultureInfo.InvariantCulture)).AppendLine();
            text.Append("Show-Dialog: ").Append(showDialog ? "true" : "false").AppendLine();
            for (int i = 0; i < attachments.Count; i++)
            {
                text.Append("Attachment: ").Append(attachments[i].Position.ToString(CultureInfo.InvariantCulture))
                    .Append(' ').Append(attachments[i].PathName).AppendLine();
            }
            text.AppendLine();
            text.Append(msgNoteText ?? string.Empty);

            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));

            // The compose buffer is spent, as after a MAPI send.
            composing = false;
        }

        /// <summary>
        /// Folder Send writes to: the appSettings value of "AxMSMAPI.Outbox", else
        /// &lt;temp&gt;/MapiOutbox.
        /// </summary>
        private static string GetOutboxFolder()
        {
            string folder = ConfigurationManager.AppSettings[OutboxSettingKey];
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "MapiOutbox");
            }
            return folder;
        }

        private static string Resolve(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new InvalidOperationException("MAPI: the message has no recipient.");
            }

            string name = displayName.Trim();
            if (name.StartsWith("[", StringComparison.Ordinal) && name.EndsWith("]", StringComparison.Ordinal))
            {
                name = name.Substring(1, name.Length - 2).Trim();
                int colon = name.IndexOf(':');
                if (colon < 0 || !string.Equals(name.Substring(0, colon).Trim(), "SMTP", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("MAPI: unknown recipient \"" + displayName + "\" (only [SMTP:address] can be resolved).");
                }
                name = name.Substring(colon + 1).Trim();
            }

            int at = name.IndexOf('@');
            if (at <= 0 || at == name.Length - 1 || name.IndexOf('@', at + 1) >= 0 || name.IndexOfAny(new[] { ' ', '\t', '<', '>', ',', ';' }) >= 0)
            {
                throw new InvalidOperationException("MAPI: unknown recipient \"" + displayName + "\".");
            }

            return name;
        }

        private void CheckComposing(string member)
        {
            if (!composing)
            {
                throw new InvalidOperationException("MAPI: " + member + " needs a message in the compose buffer; call Compose first.");
            }
        }

        private void CheckSession(string member)
        {
            if (SessionID == 0 || !MapiSessions.IsOpen(SessionID))
            {
                throw new InvalidOperationException("MAPI: " + member + " needs a signed-on session; SessionID " + SessionID.ToString(CultureInfo.InvariantCulture) + " is not a valid session (call AxMAPISession.SignOn and pass its SessionID).");
            }
        }

        private Attachment CurrentAttachment(string member)
        {
            CheckComposing(member);
            if (attachmentIndex >= attachments.Count)
            {
                throw new InvalidOperationException("MAPI: " + member + ": no attachment selected; set AttachmentIndex first.");
            }
            return attachments[attachmentIndex];
        }

        private sealed class Attachment
        {
            public string PathName;
            public int Position;
        }
    }

    /// <summary>
    /// The open sessions of the process, so a message control can check the SessionID it is given.
    /// </summary>
    internal static class MapiSessions
    {
        private static readonly HashSet<int> open = new HashSet<int>();
        private static int lastId;

        public static int Open()
        {
            lock (open)
            {
                lastId++;
                open.Add(lastId);
                return lastId;
            }
        }

        public static void Close(int id)
        {
            lock (open)
            {
                open.Remove(id);
            }
        }

        public static bool IsOpen(int id)
        {
            lock (open)
            {
                return open.Contains(id);
            }
        }
    }
}
