/*
 * Implements a session reporter that appends error text, headed by version information, to a log
 * file. After an optional confirmation dialog, it mails that file with any attachments through
 * MAPI. SetInformations must run before Send, because Send uses the file name it stores, and a
 * null name makes the file calls throw.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using AxMSMAPI;
using OEMFDTContainer.Runtime.Callbacks;

namespace OEMFDTContainer.Controls
{
    [System.Runtime.InteropServices.Guid("46723F45-0393-456b-AA52-1A9F94C4B619")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("OEMFDTContainer.Reporter")]
    public class Reporter : ISessionReporter
    {
        #region Fields

        /// <summary>
        /// When false, Send skips the confirmation dialog and goes straight to the mail step.
        /// </summary>
        private readonly bool m_displayErrorReport;

        private string m_errorFileName;

        private string m_versionInfo;

        #endregion

        #region Constructors

        public Reporter(bool displayErrorReport)
        {
            m_displayErrorReport = displayErrorReport;
        }

        #endregion

        #region Interface ISessionReporter

        public bool Send(string errorText, string[] attachments)
        {
            bool errorFileExists = File.Exists(m_errorFileName);
            // An existing file is appended to, so the log collects reports across calls. The
            // writer is opened even for empty errorText, so the file exists to be attached.
            var errorFile = errorFileExists ? File.AppendText(m_errorFileName) : File.CreateText(m_errorFileName);

            using (errorFile)
            {
                if (!string.IsNullOrEmpty(errorText))
                {
                    // A blank line separates this entry from earlier ones in an existing file.
                    if (errorFileExists)
                    {
                        errorFile.WriteLine();
                    }

                    errorFile.WriteLine(m_versionInfo);
                    errorFile.WriteLine(errorText);
                }
            }

            // The log file goes last in the list; for example, two attachments give a
            // three-element array with the log at index 2.
            var files = new string[attachments.Length + 1];
            attachments.CopyTo(files, 0);
            files[attachments.Length] = m_errorFileName;

            bool sent;

            // The dialog is created even when it is not shown, because its MAPI session and
            // message controls are used to send.
            using (var ui = new ErrorReportDialog())
            {
                // Short-circuits: with the dialog disabled, ShowDialog is never called; otherwise
                // only OK continues to the mail step.
                sent = !m_displayErrorReport || ui.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK);

                if (sent)
                {
                    sent = ShowMailClient(ui.axMAPISession, ui.axMAPIMessage, files);
                }
            }

            return sent;
        }

        public void SetInformations(string versionInfo, string fileInfo)
        {
            m_errorFileName = fileInfo;
            m_versionInfo = versionInfo;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Signs on, composes a message to the address read from the Reporter resources with the
        /// resource body text, attaches the files that exist and sends it. The method returns true
        /// only if every step completes, and any exception gives false.
        /// </summary>
        private static bool ShowMailClient(AxMAPISession mapiSession, AxMAPIMessages mapiMessage, string[] attachments)
        {
            try
            {
                var resources = new ResourceManager("OEMFDTContainer.Controls.Resources.Reporter", Assembly.GetExecutingAssembly());

                mapiSession.SignOn();
                mapiMessage.SessionID = mapiSession.SessionID;
                
                mapiMessage.Compose();
                // The address is wrapped in the [SMTP:...] form before ResolveName.
                mapiMessage.RecipDisplayName = "[SMTP:" + resources.GetString("Mail") + "]";
                mapiMessage.ResolveName();
                mapiMessage.MsgNoteText = resources.GetString("MailBody");

                // j counts only the files that exist, so attachment indexes stay contiguous. For
                // example, paths A (missing), B and C give B index 0 and C index 1.
                var j = 0;

                for (var i = 0; i < attachments.Length; i++)
                {
                    var attachPath = attachments[i];

                    if (File.Exists(attachPath))
                    {
                        mapiMessage.AttachmentIndex = j;
                        mapiMessage.AttachmentPathName = attachPath;
                        mapiMessage.AttachmentPosition = j;
                        j++;
                    }
                }

                mapiMessage.Send(true);
                mapiSession.SignOff();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // A failure after SignOn, such as a cancelled mail window, still ends the session.
                if (mapiSession.SessionID != 0)
                {
                    mapiSession.SignOff();
                }
            }
        }

        #endregion
    }
}
