/*
 * Walks the add-on through a console demo on in-memory sample rows. Host.Load takes in the
 * assembly's worker registrations. Each section then either builds an extender with
 * Host.CreateExtender from a context for a sample row, or runs a menu action with Host.RunAction,
 * and prints what it reads back as "label: value" lines. Every section works on the one Sample and
 * its Session, so later sections see the rows, features and settings that earlier ones changed.
 * Sent mail is found by comparing the pickup folder's file list with a snapshot that is carried
 * from one e-mail section to the next.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Workflow;
using Soneta.Workflow.Dms;

namespace wfExt.Example
{
    /// <summary>Does the host's part: loads the add-on, then runs each action and extender on the sample data and prints what comes back.</summary>
    static class Program
    {
        static void Main()
        {
            // This must come first. RunAction only searches the workers that Load took in, so
            // without it every action call below throws InvalidOperationException.
            Host.Load(typeof(CfgWFExtExtender).Assembly);
            Sample s = new Sample();
            // This is the baseline for ShowMail. When the folder does not exist yet, the baseline
            // is empty, so every file found later counts as new.
            string[] mailBefore = Directory.Exists(MailHelper.PickupDirectory) ? Directory.GetFiles(MailHelper.PickupDirectory) : new string[0];

            Section("Decyzja na zadaniu");
            // ContextFor puts the task and a one-element selection holding the task into the
            // context. Create then passes that context to a Context constructor, or fills
            // [Context] properties from it.
            ProcesDecyzjaExtender d = Host.CreateExtender<ProcesDecyzjaExtender>(Host.ContextFor(s.Zadanie));
            Show("IsVisible, Decyzja, IsVisibleBrak", d.IsVisible + ", " + d.Decyzja + ", " + d.IsVisibleBrak);
            d.Akceptacja();
            Show("po Akceptacja(): Decyzja, AkceptacjaClass, OdrzucenieClass", d.Decyzja + ", " + d.AkceptacjaClass + ", " + d.OdrzucenieClass);
            d.Odrzucenie();
            Show("po Odrzucenie(): Decyzja, AkceptacjaClass, OdrzucenieClass", d.Decyzja + ", " + d.AkceptacjaClass + ", " + d.OdrzucenieClass);
            d.Brak();
            d.Description = "Sprawdzone, bez uwag";
            Show("po Brak(): Decyzja; Description", d.Decyzja + "; " + d.Description);
            // This extender is built around the document rather than the task, to show IsVisible
            // when the context holds a different row.
            Show("bez zadania w kontekście: IsVisible", Host.CreateExtender<ProcesDecyzjaExtender>(Host.ContextFor(s.Dokument)).IsVisible);

            Section("Kierowanie zadania");
            Show("IsVisible Akceptacja/Odrzucenie/Decyzja/Przekaz/WyborDecyzji", d.IsVisibleAkceptacja + "/" + d.IsVisibleOdrzucenie + "/" + d.IsVisibleDecyzja + "/" + d.IsVisiblePrzekaz + "/" + d.IsVisibleWyborDecyzji);
            Show("GetListNastepnyOperator", Names(d.GetListNastepnyOperator() as IEnumerable));
            Show("NastępnyKrok", d.NastępnyKrok);
            d.NastepnyOperator = s.Jan;
            // This takes the entry at index 2, so the sample must offer at least three options;
            // with fewer, the indexer throws. The cast on the next line also needs the chosen
            // option to be a WFTransition.
            d.WybranaOpcja = d.GetListDostepneTranzycje[2];
            Show("NastepnyOperator; WybranaOpcja; NastępnyKrok", d.NastepnyOperator + "; " + ((WFTransition)d.WybranaOpcja).WFTransitionDefinition.Name + "; " + d.NastępnyKrok);
            d.Akceptacja();
            Show("po Akceptacja(): NastępnyKrok", d.NastępnyKrok);

            Section("Kontekst procesu");
            Show("TaskList", Names(d.TaskList));
            Show("PreviousManualTask; PrevDescription", d.PreviousManualTask.Name + "; " + d.PrevDescription);
            Show("PrevHeader; PrevVisible", d.PrevHeader + "; " + d.PrevVisible);
            Show("ze środka trwałego: zadanie", Host.CreateExtender<ProcesDecyzjaExtender>(Host.ContextFor(s.Srodek)).Task.Name);
            Show("z historii środka: zadanie", Host.CreateExtender<ProcesDecyzjaExtender>(Host.ContextFor(s.HistoriaSrodka)).Task.Name);

            Section("Ustawienia");
            // Context.Empty carries a null Session. Cloning it with the sample's session gives a
            // context that has a session and holds no rows.
            CfgWFExtExtender cfg = Host.CreateExtender<CfgWFExtExtender>(Context.Empty.Clone(s.Session));
            Show("DomyslnaAkceptacja, UkryjPrzyciskBrak (nieustawione)", cfg.DomyslnaAkceptacja + ", " + cfg.UkryjPrzyciskBrak);
            cfg.DomyslnaAkceptacja = true;
            cfg.UkryjPrzyciskBrak = true;
            // A fresh instance reads the values again, to show that what the first one wrote
            // outlives that instance.
            cfg = Host.CreateExtender<CfgWFExtExtender>(Context.Empty.Clone(s.Session));
            Show("odczytane nowym: DomyslnaAkceptacja, UkryjPrzyciskBrak", cfg.DomyslnaAkceptacja + ", " + cfg.UkryjPrzyciskBrak);
            d.Brak();
            // The extender is recreated for the same task, so Decyzja and IsVisibleBrak are read
            // as a newly opened form would see them after the settings changed.
            d = Host.CreateExtender<ProcesDecyzjaExtender>(Host.ContextFor(s.Zadanie));
            Show("nowo otwarte zadanie: Decyzja, IsVisibleBrak", d.Decyzja + ", " + d.IsVisibleBrak);

            Section("Automatyczna akceptacja");
            AutomatycznaAkceptacja.AkceptujZadaniaAuto(s.Session);
            // Only tasks still Active are printed. A Decyzja feature that was never set reads as
            // null and prints as nothing.
            foreach (Task t in BusinessModule.GetInstance(s.Session).Tasks)
                if (t.Progress == TaskProgress.Active)
                    Show(t.Name, "Decyzja " + t.Features["Decyzja"] + ", " + t.Description);

            Section("Powiadomienia o zadaniach");
            // RunAction matches the caption with ==, so this string must equal the action's
            // caption character for character.
            Host.RunAction(s.Zadanie, "Narzędzia/Wyslij powiadmonienia");
            foreach (WiadomoscEmail e in CRMModule.GetInstance(s.Session).WiadomosciEmail)
                Show(e.Temat, e.Od + " -> " + e.Do + ", " + e.Tresc.Split(new[] { "<tr>" }, StringSplitOptions.None).Length + " wierszy tabeli");
            // The returned list becomes the new baseline, so the next section reports only the
            // files it produced itself.
            mailBefore = ShowMail(mailBefore);

            Section("E-mail zadania");
            Host.RunAction(s.Zadanie, "Wyślij email");
            Show("PowiadomienieEmail", s.Zadanie.Features["PowiadomienieEmail"]);
            mailBefore = ShowMail(mailBefore);

            Section("Ustaw Kreator");
            Host.RunAction(s.Zadanie, "Ustaw Kreator");
            Show("WizardDefinition", s.Zadanie.WizardDefinition);
            // The exception shown may come from the action itself. It may also come from
            // RunAction, which throws when no registered worker has the caption or its IsVisible
            // method refuses the row.
            try { Host.RunAction(s.Wprowadzenie, "Ustaw Kreator"); }
            catch (InvalidOperationException ex) { Show("bez kreatora w definicji", ex.Message); }

            Section("Zamknij Proces");
            Host.RunAction(s.ProcesSrodka, "Zamknij Proces");
            // Every task of the process is listed with its progress, not only the active ones.
            foreach (Task t in s.ProcesSrodka.Tasks)
                Show(t.Name, t.Progress);
            Show("IsClosed", s.ProcesSrodka.IsClosed);

            Section("Podmien Załączniki");
            Host.RunAction(s.Dokument, "Podmien Załączniki");
            // These lines show each row's attachments as name and byte length, after the action
            // ran on the document.
            Show("dokument", Attachments(s.Dokument));
            Show("krotka", Attachments(s.Krotka));
            Show("dokument ewidencji", Attachments(s.Ewidencja));

            Section("Stworz BasicDoc");
            // First throws if the document has no attachment named faktura.pdf at this point.
            Attachment faktura = s.Dokument.Attachments.Cast<Attachment>().First(a => a.Name == "faktura.pdf");
            // RunAction returns whatever the action method returns, here cast to BasicDocument.
            BasicDocument ocr = (BasicDocument)Host.RunAction(faktura, "Stworz BasicDoc");
            Show("nowy dokument #" + ocr.ID, Attachments(ocr));

            Section("Podgląd załączników");
            Context cx = Host.ContextFor(s.Dokument);
            PodgladZalacznikowExtender p = Host.CreateExtender<PodgladZalacznikowExtender>(cx);
            Show("GetListZalacznikName; ZalacznikName", string.Join(", ", p.GetListZalacznikName()) + "; " + p.ZalacznikName);
            p.ZalacznikName = "opis.txt";
            Show("po wyborze opis.txt: AttachmentData2", p.AttachmentData2.Name + ", " + new StreamReader(p.AttachmentData2.Open()).ReadToEnd());
            Show("IsForms; GetSource", p.IsForms + "; " + ((Soneta.Business.UI.UserControlElement)p.GetSource()).TypeName);
            // BusApplication.Instance is one shared object, so the flag is set for a single read
            // and put back to false before the following lines.
            BusApplication.Instance.Is365 = true;
            Show("Is365; GetSource", p.Is365 + "; " + ((Soneta.Business.UI.UserControlElement)p.GetSource()).TypeName);
            BusApplication.Instance.Is365 = false;
            p.Plik = Path.Combine(Path.GetTempPath(), "umowa.txt");
            // The file is written only after Plik is set, and before DodajZalacznik reads it. The
            // second path is never created, so the next call meets a missing file.
            File.WriteAllText(p.Plik, "Umowa dzierżawy");
            p.DodajZalacznik();
            p.Plik = Path.Combine(Path.GetTempPath(), "brak-pliku.pdf");
            p.DodajZalacznik();
            Show("po DodajZalacznik (umowa.txt, brak-pliku.pdf)", string.Join(", ", p.GetListZalacznikName()));
            // Set replaces an earlier value of the same type in cx, the context p was created
            // from. The focused row is then faktura for the properties read on the next line.
            cx.Set(new NavigatorContext { FocusedRow = faktura });
            Show("BiezacyZalcznik; AttachmentData; PobierzZalacznik", p.BiezacyZalcznik + "; " + p.AttachmentData.Name + "; " + p.PobierzZalacznik().Name);
            p.Odswiez();

            Section("Procesy dokumentu");
            ProcesDekretowkaExtender pd = Host.CreateExtender<ProcesDekretowkaExtender>(Host.ContextFor(s.Krotka));
            // Each process shows its ID, with a marker when it is closed.
            Show("Procesy", string.Join(", ", pd.Procesy.Select(w => "#" + w.ID + (w.IsClosed ? " (zamknięty)" : ""))));
            Show("Proces; TaskList", "#" + pd.Proces.ID + "; " + Names(pd.TaskList));

            Section("Informacja o procesie");
            ProcesInfoWorker info = Host.CreateExtender<ProcesInfoWorker>(Host.ContextFor(s.Krotka));
            Show("SaProcesy, SaZamknieteProcesy", info.SaProcesy + ", " + info.SaZamknieteProcesy);
            Show("AktualnyProces; AktualneZadanie", "#" + info.AktualnyProces.ID + "; " + info.AktualneZadanie.Name);
            Host.RunAction(s.Krotka, "Ustaw flagę WFAkceptacja");
            Show("cecha WFAkceptacja", s.Krotka.Features["WFAkceptacja"]);
        }

        static void Section(string title) { Console.WriteLine(); Console.WriteLine(title); }
        static void Show(string label, object value) { Console.WriteLine("   " + label + ": " + value); }
        /// <summary>
        /// Tasks print their Name. Any other row prints through ToString, which for an Operator
        /// gives its Name.
        /// </summary>
        static string Names(IEnumerable rows) { return string.Join(", ", rows.Cast<object>().Select(r => r is Task ? ((Task)r).Name : r.ToString())); }
        /// <summary>
        /// The size is the length of the stream SaveToStream returns for each attachment.
        /// </summary>
        static string Attachments(Row row) { return string.Join(", ", row.Attachments.Cast<Attachment>().Select(a => a.Name + " (" + a.SaveToStream().Length + " B)")); }

        /// <summary>
        /// Prints each file present now but absent from before, with its first "To:" header line or
        /// nothing when there is none. Returns the current list as the next baseline.
        /// </summary>
        static string[] ShowMail(string[] before)
        {
            // GetFiles throws DirectoryNotFoundException when the pickup folder was never created.
            string[] now = Directory.GetFiles(MailHelper.PickupDirectory);
            foreach (string file in now.Except(before))
                Show("plik", file + " " + File.ReadLines(file).FirstOrDefault(l => l.StartsWith("To:")));
            return now;
        }
    }
}
