/*
 * Exposes a workflow decision panel for one task: the task comes from the context directly or, for
 * a fixed asset or its history record, as the asset's first active child task. The Decyzja feature
 * stores the decision as 1 for accept, 0 for none and -1 for reject. Buttons and styles are
 * derived from that value and from the outgoing transitions the workflow calculators report as
 * visible. Every write opens a transaction through Logout(true) and commits it with
 * GlobalTools.CommitInWorkflowWay. The constructor may also pre-set acceptance when the extension
 * config asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Types;
using Soneta.Tools;
using Soneta.Business.Db;
using System.Windows.Forms;
using System.Diagnostics;
using Soneta.Workflow;
using Soneta.Workflow.Config;
using Soneta.Workflow.Dms;
using Soneta.Workflow.Calculators;
using Soneta.Workflow.BusinessObjects;

namespace wfExt
{
    class ProcesDecyzjaExtender
    {
        /// <summary>
        /// Cached task; null until resolved in the constructor or lazily by the getter.
        /// </summary>
        private Task t = null;
        public Task Task
        {
            get
            {
                // Lazy fallback: if the constructor found no task, a later read retries the
                // context, so a task added to the context afterwards is still picked up.
                if ((t == null) && (Context.Contains(typeof(Task))))
                {
                    t = Context[typeof(Task)] as Task;
                }
                return t;
            }
            set { t = value; }
        }
        public Context Context { get; set; }

        /// <summary>
        /// Resolution order matters: a Task in the context wins over a fixed asset. If neither is
        /// present, Task stays null and every member below falls back to its null branch.
        /// </summary>
        public ProcesDecyzjaExtender(Context cx)
        {
            Context = cx;
            if (Context.Contains(typeof(Task)))
            {
                Task = Context[typeof(Task)] as Task;
            }
            else if (Context.Contains(typeof(Soneta.SrodkiTrwale.SrodekTrwalyBase)) || Context.Contains(typeof(Soneta.SrodkiTrwale.SrodekTrwalyBaseHistoria)))
            {
                // A history record is mapped to its owning asset through Srodek, so both context
                // kinds end up searching the same child tasks.
                Soneta.SrodkiTrwale.SrodekTrwalyBase st = null;
                if (Context.Contains(typeof(Soneta.SrodkiTrwale.SrodekTrwalyBase)))
                {
                    st = Context[typeof(Soneta.SrodkiTrwale.SrodekTrwalyBase)] as Soneta.SrodkiTrwale.SrodekTrwalyBase;
                }
                else if (Context.Contains(typeof(Soneta.SrodkiTrwale.SrodekTrwalyBaseHistoria)))
                {
                    Soneta.SrodkiTrwale.SrodekTrwalyBaseHistoria sth = Context[typeof(Soneta.SrodkiTrwale.SrodekTrwalyBaseHistoria)] as Soneta.SrodkiTrwale.SrodekTrwalyBaseHistoria;
                    st = sth.Srodek;
                }
                // Takes the first task under the asset whose IsActiveProgress is set and stops; if
                // none is active, Task stays null.
                foreach (Task t in BusinessModule.GetInstance(Context.Session).Tasks.WgParent[st])
                {
                    if (t.IsActiveProgress) { Task = t; break; }
                }
            }

            System.Diagnostics.Trace.WriteLine("Konstruktor " + Task, "DecyzjaExtender");
            // Stays false when reading the config throws, so a broken config disables automatic
            // acceptance instead of failing the constructor.
            bool autoDecyzja = false;
            try
            {
                CfgWFExtExtender cfe = new CfgWFExtExtender();
                cfe.Session = Context.Session;
                autoDecyzja = cfe.DomyslnaAkceptacja;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Wyjatek :   " + ex, "DecyzjaExtender");
            }

            // Pre-sets acceptance only when no decision exists yet (Decyzja 0), so an existing
            // reject (-1) is never overwritten on opening.
            if ((autoDecyzja) && (Task != null) && (Decyzja == 0))
            {
                // Any failure while writing the default decision is swallowed, leaving Decyzja at
                // 0.
                try
                {
                    System.Diagnostics.Trace.WriteLine("Ustawiam wartość na autodecyzję " + Task, "DecyzjaExtender");
                    using (ITransaction tr = Task.Session.Logout(true))
                    {
                        Task.Features["Decyzja"] = 1;
                        GlobalTools.CommitInWorkflowWay(tr);
                    }
                }
                catch (Exception) { }
            }
        }
        public bool IsVisible
        {
            get { return Task != null; }
        }

        public int Decyzja
        {
            // Returns 0 when there is no task, so callers cannot tell "no task" from "no
            // decision".
            get { if (Task != null) { return (int)Task.Features["Decyzja"]; } else return 0; }
        }
        public string DecyzjaOpis
        {
            get { return (string)Task.Features["DecyzjaOpis"]; }
        }
        /// <summary>
        /// All tasks of the task's workflow instance, or null when there is no task or workflow.
        /// </summary>
        public Soneta.Business.View TaskList
        {
            get
            {
                if ((Task != null) && (Task.WFWorkflow != null))
                {
                    return Task.WFWorkflow.Tasks;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Writes 1 to Decyzja in its own committed transaction; AkceptacjaClass then returns
        /// BoldFont.
        /// </summary>
        public void Akceptacja()
        {
            if (Task != null)
            {
                using (ITransaction tr = Task.Session.Logout(true))
                {
                    Task.Features["Decyzja"] = 1;
                    GlobalTools.CommitInWorkflowWay(tr);
                }
            }
        }
        /// <summary>
        /// Resets the decision to 0, the "no decision" value also used by the constructor's
        /// auto-accept check.
        /// </summary>
        public void Brak()
        {
            if (Task != null)
            {
                using (ITransaction tr = Task.Session.Logout(true))
                {
                    Task.Features["Decyzja"] = 0;
                    GlobalTools.CommitInWorkflowWay(tr);
                }
            }
        }
        /// <summary>
        /// Reads or writes the NastepnyOperator task feature; the setter commits immediately and
        /// does nothing without a task.
        /// </summary>
        public Soneta.Business.App.Operator NastepnyOperator
        {
            get
            {
                if (Task != null)
                {
                    return Task.Features["NastepnyOperator"] as Soneta.Business.App.Operator;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (Task != null)
                {
                    using (ITransaction tr = Task.Session.Logout(true))
                    {
                        Task.Features["NastepnyOperator"] = value;
                        GlobalTools.CommitInWorkflowWay(tr);
                    }
                }
            }
        }
        /// <summary>
        /// Offers only operators whose Locked field is false, as the list of choices for
        /// NastepnyOperator.
        /// </summary>
        public Object GetListNastepnyOperator()
        {
            Soneta.Business.Db.BusinessModule bm = Soneta.Business.Db.BusinessModule.GetInstance(Context.Session);
            Soneta.Business.View operatory = bm.Operators.CreateView();
            operatory.RowCondition &= new FieldCondition.Equal("Locked", false);
            return operatory;
        }
        public bool IsVisibleDecyzja
        {
            get
            {
                // True if an accept-type or reject-type transition is available; a transition
                // named with "decyzja" satisfies both.
                return IsVisibleAkceptacja || IsVisibleOdrzucenie;

            }
        }
        public bool IsVisibleAkceptacja
        {
            get
            {
                // Case-insensitive name match on the available transitions; for example,
                // "Akceptacja kierownika" shows the accept button.
                foreach (WFTransition t in GetListDostepneTranzycje)
                {
                    String tn = t.WFTransitionDefinition.Name;
                    if (tn.ToLower().Contains("decyzja") || tn.ToLower().Contains("akceptacja"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool IsVisibleOdrzucenie
        {
            get
            {
                foreach (WFTransition t in GetListDostepneTranzycje)
                {
                    String tn = t.WFTransitionDefinition.Name;
                    if (tn.ToLower().Contains("decyzja") || tn.ToLower().Contains("odrzucenie"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsVisibleBrak
        {
            get
            {
                // Shown unless the config's UkryjPrzyciskBrak is true; if reading the config
                // throws, the button is hidden.
                System.Diagnostics.Trace.WriteLine("IsVisibleBrak ", "DecyzjaExtender");
                try
                {
                    CfgWFExtExtender cfe = new CfgWFExtExtender();
                    cfe.Session = Context.Session;
                    System.Diagnostics.Trace.WriteLine("cfe.PokazujPrzyciskBrak  " + cfe.UkryjPrzyciskBrak.ToString(), "DecyzjaExtender");
                    return !cfe.UkryjPrzyciskBrak;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Wyjatek :   " + ex, "DecyzjaExtender");
                }
                return false;
            }
        }
        public bool IsVisiblePrzekaz
        {
            get
            {
                foreach (WFTransition t in GetListDostepneTranzycje)
                {
                    String tn = t.WFTransitionDefinition.Name;
                    // Only "przekazanie" is lowered before matching; "wskazaniem" is matched as
                    // written.
                    if (tn.Contains("wskazaniem") || tn.ToLower().Contains("przekazanie"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsVisibleWyborDecyzji
        {
            get
            {
                foreach (WFTransition t in GetListDostepneTranzycje)
                {
                    String tn = t.WFTransitionDefinition.Name;
                    // Exact, case-sensitive comparison with the whole transition name.
                    if (tn == "Wybór operatora")
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Reads or replaces the task's chosen transition, committing the change in its own
        /// transaction.
        /// </summary>
        public Soneta.Business.IWFTransition WybranaOpcja
        {
            get
            {
                if (Task != null)
                {
                    return Task.WFTransition;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (Task != null)
                {
                    using (ITransaction tr = Task.Session.Logout(true))
                    {
                        Task.WFTransition = value;
                        GlobalTools.CommitInWorkflowWay(tr);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the target step names of outgoing transitions whose calculator reports IsRealized.
        /// For example, two realized transitions to "X" and "Y" give "X, Y", and none gives
        /// "&lt;brak&gt;".
        /// </summary>
        public String NastępnyKrok
        {
            get
            {
                String ret = "";
                // If anything throws, including a null Task, the names collected so far are
                // returned, possibly an empty string.
                try
                {
                    foreach (WFTransition t in Task.Definition.WFTransitions)
                    {
                        // Only transitions leaving the task's own definition count; others in the
                        // same workflow definition are skipped.
                        if (t.Source == Task.Definition)
                        {
                            if (t.GetWFTransitionCalculator(Context).IsRealized(Task))
                            {
                                if (ret != "")
                                {
                                    ret += ", ";
                                }
                                ret += t.Target.Name;
                            }
                        }
                    }
                    if (ret == "")
                    { ret = "<brak>"; }
                }
                catch
                {
                }
                return ret;
            }
        }
        /// <summary>
        /// Outgoing transitions of the current step that the calculator marks visible for this
        /// task. The list is rebuilt on every read and is empty without a task; each IsVisible*
        /// button check depends on it.
        /// </summary>
        public List<WFTransition> GetListDostepneTranzycje
        {
            get
            {
                List<WFTransition> ret = new List<WFTransition>();

                if (Task != null)
                {
                    foreach (WFTransition t in Task.Definition.WFTransitions)
                    {
                        if ((t.Source == Task.Definition) && (t.GetWFTransitionCalculator(Context).IsVisible(Task)))
                        {
                            ret.Add(t);
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the style name for the accept label: BoldFont when Decyzja is 1, otherwise
        /// CenterLabel. OdrzucenieClass does the same for -1.
        /// </summary>
        public String AkceptacjaClass
        {
            get
            {
                if (Decyzja == 1)
                {
                    return "BoldFont";
                }
                else
                {
                    return "CenterLabel";
                }
            }
        }
        public String OdrzucenieClass
        {
            get
            {
                if (Decyzja == -1)
                {
                    return "BoldFont";
                }
                else
                {
                    return "CenterLabel";
                }
            }
        }

        /// <summary>
        /// Writes -1 to Decyzja in its own transaction, the value OdrzucenieClass highlights.
        /// </summary>
        public void Odrzucenie()
        {
            if (Task != null)
            {
                using (ITransaction tr = Task.Session.Logout(true))
                {
                    Task.Features["Decyzja"] = -1;
                    GlobalTools.CommitInWorkflowWay(tr);
                }
            }
        }

        public Soneta.Business.MemoText Description
        {
            get
            {
                if (Task != null)
                {
                    return Task.Description;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (Task != null)
                {
                    using (ITransaction tr = Task.Session.Logout(true))
                    {
                        // SetEdit is called before assigning Description so the task row is
                        // editable inside the transaction.
                        Task.SetEdit();
                        Task.Description = value;
                        GlobalTools.CommitInWorkflowWay(tr);
                    }
                }
            }
        }
        /// <summary>
        /// Walks back through WFPreviousTask, skipping tasks whose definition item text contains
        /// "akcja" (any case). For example, a chain of manual A, then akcja B, then the current
        /// task yields A. The result is null when the chain runs out.
        /// </summary>
        public Task PreviousManualTask
        {
            get
            {
                if (Task != null)
                {
                    Task t = Task.WFPreviousTask;

                    while ((t != null) && (t.Definition.WFDefItem.ToString().ToLower().Contains("akcja")))
                    {
                        t = t.WFPreviousTask;
                    }
                    return t;
                }
                else
                    return null;
            }
        }

        public Soneta.Business.MemoText PrevDescription
        {
            get
            {
                // PreviousManualTask is recomputed on every access, so this walks the chain twice.
                if (PreviousManualTask != null)
                {
                    return PreviousManualTask.Description;
                }
                else
                {
                    return null;
                }
            }
        }

        public string PrevHeader
        {
            get
            {
                if (PreviousManualTask != null)
                {
                    // Produces "Poprzedni komentarz : [<DecyzjaOpis>]" followed directly by the
                    // operator of the last change, with no separator.
                    return "Poprzedni komentarz : [" + PreviousManualTask.Features["DecyzjaOpis"] + "]" + PreviousManualTask.LastChangeInfo.Operator;
                }
                else return "";
            }
        }
        public bool PrevVisible
        {
            get { return PreviousManualTask != null; }
        }
    }
}
