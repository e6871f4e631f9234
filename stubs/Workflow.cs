// A plain stand-in for the enova365 host, not the product: the workflow (Soneta.Workflow and the
// namespaces beside it) and Soneta.Tools as wfExt calls them, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Core.DbTuples;
using Soneta.Workflow.BusinessObjects;
using Soneta.Workflow.Calculators;
using Soneta.Workflow.Config;

namespace Soneta.Workflow
{
    public class WFWorkflow : GuidedRow
    {
        public View Tasks { get { return new View(() => Session.Rows.OfType<Task>().Where(t => t.WFWorkflow == this)); } }
        public bool IsClosed { get; set; }
    }

    public class WFTransition : GuidedRow, IWFTransition
    {
        public TaskDefinition Source { get; set; }
        public TaskDefinition Target { get; set; }
        public WFTransitionDefinition WFTransitionDefinition { get; set; }

        /// <summary>Conditions that the data gives; none given reads true.</summary>
        public Func<Task, bool> VisibleWhen { get; set; }
        public Func<Task, bool> RealizedWhen { get; set; }

        public WFTransitionCalculator GetWFTransitionCalculator(Context cx) { return new WFTransitionCalculator(this); }
    }
}

namespace Soneta.Workflow.Config
{
    public class TaskDefinition : GuidedRow
    {
        public string Name { get; set; }
        public List<WFTransition> WFTransitions { get; } = new List<WFTransition>();
        public string WizardDefinition { get; set; }
        public WFDefItem WFDefItem { get; set; }
    }

    public class WFTransitionDefinition
    {
        public string Name { get; set; }
    }
}

namespace Soneta.Workflow.Calculators
{
    public class WFTransitionCalculator
    {
        readonly WFTransition transition;

        internal WFTransitionCalculator(WFTransition transition) { this.transition = transition; }
        public bool IsVisible(Task task) { return transition.VisibleWhen == null || transition.VisibleWhen(task); }
        public bool IsRealized(Task task) { return transition.RealizedWhen == null || transition.RealizedWhen(task); }
    }
}

namespace Soneta.Workflow.BusinessObjects
{
    /// <summary>The kind of a definition's item in the workflow's scheme, such as "zadanie" or "akcja".</summary>
    public class WFDefItem
    {
        readonly string kind;

        public WFDefItem(string kind) { this.kind = kind; }
        public override string ToString() { return kind; }
    }
}

namespace Soneta.Workflow.Dms
{
    public class BasicDocument : GuidedRow, IDokument
    {
        public string Number { get; set; }
        public Kontrahent BusinessEntity { get; set; }
        public string ForeignSign { get; set; }
        public DbTuple DbTuple { get; set; }
    }
}

namespace Soneta.Tools
{
    public static class GlobalTools
    {
        public static void CommitInWorkflowWay(ITransaction tr) { tr.CommitUI(); }
    }
}
