/*
 * Toolbar action on a workflow process that closes it. Every task still Accepted or InProgress is
 * set to Canceled, and then the process is marked closed. Tasks in any other state keep that
 * state.
 */
using System;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Workflow;
using Soneta.CRM;

using Soneta.Business.Db;
using Soneta.Workflow.Dms;

[assembly: Worker(typeof(wfExt.FunkcjaZamknijProces), typeof(WFWorkflow))]

namespace wfExt
{
    class FunkcjaZamknijProces
    {
        [Context]
        public WFWorkflow Proces { get; set; }

        [Context]
        public Context Context { get; set; }

        [Action("Zamknij Proces",            
            Target = ActionTarget.Toolbar)]
        public void ZamknijProces()
        {
            // The task changes and the IsClosed flag are committed together in one transaction.
            using (ITransaction tr = Proces.Session.Logout(true))
            {
                foreach (Task task in Proces.Tasks)
                {
                    if((task.Progress == TaskProgress.Accepted || task.Progress == TaskProgress.InProgress))
                      task.Progress = TaskProgress.Canceled;
                }
                Proces.IsClosed = true;
                tr.CommitUI();
            }            
        }        
    }    
}
