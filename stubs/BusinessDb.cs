// A plain stand-in for the enova365 host, not the product: Soneta.Business.Db, .App and .UI as wfExt
// calls them, written from its callers.
using System;
using System.IO;
using System.Linq;
using Soneta.Business.App;
using Soneta.Types;
using Soneta.Workflow;
using Soneta.Workflow.Config;

namespace Soneta.Business.Db
{
    public enum TaskProgress { Active, Accepted, InProgress, Canceled }
    public enum AttachmentType { Data }

    public class BusinessModule
    {
        BusinessModule(Session session)
        {
            Tasks = new TaskTable(session);
            Operators = new Table<Operator>(session);
            Attachments = new Table<Attachment>(session);
        }

        public static BusinessModule GetInstance(Session session) { return new BusinessModule(session); }
        public TaskTable Tasks { get; }
        public Table<Operator> Operators { get; }
        public Table<Attachment> Attachments { get; }
    }

    public class TaskTable : Table<Task>
    {
        internal TaskTable(Session session) : base(session)
        {
            WgOperator = new Index<Operator, View>(o => Filter<Task>(t => t.Operator == o));
            WgParent = new Index<Row, View>(p => Filter<Task>(t => t.Parent == p));
        }

        public Index<Operator, View> WgOperator { get; }
        public Index<Row, View> WgParent { get; }
    }

    public class Task : GuidedRow
    {
        public string Name { get; set; }
        public TaskProgress Progress { get; set; }
        public bool IsActiveProgress { get { return Progress == TaskProgress.Active; } }
        public MemoText Description { get; set; }
        public Date StartDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public Operator Operator { get; set; }
        public Row Parent { get; set; }
        public TaskDefinition Definition { get; set; }
        public WFWorkflow WFWorkflow { get; set; }
        public Task WFPreviousTask { get; set; }
        public IWFTransition WFTransition { get; set; }
        public string WizardDefinition { get; set; }
        public ChangeInfo LastChangeInfo { get; } = new ChangeInfo();
    }

    public class ChangeInfo
    {
        public Operator Operator { get; set; }
    }

    public class Attachment : GuidedRow
    {
        byte[] data = new byte[0];

        public Attachment(GuidedRow parent, AttachmentType type) { Parent = parent; }
        public GuidedRow Parent { get; }
        public string Name { get; set; }
        public string Extension { get { return Path.GetExtension(Name).TrimStart('.'); } }
        public NamedStream DataStream { get { return new NamedStream(Name, SaveToStream); } }

        public Stream SaveToStream() { return new MemoryStream(data, false); }

        public void LoadFromStream(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            data = copy.ToArray();
            SetEdit();
        }
    }
}

namespace Soneta.Business.App
{
    public class Operator : GuidedRow
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public bool Locked { get; set; }
        public override string ToString() { return Name; }
    }

    public class BusApplication
    {
        public static BusApplication Instance { get; } = new BusApplication();

        /// <summary>A setting: false (enova365 Forms) unless set.</summary>
        public bool Is365 { get; set; }
    }
}

namespace Soneta.Business.UI
{
    public class UIElement
    {
        public string Width { get; set; }
        public string Height { get; set; }
    }

    public class UserControlElement : UIElement
    {
        public string EditValue { get; set; }
        public string TypeName { get; set; }
    }

    public class FileDialogInfo
    {
        public string Title { get; set; }
    }
}
