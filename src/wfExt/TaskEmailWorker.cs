/*
 * Sends a notification email for a workflow task, either from a menu action or through a direct
 * call to the static WyslijEmail. WyslijEmail skips tasks without a process, reminder tasks, tasks
 * already notified and tasks on "ZDSN" tuples. It builds the body from task features and, for some
 * tuple definitions, from tuple fields. Recipients come from the operator and the task definition,
 * and the mail goes out through WysliEmail. Only after a successful send is the recipient list
 * stored in "PowiadomienieEmail", and that stored value is what blocks repeat sends.
 */
using System;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Workflow;
using Soneta.Workflow.Dms;
using Soneta.Core;
using Soneta.Core.DbTuples;
using Soneta.Core.Ocr;
using System.Net.Mail;
using System.ComponentModel;

[assembly: Worker(typeof(wfExt.TaskEmailWorker), typeof(Task))]

namespace wfExt
{
    public class TaskEmailWorker
    {
        private Task task;
        
        [Context]
        public Context Context { get; set; }
        
        [Context]
        public Task Task 
        {
            get { return task; }
            set { task = value; }
        }

        [Action("Wyślij email", Target = ActionTarget.Menu)]
        public void WyslijEmailZadania()
        {
            WyslijEmail(task);
        }

        public static void WyslijEmail(Task t) 
        {
            //nie wysyłaj gdy to przypomienienie lub nie ma nadwyższego procesu
            if (t.WFWorkflow == null || t.Name == "Przypomnienie") return;

            //jeżeli w cechach jest PowiadomienieEmail to nie wysyłaj
            if(!string.IsNullOrEmpty((string) t.Features["PowiadomienieEmail"])) return;            

            // Null when the parent is not a tuple. The symbol checks below then see null and add
            // nothing.
            DbTuple tuple = t.Parent as DbTuple;

            if (tuple != null && tuple.Definicja.Symbol == "ZDSN") return;

            string t_features = (string) t.Features["NumerPelny"] + Environment.NewLine
                + "Kontrahent :" + t.Features["Kontrahent"] + Environment.NewLine
                + "Przedstawiciel :" + t.Features["Przedstawiciel"] + Environment.NewLine;
            string symbol = tuple != null ? tuple.Definicja.Symbol : null;
            // For "ZDS" tuples the body gets the fields RodzajUmowy, WydanieTermin and
            // PowiazaneZUmowa. It also gets one line per "Urządzenia" relation, with KP_KOD and
            // Ilosc separated by " | ".
            if (t.Parent is DbTuple && symbol == "ZDS")
            {
                t_features += "Rodzaj umowy: " + (string)tuple.Fields["RodzajUmowy"] + Environment.NewLine;
                t_features += "DataWydania: " + (Soneta.Types.Date)tuple.Fields["WydanieTermin"] + Environment.NewLine;
                t_features += "Numer umowy: " + (string)tuple.Fields["PowiazaneZUmowa"] + Environment.NewLine;

                foreach (DbTupleRel urzadzenie in tuple.Relations)
                {
                    if (urzadzenie.Definicja.Name == "Urządzenia")
                    {
                        t_features += (string)urzadzenie.Features["KP_KOD"] + " | " + (int) urzadzenie.Features["Ilosc"] + Environment.NewLine;
                    }
                }                
            }

            if (symbol == "ZDS" || symbol == "ZWRU")
            {
                // Both "ZDS" and "ZWRU" tuples add the Adnotacje memo. tuple is non-null here,
                // because symbol is only set from a tuple.
                t_features += "Adnotacje: " + (string)(MemoText)tuple.Fields["Adnotacje"] + Environment.NewLine;
            }

            if(t.WFPreviousTask != null)
            {
                t_features += " Poprzedni opis : " + (string)t.WFPreviousTask.Description;
            }
            //pobranie adresa/ów: operatora i słownika adresatów powiadomień definicji zadania
            string adresat = "";

            if (t.Operator != null)
            {
                adresat = (string)t.Operator.Features["EmailPowiadomienia"];
            }

            // The separator is added only after an operator address, so operator address A and
            // definition list B join as "A;B".
            if (adresat != "")
            {
                adresat += ";";
            }
            adresat += (string)t.Definition.Features["AdresaciPowiadomien"];
            
            if (!string.IsNullOrEmpty(adresat))
            {                                                                               
                // The subject is the task name followed by the full number in brackets.
                if (WysliEmail(t.Session, adresat, t.Name + "[" +(string)t.Features["NumerPelny"] + "]", t_features, false, null))
                {
                    using (ITransaction tr = t.Session.Logout(true))
                    {
                        t.Features["PowiadomienieEmail"] = adresat;
                        tr.CommitUI();
                    }
                }
            }
        }

        public static bool WysliEmail(Session session, string adresat, string temat, string tresc, bool isHtml, System.Collections.Generic.List<Soneta.Business.Db.Attachment> zalaczniki)
        {
            EnovaMail.IsValidSMTP(session);

            // One trailing separator is dropped, which covers an operator address combined with an
            // empty definition list.
            if (adresat.EndsWith(";"))
            {
                adresat = adresat.Substring(0, adresat.Length - 1);
            }

            EnovaMail em = new EnovaMail(session);

            // The address string is added as a recipient only if TestMail accepts it. Otherwise
            // the mail is built without a recipient.
            if (EnovaMail.TestMail(adresat))
            {
                em.AddTo(adresat);
            }

            em.AddSubject(temat);
            em.AddBody(tresc, isHtml);
            em.AddFrom("noreply@firma.example");

            if (zalaczniki != null && zalaczniki.Count > 0)
            {
                foreach (var att in zalaczniki)
                {
                    // Each attachment is copied from its saved stream and keeps its own name.
                    System.Net.Mail.Attachment a = new System.Net.Mail.Attachment(att.SaveToStream(),
                        att.Name);
                    em.Mail.Attachments.Add(a);
                }
            }

            em.ShowWindow = false;
            em.AddSendCompletedHandler(smtpClient_SendCompleted);

            try
            {
                // Any exception during sending makes the method return false, so the caller does
                // not mark the task as notified.
                em.SendMail();
            }
            catch (Exception)
            {                
                return false;
            }
            return true;
        }

        private static void smtpClient_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MailMessage mail = e.UserState as MailMessage;
                string mess = "Mail do " + mail.To.ToString() + "nie został wysłany\n\n";
            }
        }
    }    
}
