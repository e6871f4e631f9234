/*
 * Menu action on a task that copies the wizard definition from the task's definition onto the
 * task, in one committed transaction. The action is shown only when the definition has a wizard.
 * UstawKreator checks the same condition again before writing and does nothing when it fails.
 */
using System;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Workflow;
using Soneta.Workflow.Dms;

[assembly: Worker(typeof(wfExt.TaskWorker), typeof(Task))]

namespace wfExt
{
    class TaskWorker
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

        [Action("Ustaw Kreator", Target = ActionTarget.Menu)]
        public void UstawKreator() 
        {
            if (Task.Definition.WizardDefinition != null) 
            {
                using (ITransaction tr = Task.Session.Logout(true)) 
                {
                    Task.WizardDefinition = Task.Definition.WizardDefinition;
                    tr.CommitUI();
                }
            }
        }

        public bool IsVisibleUstawKreator(Task t)
        {
            return t.Definition.WizardDefinition != null;
        }
    }
}
