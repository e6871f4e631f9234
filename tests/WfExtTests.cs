/*
 * Tests that drive the add-on through the Host harness against the Sample data, one test at a
 * time. xUnit builds a new instance of the class for each test, so every test gets its own sample
 * session and its own mail pickup directory. Extenders are built with Host.CreateExtender for a
 * context made from one or more rows, and actions are run by their menu caption through
 * Host.RunAction. Results are checked in row Features, Description and Progress, in the CRM
 * module's e-mail rows, and in the message files written into the pickup directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Business.UI;
using Soneta.Core.DbTuples;
using Soneta.CRM;
using Soneta.Workflow;
using Soneta.Workflow.Dms;
using wfExt.Example;
using Xunit;

namespace wfExt.Tests
{
    /// <summary>The add-on's actions and extenders through the host's part, on a new sample session a test.</summary>
    public class WfExtTests
    {
        /// <summary>
        /// Built anew for each test, so a change one test makes to the sample rows or Features
        /// cannot reach another test.
        /// </summary>
        readonly Sample s = new Sample();

        public WfExtTests()
        {
            // Loads the add-on assembly into the harness before any extender or action is asked
            // for by type or caption.
            Host.Load(typeof(CfgWFExtExtender).Assembly);
            // A new Guid for each test instance keeps every test's sent mail in a separate folder,
            // so Mail() sees only files written by the running test.
            MailHelper.PickupDirectory = Path.Combine(Path.GetTempPath(), "wfExt-tests", Guid.NewGuid().ToString());
        }

        /// <summary>
        /// The row decides the context: a task, a document or a fixed asset. This lets one helper
        /// cover the cases with a task and without one.
        /// </summary>
        ProcesDecyzjaExtender Decyzja(GuidedRow row) { return Host.CreateExtender<ProcesDecyzjaExtender>(Host.ContextFor(row)); }
        static string Names(View rows) { return string.Join(", ", rows.Cast<Task>().Select(t => t.Name)); }
        static string Names(Row row) { return string.Join(", ", row.Attachments.Cast<Attachment>().Select(a => a.Name)); }
        /// <summary>
        /// The pickup folder may not exist until something is sent, so a missing folder counts as
        /// no mail rather than throwing.
        /// </summary>
        string[] Mail() { return Directory.Exists(MailHelper.PickupDirectory) ? Directory.GetFiles(MailHelper.PickupDirectory) : new string[0]; }

        static string Body(string file)
        {
            string text = File.ReadAllText(file);
            // Decodes everything after the first "base64" marker (6 characters long), so the
            // decoded body must be the last part of the file. Convert.FromBase64String skips the
            // line breaks inside it. If the marker is missing, IndexOf gives -1 and decoding
            // starts at index 5, which makes the test fail.
            return Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(text.IndexOf("base64") + 6)));
        }

        [Fact]
        public void DecisionOnTask()
        {
            ProcesDecyzjaExtender d = Decyzja(s.Zadanie);
            d.Akceptacja();
            // Acceptance stores 1 in the task's Decyzja feature. Rejection gives -1 and Brak gives
            // 0.
            Assert.Equal(1, s.Zadanie.Features["Decyzja"]);
            // The chosen button gets BoldFont and the other gets CenterLabel; after rejection the
            // two swap.
            Assert.Equal("BoldFont CenterLabel", d.AkceptacjaClass + " " + d.OdrzucenieClass);
            d.Odrzucenie();
            Assert.Equal(-1, d.Decyzja);
            Assert.Equal("CenterLabel BoldFont", d.AkceptacjaClass + " " + d.OdrzucenieClass);
            d.Brak();
            Assert.Equal(0, d.Decyzja);
            d.Description = "Sprawdzone";
            // Description writes straight through to the task's own Description.
            Assert.Equal("Sprawdzone", (string)s.Zadanie.Description);
        }

        [Fact]
        public void WithoutTaskInContext_IsHiddenAndDoesNothing()
        {
            // A document context has no task, so the actions and the setter must change nothing.
            // Description then reads null, and Decyzja reads 0.
            ProcesDecyzjaExtender d = Decyzja(s.Dokument);
            d.Akceptacja();
            d.Description = "x";
            Assert.False(d.IsVisible);
            Assert.Equal(0, d.Decyzja);
            Assert.Null(d.Description);
        }

        [Fact]
        public void SettingsAcceptOnOpeningAndHideBrak()
        {
            Assert.True(Decyzja(s.Zadanie).IsVisibleBrak);
            // The manager task is rejected before the settings change, to show that default
            // acceptance does not overwrite a decision that is already made.
            Decyzja(s.Kierownik).Odrzucenie();
            // Settings belong to the session rather than to a row, so an empty context cloned into
            // the session is enough.
            CfgWFExtExtender cfg = Host.CreateExtender<CfgWFExtExtender>(Context.Empty.Clone(s.Session));
            cfg.DomyslnaAkceptacja = true;
            cfg.UkryjPrzyciskBrak = true;
            ProcesDecyzjaExtender d = Decyzja(s.Zadanie);
            // With default acceptance on, a task still at 0 reads 1 when its extender is built,
            // while the task set to -1 above keeps -1.
            Assert.Equal(1, d.Decyzja);
            Assert.False(d.IsVisibleBrak);
            Assert.Equal(-1, Decyzja(s.Kierownik).Decyzja);
        }

        [Fact]
        public void RoutingFollowsVisibleAndRealizedTransitions()
        {
            ProcesDecyzjaExtender d = Decyzja(s.Zadanie);
            Assert.True(d.IsVisibleAkceptacja && d.IsVisibleOdrzucenie && d.IsVisibleDecyzja && d.IsVisiblePrzekaz);
            Assert.False(d.IsVisibleWyborDecyzji);
            // The next-operator list holds exactly the two sample operators, in this order.
            Assert.Equal(new[] { s.Anna, s.Jan }, ((View)d.GetListNastepnyOperator()).Cast<Operator>());
            // No option is chosen yet, so the next step shows the "<brak>" placeholder.
            Assert.Equal("<brak>", d.NastępnyKrok);
            d.NastepnyOperator = s.Jan;
            // The third transition of the acceptance definition is chosen. Accepting then records
            // the chosen operator in the NastepnyOperator feature and keeps the choice.
            d.WybranaOpcja = s.Akceptacja.WFTransitions[2];
            d.Akceptacja();
            Assert.Same(s.Jan, s.Zadanie.Features["NastepnyOperator"]);
            Assert.Same(s.Akceptacja.WFTransitions[2], d.WybranaOpcja);
            // After the choice, the next step names these two task names, joined by a comma and a
            // space.
            Assert.Equal("Księgowanie, Akceptacja faktury", d.NastępnyKrok);
        }

        [Fact]
        public void ProcessContext()
        {
            ProcesDecyzjaExtender d = Decyzja(s.Zadanie);
            // TaskList holds all five tasks of the process, in the order of the workflow's Tasks
            // view.
            Assert.Equal("Wprowadzenie, Rejestracja, Akceptacja faktury, Akceptacja kierownika, Weryfikacja", Names(d.TaskList));
            Assert.Same(s.Wprowadzenie, d.PreviousManualTask);
            Assert.Equal("Faktura wprowadzona", (string)d.PrevDescription);
            // The header is compared character for character, including the spacing around the
            // colon and the text right after the closing bracket.
            Assert.Equal("Poprzedni komentarz : [zgodna z zamówieniem]jan", d.PrevHeader);
            Assert.True(d.PrevVisible);
            // The first task has no earlier manual task, so the previous-comment panel is hidden.
            Assert.False(Decyzja(s.Wprowadzenie).PrevVisible);
        }

        [Fact]
        public void FromFixedAssetWorksOnItsActiveTask()
        {
            Assert.Same(s.ZadanieSrodka, Decyzja(s.Srodek).Task);
            // Both the asset and its history row lead to the same active task of the asset's
            // process.
            Assert.Same(s.ZadanieSrodka, Decyzja(s.HistoriaSrodka).Task);
        }

        [Fact]
        public void SettingsReadBackThroughNewExtender()
        {
            CfgWFExtExtender cfg = Host.CreateExtender<CfgWFExtExtender>(Context.Empty.Clone(s.Session));
            Assert.False(cfg.DomyslnaAkceptacja || cfg.UkryjPrzyciskBrak);
            cfg.UkryjPrzyciskBrak = true;
            // A second extender reads the value the first one stored, so the setting lives in the
            // session and not in the extender.
            cfg = Host.CreateExtender<CfgWFExtExtender>(Context.Empty.Clone(s.Session));
            Assert.True(cfg.UkryjPrzyciskBrak);
            Assert.False(cfg.DomyslnaAkceptacja);
            cfg.UkryjPrzyciskBrak = false;
            // The flag is cleared again. An extender built without the harness, given only a
            // Session, reads the same storage and sees false.
            Assert.False(new CfgWFExtExtender { Session = s.Session }.UkryjPrzyciskBrak);
        }

        [Fact]
        public void AutomaticAcceptanceOfFlaggedActiveTasksOnly()
        {
            // The verification task is flagged here, yet below it stays at 0 with no description,
            // so the flag alone is not enough to accept a task.
            s.Weryfikacja.Features["AutoAkceptacja"] = true;
            AutomatycznaAkceptacja.AkceptujZadaniaAuto(s.Session);
            Assert.Equal(1, s.Kierownik.Features["Decyzja"]);
            // The description text written by the automatic acceptance is compared exactly.
            Assert.Equal("[Autmatyczna Akceptacja]", (string)s.Kierownik.Description);
            Assert.Equal(0, s.Zadanie.Features["Decyzja"]);
            Assert.Equal(0, s.Weryfikacja.Features["Decyzja"]);
            Assert.Null(s.Weryfikacja.Description);
        }

        [Fact]
        public void TaskListEmailPerOperatorWithActiveTasks()
        {
            // The caption must match the registered action name letter for letter.
            Host.RunAction(s.Zadanie, "Narzędzia/Wyslij powiadmonienia");
            WiadomoscEmail[] mails = CRMModule.GetInstance(s.Session).WiadomosciEmail.Cast<WiadomoscEmail>().ToArray();
            // One CRM e-mail row for each of the two operators who have active tasks.
            Assert.Equal(2, mails.Length);
            // Recipients come from each file's To: header and are sorted, because the order of
            // files in the folder is not fixed.
            Assert.Equal(new[] { "To: anna@firma.example", "To: jan@firma.example" }, Mail().Select(f => File.ReadLines(f).First(l => l.StartsWith("To:"))).OrderBy(l => l));
            Assert.All(mails, m => Assert.Equal("faktury@firma.example", m.Od));
            // Each table row holds the document number, the contractor, the foreign number and the
            // task name, in that order.
            Assert.Contains("<td>FV/12/2026</td><td>ABC</td><td>F-778/2026</td><td>Akceptacja faktury</td>", mails[0].Tresc);
            Assert.Contains("Szanowny Jan Kowalski", mails[1].Tresc);
            Assert.Contains("Akceptacja kierownika", mails[1].Tresc);
            // The verification task does not appear in the first operator's list.
            Assert.DoesNotContain("Weryfikacja", mails[0].Tresc);
        }

        [Fact]
        public void TaskEmail()
        {
            Host.RunAction(s.Zadanie, "Wyślij email");
            // The stored recipient list uses ';', while the message header below joins the same
            // addresses with ", ".
            Assert.Equal("anna@firma.example;ksiegowosc@firma.example", s.Zadanie.Features["PowiadomienieEmail"]);
            string file = Assert.Single(Mail());
            Assert.Contains("To: anna@firma.example, ksiegowosc@firma.example", File.ReadAllText(file));
            // Body lines end with '\n'. The last line ends with an empty "Poprzedni opis : " value
            // because the task has no previous description.
            Assert.Equal("ZDS/2026/12/1\nKontrahent :ABC\nPrzedstawiciel :Piotr Zieliński\nRodzaj umowy: Dzierżawa\nDataWydania: 2026-12-15\n"
                + "Numer umowy: UM/7/2026\nKP-100 | 2\nAdnotacje: Dostawa do magazynu 2\n Poprzedni opis : ", Body(file));
            // The fixed-asset task goes to its own operator, together with the same second
            // recipient.
            Host.RunAction(s.ZadanieSrodka, "Wyślij email");
            Assert.Equal("jan@firma.example;ksiegowosc@firma.example", s.ZadanieSrodka.Features["PowiadomienieEmail"]);
        }

        [Theory]
        [InlineData("already sent")]
        [InlineData("Przypomnienie")]
        [InlineData("no workflow")]
        [InlineData("ZDSN")]
        [InlineData("failed send")]
        public void TaskEmail_NothingSentOrRecorded(string why)
        {
            // Each case below is enough on its own to stop sending.
            if (why == "already sent") s.Zadanie.Features["PowiadomienieEmail"] = "anna@firma.example";
            if (why == "Przypomnienie") s.Zadanie.Name = "Przypomnienie";
            if (why == "no workflow") s.Zadanie.WFWorkflow = null;
            if (why == "ZDSN") s.Krotka.Definicja.Symbol = "ZDSN";
            // A notification address that is not a valid address makes the send fail, and nothing
            // is recorded.
            if (why == "failed send") s.Anna.Features["EmailPowiadomienia"] = "anna w firmie";
            Host.RunAction(s.Zadanie, "Wyślij email");
            Assert.Empty(Mail());
            // Only the "already sent" case keeps a value, namely the one it preset; every other
            // case leaves the feature null.
            Assert.Equal(why == "already sent" ? "anna@firma.example" : null, s.Zadanie.Features["PowiadomienieEmail"]);
        }

        [Fact]
        public void SetWizardOnlyOfferedWhenDefinitionHasOne()
        {
            Host.RunAction(s.Zadanie, "Ustaw Kreator");
            // The wizard name is copied from the task's definition.
            Assert.Equal("Kreator faktury", s.Zadanie.WizardDefinition);
            // A task whose definition has no wizard makes the action unavailable, and the harness
            // throws.
            Assert.Throws<InvalidOperationException>(() => Host.RunAction(s.Wprowadzenie, "Ustaw Kreator"));
        }

        [Fact]
        public void CloseProcess()
        {
            Host.RunAction(s.Workflow, "Zamknij Proces");
            // States are listed in the Tasks view order: the first two tasks and the last one
            // become Canceled, and the two acceptance tasks stay Active.
            Assert.Equal("Canceled Canceled Active Active Canceled", string.Join(" ", s.Workflow.Tasks.Cast<Task>().Select(t => t.Progress)));
            Assert.True(s.Workflow.IsClosed);
        }

        [Fact]
        public void ReplaceAttachmentsFromDocumentDown()
        {
            Host.RunAction(s.Dokument, "Podmien Załączniki");
            // From the document, both attachments are copied down to the tuple and the record.
            Assert.Equal("faktura.pdf, opis.txt", Names(s.Krotka));
            Assert.Equal("faktura.pdf, opis.txt", Names(s.Ewidencja));
            Attachment copy = s.Ewidencja.Attachments.Cast<Attachment>().First();
            // The copy keeps the file's content, not only its name.
            Assert.Equal("%PDF-1.4 faktura FV/12/2026", new StreamReader(copy.SaveToStream()).ReadToEnd());
        }

        [Fact]
        public void ReplaceAttachmentsFromTupleDownAndUp()
        {
            Host.RunAction(s.Krotka, "Podmien Załączniki");
            // From the tuple, its single attachment replaces those of both the record below and
            // the document above.
            Assert.Equal("stary.pdf", Names(s.Ewidencja));
            Assert.Equal("stary.pdf", Names(s.Dokument));
        }

        [Fact]
        public void OcrDocumentFromAttachment()
        {
            Attachment faktura = s.Dokument.Attachments.Cast<Attachment>().First();
            BasicDocument document = (BasicDocument)Host.RunAction(faktura, "Stworz BasicDoc");
            // A new document is created rather than the source being reused, and it gets the
            // attachment the action was run on.
            Assert.NotSame(s.Dokument, document);
            Assert.Equal("faktura.pdf", Names(document));
        }

        [Fact]
        public void AttachmentPreview()
        {
            Context cx = Host.ContextFor(s.Dokument);
            PodgladZalacznikowExtender p = Host.CreateExtender<PodgladZalacznikowExtender>(cx);
            Assert.Equal(new[] { "faktura.pdf", "opis.txt" }, p.GetListZalacznikName());
            // The first attachment is selected by default.
            Assert.Equal("faktura.pdf", p.ZalacznikName);
            p.ZalacznikName = "opis.txt";
            Assert.Equal("Opis faktury", new StreamReader(p.AttachmentData2.Open()).ReadToEnd());
            Assert.Equal("Soneta.Forms.Controls.PdfiumPdfViewerEdit,Soneta.Forms", ((UserControlElement)p.GetSource()).TypeName);
            // BusApplication.Instance is shared across tests, so the flag is reset right after the
            // two checks that need it.
            BusApplication.Instance.Is365 = true;
            Assert.Equal("PdfViewer", ((UserControlElement)p.GetSource()).TypeName);
            Assert.True(p.Is365 && !p.IsForms);
            BusApplication.Instance.Is365 = false;

            p.Plik = Path.GetTempFileName();
            p.DodajZalacznik();
            p.Plik = p.Plik + ".brak";
            p.DodajZalacznik();
            // Two original attachments plus the temp file make 3. The path ending in ".brak" does
            // not exist, so it is not added.
            Assert.Equal(3, p.GetListZalacznikName().Length);

            // With no focused row, the current attachment reads "nic".
            Assert.Equal("nic", p.BiezacyZalcznik);
            cx.Set(new NavigatorContext { FocusedRow = (Row)p.Zalaczniki.GetFirst() });
            Assert.Equal("faktura.pdf", p.BiezacyZalcznik);
            Assert.Equal("faktura.pdf", p.AttachmentData.Name);
            Assert.Equal("faktura.pdf", p.PobierzZalacznik().Name);
            cx.Set(new NavigatorContext { FocusedRow = s.Dokument.Attachments.Cast<Attachment>().ElementAt(1) });
            // Focusing the second attachment (the text file) gives a null AttachmentData.
            Assert.Null(p.AttachmentData);
            BasicDocument pusty = new BasicDocument();
            s.Session.AddRow(pusty);
            // A document with no attachments gives a null preview instead of throwing.
            Assert.Null(Host.CreateExtender<PodgladZalacznikowExtender>(Host.ContextFor(pusty)).AttachmentData2);
        }

        [Fact]
        public void ProcessesOfSelectedDocuments()
        {
            ProcesDekretowkaExtender pd = Host.CreateExtender<ProcesDekretowkaExtender>(Host.ContextFor(s.Krotka));
            Assert.Equal(new[] { s.Workflow, s.Archiwum }, pd.Procesy);
            // The first of the two processes is the default one.
            Assert.Same(s.Workflow, pd.Proces);
            Assert.Equal(5, pd.TaskList.Count);
            // A selection made of the record twice plus the document finds no processes, while the
            // same record with the tuple below finds both.
            Assert.Empty(Host.CreateExtender<ProcesDekretowkaExtender>(Host.ContextFor(s.Ewidencja, s.Ewidencja, s.Dokument)).Procesy);
            pd = Host.CreateExtender<ProcesDekretowkaExtender>(Host.ContextFor(s.Ewidencja, s.Ewidencja, s.Krotka));
            Assert.Equal(new[] { s.Workflow, s.Archiwum }, pd.Procesy);
            // A fixed-asset context gives no row for this extender.
            Assert.Null(Host.CreateExtender<ProcesDekretowkaExtender>(Host.ContextFor(s.Srodek)).Row);
        }

        [Fact]
        public void ProcessInfoAndFlag()
        {
            ProcesInfoWorker info = Host.CreateExtender<ProcesInfoWorker>(Host.ContextFor(s.Krotka));
            Assert.True(info.SaProcesy && info.SaZamknieteProcesy);
            Assert.Same(s.Workflow, info.AktualnyProces);
            Assert.Same(s.Weryfikacja, info.AktualneZadanie);
            Host.RunAction(s.Krotka, "Ustaw flagę WFAkceptacja");
            Assert.Equal(true, s.Krotka.Features["WFAkceptacja"]);
            Host.RunAction(s.Dokument, "Ustaw flagę WFAkceptacja");
            // For the document the action leaves the flag false. The same holds for the minimal
            // IDokument below, which is linked to nothing.
            Assert.Equal(false, s.Dokument.Features["WFAkceptacja"]);
            InnyDokument inny = new InnyDokument();
            s.Session.AddRow(inny);
            Host.RunAction(inny, "Ustaw flagę WFAkceptacja");
            Assert.Equal(false, inny.Features["WFAkceptacja"]);
        }

        class InnyDokument : GuidedRow, Soneta.Core.IDokument { }
    }
}
