/*
 * Builds one in-memory Session of linked sample rows: operators, a mail account, task definitions
 * with guarded transitions, a tuple record with fields, relations and attachments, a document tied
 * to that tuple, and three workflows of tasks. The constructor creates rows in dependency order
 * and registers each one through Add. NewTask binds each task to its workflow, definition, parent
 * row and preceding task. Transition hangs predicates over task features on a source definition.
 * The public readonly fields expose the created rows once construction finishes.
 */
using System;
using System.IO;
using System.Text;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Core.DbTuples;
using Soneta.CRM;
using Soneta.SrodkiTrwale;
using Soneta.Types;
using Soneta.Workflow;
using Soneta.Workflow.BusinessObjects;
using Soneta.Workflow.Config;
using Soneta.Workflow.Dms;

namespace wfExt.Example
{
    /// <summary>One session of sample data, as the host would hold it: operators, a workflow on an invoice, a fixed asset.</summary>
    public class Sample
    {
        public readonly Session Session = new Session();
        public readonly Operator Anna, Jan, Ewa;
        public readonly TaskDefinition Akceptacja;
        public readonly WFWorkflow Workflow, Archiwum, ProcesSrodka;
        public readonly Task Wprowadzenie, Rejestracja, Zadanie, Kierownik, Weryfikacja, ZadanieSrodka;
        public readonly BasicDocument Dokument;
        public readonly DbTuple Krotka;
        public readonly DokEwidencji Ewidencja;
        public readonly SrodekTrwalyBase Srodek;
        public readonly SrodekTrwalyBaseHistoria HistoriaSrodka;

        public Sample()
        {
            Anna = Add(new Operator { Name = "anna", FullName = "Anna Nowak" });
            Anna.Features["EmailPowiadomienia"] = "anna@firma.example";
            Jan = Add(new Operator { Name = "jan", FullName = "Jan Kowalski" });
            Jan.Features["EmailPowiadomienia"] = "jan@firma.example";
            // Created with Locked set, so the sample holds one locked operator beside two unlocked
            // ones.
            Ewa = Add(new Operator { Name = "ewa", FullName = "Ewa Lis", Locked = true });
            Ewa.Features["EmailPowiadomienia"] = "ewa@firma.example";
            Add(new KontoPocztowe { Nazwa = "faktury@firma.example" });

            // These two definitions stay local rather than in fields, and differ in kind only by
            // the WFDefItem argument.
            TaskDefinition wprowadzenie = new TaskDefinition { Name = "Wprowadzenie", WFDefItem = new WFDefItem("zadanie") };
            TaskDefinition rejestracja = new TaskDefinition { Name = "Rejestracja", WFDefItem = new WFDefItem("akcja") };
            Akceptacja = new TaskDefinition { Name = "Akceptacja faktury", WFDefItem = new WFDefItem("zadanie"), WizardDefinition = "Kreator faktury" };
            Akceptacja.Features["AdresaciPowiadomien"] = "ksiegowosc@firma.example";
            // The int casts rely on NewTask seeding "Decyzja" with 0, so a fresh task meets
            // neither the accept (1) nor the reject (-1) condition.
            Transition(Akceptacja, "Akceptacja", new TaskDefinition { Name = "Księgowanie" }, null, t => (int)t.Features["Decyzja"] == 1);
            Transition(Akceptacja, "Odrzucenie", new TaskDefinition { Name = "Korekta" }, null, t => (int)t.Features["Decyzja"] == -1);
            // Both remaining transitions loop back to Akceptacja itself, and the last one is
            // visible and realized only while the task has no operator.
            Transition(Akceptacja, "Przekazanie z wskazaniem", Akceptacja, null, t => t.Features["NastepnyOperator"] != null);
            Transition(Akceptacja, "Wybór operatora", Akceptacja, t => t.Operator == null, t => t.Operator == null);

            // Ewidencja must exist before the tuple because DokumentKsiegowy points at it, and the
            // tuple must exist before Dokument, whose DbTuple refers to it.
            Ewidencja = Add(new DokEwidencji());
            Attach(Ewidencja, "stary-ewidencja.pdf", "%PDF-1.4 stary");
            Krotka = Add(new DbTuple { Definicja = new DbTupleDefinition { Symbol = "ZDS" } });
            Krotka.Fields["RodzajUmowy"] = "Dzierżawa";
            Krotka.Fields["WydanieTermin"] = new Date(2026, 12, 15);
            Krotka.Fields["PowiazaneZUmowa"] = "UM/7/2026";
            Krotka.Fields["Adnotacje"] = (MemoText)"Dostawa do magazynu 2";
            Krotka.Fields["DokumentKsiegowy"] = Ewidencja;
            // Each relation carries a code and a quantity feature, here 2 and 1.
            Krotka.Relations.Add(Relation("Urządzenia", "KP-100", 2));
            Krotka.Relations.Add(Relation("Serwis", "SRV-1", 1));
            Attach(Krotka, "stary.pdf", "%PDF-1.4 stary");
            Dokument = Add(new BasicDocument { Number = "FV/12/2026", ForeignSign = "F-778/2026", BusinessEntity = new Kontrahent { Kod = "ABC" }, DbTuple = Krotka });
            Attach(Dokument, "faktura.pdf", "%PDF-1.4 faktura FV/12/2026");
            Attach(Dokument, "opis.txt", "Opis faktury");

            Workflow = Add(new WFWorkflow());
            // The previous argument chains Wprowadzenie to Rejestracja to Zadanie to Kierownik,
            // while Weryfikacja starts on its own with no predecessor, and all five use Krotka as
            // parent.
            Wprowadzenie = NewTask(Workflow, "Wprowadzenie", wprowadzenie, TaskProgress.Accepted, Jan, Krotka, null);
            Wprowadzenie.Description = "Faktura wprowadzona";
            Wprowadzenie.Features["DecyzjaOpis"] = "zgodna z zamówieniem";
            Wprowadzenie.LastChangeInfo.Operator = Jan;
            Rejestracja = NewTask(Workflow, "Rejestracja", rejestracja, TaskProgress.Accepted, null, Krotka, Wprowadzenie);
            Zadanie = NewTask(Workflow, "Akceptacja faktury", Akceptacja, TaskProgress.Active, Anna, Krotka, Rejestracja);
            Zadanie.Features["NumerPelny"] = "ZDS/2026/12/1";
            Zadanie.Features["Kontrahent"] = "ABC";
            Zadanie.Features["Przedstawiciel"] = "Piotr Zieliński";
            Zadanie.Features["WFDokPodstawowy"] = Dokument;
            Kierownik = NewTask(Workflow, "Akceptacja kierownika", Akceptacja, TaskProgress.Active, Jan, Krotka, Zadanie);
            // Overrides the false value NewTask seeds, making Kierownik the only task with
            // AutoAkceptacja true.
            Kierownik.Features["AutoAkceptacja"] = true;
            Weryfikacja = NewTask(Workflow, "Weryfikacja", wprowadzenie, TaskProgress.InProgress, Anna, Krotka, null);
            // Archiwum is marked closed and holds one accepted task whose reference is not kept.
            Archiwum = Add(new WFWorkflow { IsClosed = true });
            NewTask(Archiwum, "Akceptacja zaliczki", Akceptacja, TaskProgress.Accepted, Jan, Krotka, null);

            // The history row refers to Srodek, and the third workflow's tasks take Srodek as
            // parent, so that workflow hangs on the asset rather than the tuple.
            Srodek = Add(new SrodekTrwalyBase());
            HistoriaSrodka = Add(new SrodekTrwalyBaseHistoria { Srodek = Srodek });
            ProcesSrodka = Add(new WFWorkflow());
            NewTask(ProcesSrodka, "Zgłoszenie środka", wprowadzenie, TaskProgress.Accepted, Jan, Srodek, null);
            NewTask(ProcesSrodka, "Wycena środka", wprowadzenie, TaskProgress.InProgress, Jan, Srodek, null);
            ZadanieSrodka = NewTask(ProcesSrodka, "Przyjęcie środka", Akceptacja, TaskProgress.Active, Jan, Srodek, null);
        }

        /// <summary>
        /// Registers the row with the session and returns the same instance, so creation and
        /// registration fit in one expression.
        /// </summary>
        T Add<T>(T row) where T : Row
        {
            Session.AddRow(row);
            return row;
        }

        /// <summary>
        /// Every task gets the same fixed start date and time, plus "Decyzja" 0 and
        /// "AutoAkceptacja" false, which callers may overwrite afterwards.
        /// </summary>
        Task NewTask(WFWorkflow workflow, string name, TaskDefinition definition, TaskProgress progress, Operator op, Row parent, Task previous)
        {
            Task task = Add(new Task { Name = name, Definition = definition, Progress = progress, Operator = op, Parent = parent, WFPreviousTask = previous, WFWorkflow = workflow, StartDate = new Date(2026, 12, 10), StartTime = new TimeSpan(9, 30, 0) });
            task.Features["Decyzja"] = 0;
            task.Features["AutoAkceptacja"] = false;
            return task;
        }

        /// <summary>
        /// Appends to the source's own transition list. visibleWhen may be null, as in three of the
        /// four calls.
        /// </summary>
        static void Transition(TaskDefinition source, string name, TaskDefinition target, Func<Task, bool> visibleWhen, Func<Task, bool> realizedWhen)
        {
            source.WFTransitions.Add(new WFTransition { Source = source, Target = target, WFTransitionDefinition = new WFTransitionDefinition { Name = name }, VisibleWhen = visibleWhen, RealizedWhen = realizedWhen });
        }

        /// <summary>
        /// Each relation gets its own new definition that carries only a name.
        /// </summary>
        static DbTupleRel Relation(string name, string kod, int ilosc)
        {
            DbTupleRel relation = new DbTupleRel { Definicja = new DbTupleDefinition { Name = name } };
            relation.Features["KP_KOD"] = kod;
            relation.Features["Ilosc"] = ilosc;
            return relation;
        }

        /// <summary>
        /// The attachment is registered before its content is loaded, and the text is encoded as
        /// UTF-8, so "Opis faktury" becomes 12 bytes.
        /// </summary>
        Attachment Attach(GuidedRow parent, string name, string text)
        {
            Attachment attachment = Add(new Attachment(parent, AttachmentType.Data) { Name = name });
            attachment.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            return attachment;
        }
    }
}
