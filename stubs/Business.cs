// A plain stand-in for the enova365 host, not the product: the parts of Soneta.Business that wfExt
// calls, written from its callers. Rows live in memory, in their Session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Soneta.Business
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute { }

    [Flags]
    public enum ActionTarget { Menu = 1, Toolbar = 2, ToolbarWithText = 4 }
    public enum ActionMode { SingleSession, Progress }
    public enum ActionIcon { BookOpen }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string caption) { Caption = caption; }
        public string Caption { get; }
        public ActionTarget Target { get; set; }
        public ActionMode Mode { get; set; }
        public ActionIcon Icon { get; set; }
    }

    /// <summary>Registers a worker of the add-on for the rows of a type (its base types and interfaces count too).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class WorkerAttribute : Attribute
    {
        public WorkerAttribute(Type workerType, Type dataType) { WorkerType = workerType; DataType = dataType; }
        public Type WorkerType { get; }
        public Type DataType { get; }
    }

    public interface ITransaction : IDisposable
    {
        void CommitUI();
    }

    public class Session
    {
        internal readonly List<Row> Rows = new List<Row>();
        int lastId;

        public void AddRow(Row row)
        {
            row.Session = this;
            row.ID = ++lastId;
            Rows.Add(row);
        }

        /// <summary>Changes apply at once, so the transaction has nothing to keep.</summary>
        public ITransaction Logout(bool editMode) { return new Transaction(); }

        /// <summary>A UI refresh in the host: nothing to do here.</summary>
        public void InvokeChanged() { }

        class Transaction : ITransaction
        {
            public void CommitUI() { }
            public void Dispose() { }
        }
    }

    public class Context
    {
        readonly List<object> values = new List<object>();

        Context(Session session) { Session = session; }
        public static Context Empty { get; } = new Context(null);
        public Session Session { get; }

        public bool Contains(Type type) { return this[type] != null; }
        public object this[Type type] { get { return values.FirstOrDefault(type.IsInstanceOfType); } }

        public Context Clone(Session session)
        {
            Context cx = new Context(session);
            cx.values.AddRange(values);
            return cx;
        }

        public void Set(object value)
        {
            values.RemoveAll(v => v.GetType() == value.GetType());
            values.Add(value);
        }
    }

    public class FeatureCollection
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name]
        {
            get { values.TryGetValue(name, out object value); return value; }
            set { values[name] = value; }
        }
    }

    public class Row
    {
        public Session Session { get; internal set; }
        public int ID { get; internal set; }
        public int Stamp { get; private set; }
        public FeatureCollection Features { get; } = new FeatureCollection();
        public View Attachments { get { return new View(() => Session.Rows.OfType<Db.Attachment>().Where(a => a.Parent == this)); } }

        public void SetEdit() { Stamp++; }
        public void Delete() { Session.Rows.Remove(this); }
    }

    public class GuidedRow : Row { }

    public interface IWFTransition { }

    public interface INavigatorContext
    {
        Row FocusedRow { get; }
    }

    /// <summary>Rows from a source, filtered by RowCondition; each enumeration is a snapshot.</summary>
    public class View : IEnumerable
    {
        readonly Func<IEnumerable<Row>> source;

        public View(Func<IEnumerable<Row>> source) { this.source = source; }
        public FieldCondition RowCondition { get; set; }
        public int Count { get { return Rows().Count; } }

        public Row GetFirst() { return Rows().FirstOrDefault(); }
        public View CreateView() { return new View(source) { RowCondition = RowCondition }; }
        public IEnumerator GetEnumerator() { return Rows().GetEnumerator(); }

        internal View Filter<T>(Func<T, bool> test) { return new View(() => Rows().OfType<T>().Where(test).Cast<Row>()); }
        List<Row> Rows() { return source().Where(r => RowCondition == null || RowCondition.Test(r)).ToList(); }
    }

    public class Table<T> : View where T : Row
    {
        readonly Session session;

        internal Table(Session session) : base(() => session.Rows.OfType<T>()) { this.session = session; }
        public void AddRow(T row) { session.AddRow(row); }
    }

    /// <summary>A named index of a table, such as Tasks.WgParent[row].</summary>
    public class Index<TKey, TValue>
    {
        readonly Func<TKey, TValue> find;

        internal Index(Func<TKey, TValue> find) { this.find = find; }
        public TValue this[TKey key] { get { return find(key); } }
    }

    public class FieldCondition
    {
        readonly Func<Row, bool> test;

        FieldCondition(Func<Row, bool> test) { this.test = test; }
        internal bool Test(Row row) { return test(row); }

        public static FieldCondition operator &(FieldCondition a, FieldCondition b)
        {
            return a == null ? b : new FieldCondition(r => a.test(r) && b.test(r));
        }

        /// <summary>Keeps the rows whose property of that name equals the value.</summary>
        public class Equal : FieldCondition
        {
            public Equal(string name, object value) : base(r => object.Equals(r.GetType().GetProperty(name).GetValue(r), value)) { }
        }
    }

    public class MemoText
    {
        readonly string text;

        MemoText(string text) { this.text = text; }
        public static implicit operator MemoText(string text) { return new MemoText(text); }
        public static implicit operator string(MemoText memo) { return memo?.text; }
        public override string ToString() { return text; }
    }

    public class NamedStream
    {
        readonly Func<Stream> open;

        public NamedStream(string name, Func<Stream> open) { Name = name; this.open = open; }
        public string Name { get; }
        public int RecordID { get; set; }
        public int RecordStamp { get; set; }
        public Stream Open() { return open(); }
    }
}
