/*
 * Reports workflow status for any document: whether it has processes, whether any of them is
 * closed, the first open process, and that process's in-progress task. It also offers a menu
 * action that stores the closed-process flag in the "WFAkceptacja" feature. Each status property
 * builds a fresh ProcesDekretowkaExtender and reads its process list, so nothing is cached between
 * reads.
 */
using System;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Core.DbTuples;
using Soneta.Core.Ocr;

[assembly: Worker(typeof(wfExt.ProcesInfoWorker), typeof(Soneta.Core.IDokument))]

namespace wfExt
{
    class ProcesInfoWorker
    {
        [Context]
        public Context Context { get; set; }

        [Context]
        public Soneta.Core.IDokument Row { get; set; }

        public bool SaProcesy
        {
            get 
            {
                ProcesDekretowkaExtender val = new ProcesDekretowkaExtender();
                // Context has to be assigned first, because the Row setter uses it to build the
                // process list.
                val.Context = Context;
                val.Row = Row;
                return val.Procesy.Count > 0;
            }            
          
        }

        public bool SaZamknieteProcesy
        {
            get
            {
                ProcesDekretowkaExtender val = new ProcesDekretowkaExtender();
                val.Context = Context;
                val.Row = Row;
                foreach (var item in val.Procesy)
	            {
                    if (item.IsClosed)
                    {
                        return true;
                    }
	            }
                return false;
            }
        }

        public Soneta.Workflow.WFWorkflow AktualnyProces 
        {
            get
            {
                ProcesDekretowkaExtender val = new ProcesDekretowkaExtender();
                val.Context = Context;
                val.Row = Row;
                foreach (var item in val.Procesy)
                {
                    if (!item.IsClosed)
                    {
                        // Returns the first process in list order that is still open. Any later
                        // open processes are ignored.
                        return item;
                    }
                }
                return null;
            }  
        }

        public Task AktualneZadanie
        {
            get
            {
                // AktualnyProces is computed once for this check and again for the loop, so the
                // process list is built twice per read.
                if (AktualnyProces != null)
                {
                    foreach (Task task in AktualnyProces.Tasks)
                    {
                        // Returns the first in-progress task in the process's task order, or null
                        // if there is none.
                        if (task.Progress == TaskProgress.InProgress)
                        {
                           return task;
                        }
                    }
                }
                return null;
            }
        }

        [Action("Ustaw flagę WFAkceptacja",
            Target = ActionTarget.Menu)]
        public void UstawWFAkceptacja()
        {
            using (ITransaction tr = Row.Session.Logout(true))
            {
                Row.Features["WFAkceptacja"] = SaZamknieteProcesy;
                tr.CommitUI();
            }
        }
    }
}
