/*
 * Collects the workflow processes tied to the current document or task, so one can be chosen and
 * its tasks listed. Assigning Row from the context triggers prepareProc and then selects the first
 * process found. Procesy, Proces and TaskList are therefore only filled after Row is set, and
 * Context must be set before Row. With a Task in the context, the list holds just that task's
 * process. Otherwise it gathers the distinct processes of all tasks whose parent is one of the
 * rows in the context's GuidedRow array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using Soneta.Config;
using Soneta.Workflow;
using Soneta.CRM;

using Soneta.Business.Db;
using Soneta.Workflow.Dms;

namespace wfExt
{
    class ProcesDekretowkaExtender
    {

        private List<WFWorkflow> proc = new List<WFWorkflow>();
        private Soneta.Core.IDokument row;

        public void prepareProc() 
        {
            List<WFWorkflow> al = new List<WFWorkflow>();
            // A Task in the context takes priority over any selected rows.
            if (Context.Contains(typeof(Task)))
            {

                Task t = (Task)Context[typeof(Task)];
                WFWorkflow prc = t.WFWorkflow;
                System.Diagnostics.Trace.WriteLine("dodaje proces " + prc, "dekretówka");
                if (prc != null && !al.Contains(prc)) { al.Add(prc); System.Diagnostics.Trace.WriteLine("dodany " + prc, "dekretówka"); }
                proc = al;
            }
            else
            {
                if (Row != null)
                {
                    System.Diagnostics.Trace.WriteLine("tworzę liste procesów: " + Row, "dekretówka");
                    BusinessModule m = BusinessModule.GetInstance(Context.Session);
                    // The processes come from the selected rows in the context, so several
                    // documents can contribute. Row itself is only checked for null.
                    GuidedRow[] rows = (GuidedRow[])Context[typeof(GuidedRow[])];
                    foreach (GuidedRow wiersz in rows)
                    {
                        foreach (Task t in m.Tasks.WgParent[wiersz]) 
                        {
                            System.Diagnostics.Trace.WriteLine("sprawdzam zadanie: " + t.Name + " ma proces " + (t.WFWorkflow != null).ToString(),  "dekretówka");
                            // A failure while reading one task's process is logged and skipped, so
                            // the remaining tasks are still scanned.
                            try
                            {
                                WFWorkflow prc = t.WFWorkflow;
                                System.Diagnostics.Trace.WriteLine("dodaje proces " + prc, "dekretówka");
                                // Contains keeps each process only once, even when several tasks
                                // or rows share it.
                                if (prc != null && !al.Contains(prc)) { al.Add(prc); System.Diagnostics.Trace.WriteLine("dodany " + prc, "dekretówka"); }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine("bład przy tworzeniu listy procesów: " + ex, "dekretówka");
                            }
                        }
                    }
                }
                System.Diagnostics.Trace.WriteLine("tablica al zawiera: " + al.Count, "dekretówka");
                proc = al;
            }

        }

        public List<Soneta.Workflow.WFWorkflow> Procesy 
        {
            get
            {
                return proc;
            }            
        }

        public Soneta.Workflow.WFWorkflow Proces { get; set; }
        public object GetListProces() { return Procesy; }

        [Context]
        public Context Context { get; set; }

        [Context]
        public Soneta.Core.IDokument Row
        {
            get { return row; }
            set
            {
                // value must not be null, because its type is read for the trace before any check.
                System.Diagnostics.Trace.WriteLine("próba ustawienia z kontekstu: " + value.GetType().ToString() + " value :" + value, "dekretówka");
                if (value is Soneta.Handel.DokumentHandlowy || value is Soneta.Core.DokEwidencji
                || value is Soneta.Workflow.Dms.BasicDocument || value is Soneta.Core.DbTuples.DbTuple
                    || value is Soneta.Zadania.Zadanie)
                {
                    // The list is rebuilt only for the first accepted value, or when a
                    // DokumentHandlowy is replaced by a Zadanie. Any other later value is ignored.
                    // Example: DokEwidencji followed by BasicDocument keeps the first list, while
                    // DokumentHandlowy followed by Zadanie rebuilds it.
                    bool c = (row != value) && ((row == null) ||
                        ((row is Soneta.Handel.DokumentHandlowy) && (value is Soneta.Zadania.Zadanie)));
                    if (c)
                    {
                        System.Diagnostics.Trace.WriteLine("ustawiam: " + value.GetType().ToString() + " value :" + value, "dekretówka");
                        this.row = value;
                        this.prepareProc();
                        List<WFWorkflow> lvp = Procesy;

                        if (lvp != null && lvp.Count > 0)
                        {
                            // Proces is overwritten only when the new list is non-empty, so an
                            // empty result keeps any earlier choice.
                            Proces = lvp[0];
                        }
                    }
                }             
                
            }
        }

        public bool IsVisible { get { return true; } }

        public View TaskList
        {
            get 
            {
                // Returns null when no process is selected.
                if (Proces != null)
                {
                    return Proces.Tasks;
                }
                return null;
            }
        }
    }
}
