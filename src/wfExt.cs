/*
 * Provides two batch jobs over workflow tasks. One accepts every active task flagged
 * AutoAkceptacja. The other sends each operator an HTML email listing their active tasks. The
 * assembly attribute attaches WysylkaPowiadomien to Task so its menu action runs with a task in
 * context; the action uses only that task's session. Both jobs scan whole tables and commit each
 * change in its own transaction.
 */
using System;
using System.Linq;
using System.Text;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Types;
using Soneta.Tools;
using Soneta.Business.Db;
using System.Diagnostics;
using Soneta.Workflow;
using Soneta.Workflow.BusinessObjects;
using Soneta.Workflow.Dms;
using Soneta.Workflow.Config;

[assembly: Worker(typeof(wfExt.WysylkaPowiadomien), typeof(Task))]

namespace wfExt
{
    public static class Tools
    {
        public const string Version = "1.0";

        private static FromTo _ft;
    }

    /// <summary>
    /// Callable per task through UruchomAkceptacje, which ignores the task itself and processes the
    /// whole session.
    /// </summary>
    public class AutomatycznaAkceptacja
    {
        [Context]
        public Task t { get; set; }

        public void UruchomAkceptacje()
        {
            AkceptujZadaniaAuto(t.Session);
        }

        public static void AkceptujZadaniaAuto(Session ses)
        {
            BusinessModule bm = BusinessModule.GetInstance(ses);

            // Iterates every task in the module, not only those of the context task's workflow.
            foreach (Task t in bm.Tasks)
            {
                // sprawdzamy status i flage = Autoakceptacja
                if ((t.Progress == TaskProgress.Active) && ((bool)t.Features["AutoAkceptacja"]))
                {
                    // jezeli spelnia to wykonujemy akceptacje
                    using (ITransaction tr = ses.Logout(true))
                    {
                        // Each accepted task gets its own transaction, so a failure mid-loop keeps
                        // the earlier acceptances.
                        t.Features["Decyzja"] = 1;
                        t.SetEdit();
                        // Marks the description so automatically accepted tasks can be told apart
                        // from manual decisions.
                        t.Description = "[Autmatyczna Akceptacja]";
                        tr.CommitUI();
                    }
                }

            }
        }

    }


    public class WysylkaPowiadomien
    {
        [Context]
        public Task t { get; set; }


        [Action("Narzędzia/Wyslij powiadmonienia", Target = ActionTarget.Menu, Mode = ActionMode.SingleSession)]

        public void UruchomMaile()
        {
            WyslijPowiadomieniaEmail(t.Session);
        }

        /// <summary>
        /// Builds one HTML message per operator; the message is sent only if at least one of the
        /// operator's tasks is active.
        /// </summary>
        public static void WyslijPowiadomieniaEmail(Session ses)
        {
            BusinessModule bm = BusinessModule.GetInstance(ses);
            foreach (Soneta.Business.App.Operator o in bm.Operators)
            {
                bool listataski = false;

                System.Text.StringBuilder mesg = new System.Text.StringBuilder();

                mesg.AppendLine("<p>Szanowny " + o.FullName + " w systemie Enova do wykonania dla Ciebie są poniższe zadania </p>" + Environment.NewLine);

                string br = "<br />";
                // Adds a fixed login link line before the task table.
                mesg.AppendLine("Proszę kllinkąć aby się zalogować <a href=\"http://203.0.113.10:8888/Login/firma\">http://203.0.113.10:8888/Login/firma</a>" + Environment.NewLine + br);
                mesg.AppendLine("<table border=\"1\"><tbody>");
                mesg.AppendLine("<tr><td>Data</td><td>Czas</td><td>Numer dok</td><td>Kontrhent</td><td>Numer obcy</td><td>Zadanie</td></tr>");
                // Tasks are taken from the WgOperator index, so only tasks assigned to this
                // operator are listed.
                foreach (Task tsk in bm.Tasks.WgOperator[o])
                {
                    if (tsk.Progress == TaskProgress.Active)
                    {
                        mesg.AppendLine("<tr>");

                        listataski = true;
                        // When a task has no WFDokPodstawowy document, its three document cells
                        // are left empty so every row keeps six columns.
                        BasicDocument bd = tsk.Features["WFDokPodstawowy"] as BasicDocument;
                        string tl = "<td>" + tsk.StartDate + "</td><td>" + tsk.StartTime + "</td>";
                        if (bd != null)
                        {
                            tl = tl + "<td>" + bd.Number + "</td>";
                            if (bd.BusinessEntity != null)
                            { tl = tl + "<td>" + bd.BusinessEntity.Kod + "</td>"; }
                            else
                            { tl = tl + "<td></td>"; }
                            tl = tl + "<td>" + bd.ForeignSign + "</td>";
                        }
                        else
                        {
                            tl = tl + "<td></td><td></td><td></td>";
                        }
                        tl = tl + "<td>" + tsk.Name + "</td>";

                        mesg.AppendLine(tl);
                        mesg.AppendLine("</tr>");
                    }
                }

                mesg.Append("</tbody></table>");

                if (listataski)
                {
                    using (ITransaction tr = ses.Logout(true))
                    {

                        CRMModule crmmod = CRMModule.GetInstance(ses);

                        WiadomoscEmail email = new WiadomoscEmail();
                        // The email row is added to the table before its fields are set.
                        crmmod.WiadomosciEmail.AddRow(email);
                        email.KontoPocztowe = crmmod.KontaPocztowe.WgNazwa["faktury@firma.example"];
                        email.Data = (DateTime)Date.Today;
                        email.Od = email.KontoPocztowe.Nazwa;
                        // The recipient comes from the operator's EmailPowiadomienia feature, not
                        // from the operator record's own address.
                        email.Do = (string)o.Features["EmailPowiadomienia"];
                        email.Temat = "Zadania do wykoania w Enova";
                        email.Tresc = mesg.ToString();
                        System.Diagnostics.Trace.WriteLine("Listę zadań" + o.Name + " z adresu :" + email.KontoPocztowe, "PowiadomieniaEmail");
                        email.TypWiadomosci = TypWiadomości.Wychodzące;
                        
                        try
                        {
                            // A send failure is only traced; the transaction is still committed,
                            // so the email row is saved either way.
                            MailHelper.SendMessage(email);

                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Błąd wysyłania wiadomości" + o.Name + " Wyjątek :" + ex, "PowiadomieniaEmail");

                        }

                        tr.CommitUI();
                    }
                }
            }
        }


    }

}
