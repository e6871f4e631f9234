// A plain stand-in for the enova365 host, not the product: Soneta.CRM's e-mail as wfExt calls it,
// written from its callers. Mail goes through System.Net.Mail's SmtpClient into a pickup folder.
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Soneta.Business;

namespace Soneta.CRM
{
    public enum TypWiadomości { Wychodzące }

    public class Kontrahent
    {
        public string Kod { get; set; }
    }

    public class KontoPocztowe : GuidedRow
    {
        public string Nazwa { get; set; }
        public override string ToString() { return Nazwa; }
    }

    public class WiadomoscEmail : GuidedRow
    {
        public KontoPocztowe KontoPocztowe { get; set; }
        public DateTime Data { get; set; }
        public string Od { get; set; }
        public string Do { get; set; }
        public string Temat { get; set; }
        public string Tresc { get; set; }
        public TypWiadomości TypWiadomosci { get; set; }
    }

    public class CRMModule
    {
        CRMModule(Session session)
        {
            WiadomosciEmail = new Table<WiadomoscEmail>(session);
            KontaPocztowe = new KontaPocztoweTable(session);
        }

        public static CRMModule GetInstance(Session session) { return new CRMModule(session); }
        public Table<WiadomoscEmail> WiadomosciEmail { get; }
        public KontaPocztoweTable KontaPocztowe { get; }
    }

    public class KontaPocztoweTable : Table<KontoPocztowe>
    {
        internal KontaPocztoweTable(Session session) : base(session)
        {
            WgNazwa = new Index<string, KontoPocztowe>(n => this.Cast<KontoPocztowe>().FirstOrDefault(k => k.Nazwa == n));
        }

        public Index<string, KontoPocztowe> WgNazwa { get; }
    }

    public static class MailHelper
    {
        /// <summary>The setting that names the pickup folder: WFEXT_MAIL_DIR, else wfExt-mail in the temp folder.</summary>
        public static string PickupDirectory { get; set; } =
            Environment.GetEnvironmentVariable("WFEXT_MAIL_DIR") ?? Path.Combine(Path.GetTempPath(), "wfExt-mail");

        public static void SendMessage(WiadomoscEmail email)
        {
            MailMessage mail = new MailMessage { From = new MailAddress(email.Od), Subject = email.Temat, Body = email.Tresc, IsBodyHtml = true };
            AddAddresses(mail.To, email.Do ?? "");
            Send(mail, null);
        }

        internal static void AddAddresses(MailAddressCollection list, string addresses)
        {
            foreach (string address in addresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                list.Add(address.Trim());
        }

        internal static void Send(MailMessage mail, SendCompletedEventHandler completed)
        {
            if (mail.To.Count + mail.CC.Count + mail.Bcc.Count == 0)
                throw new InvalidOperationException("A recipient must be specified."); // as SmtpClient does on .NET, not on Mono
            Directory.CreateDirectory(PickupDirectory);
            using (SmtpClient client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = PickupDirectory })
            {
                client.SendCompleted += completed;
                client.Send(mail);
            }
        }
    }

    public class EnovaMail
    {
        SendCompletedEventHandler completed;

        public EnovaMail(Session session) { }
        public MailMessage Mail { get; } = new MailMessage();
        public bool ShowWindow { get; set; }

        public static bool IsValidSMTP(Session session) { return !string.IsNullOrEmpty(MailHelper.PickupDirectory); }

        /// <summary>True when each of the addresses joined with ';' is well formed.</summary>
        public static bool TestMail(string addresses)
        {
            try
            {
                MailHelper.AddAddresses(new MailMessage().To, addresses);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public void AddTo(string addresses) { MailHelper.AddAddresses(Mail.To, addresses); }
        public void AddFrom(string address) { Mail.From = new MailAddress(address); }
        public void AddSubject(string subject) { Mail.Subject = subject; }
        public void AddBody(string body, bool isHtml) { Mail.Body = body; Mail.IsBodyHtml = isHtml; }
        public void AddSendCompletedHandler(SendCompletedEventHandler handler) { completed += handler; }
        public void SendMail() { MailHelper.Send(Mail, completed); }
    }
}
