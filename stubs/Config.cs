// A plain stand-in for the enova365 host, not the product: the config tree of Soneta.Config, kept per
// session, written from wfExt's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Soneta.Business;

namespace Soneta.Config
{
    public enum CfgNodeType { Node, Leaf }
    public enum AttributeType { _boolean }

    public class CfgManager
    {
        static readonly ConditionalWeakTable<Session, CfgNode> roots = new ConditionalWeakTable<Session, CfgNode>();

        public CfgManager(Session session) { Root = roots.GetValue(session, s => new CfgNode("")); }
        public CfgNode Root { get; }
    }

    public class CfgNode
    {
        readonly List<CfgNode> nodes = new List<CfgNode>();
        readonly List<CfgAttribute> attributes = new List<CfgAttribute>();
        readonly string name;

        internal CfgNode(string name) { this.name = name; }

        public CfgNode FindSubNode(string name, bool required) { return nodes.Find(n => n.name == name); }
        public CfgAttribute FindAttribute(string name, bool required) { return attributes.Find(a => a.Name == name); }

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            CfgNode node = new CfgNode(name);
            nodes.Add(node);
            return node;
        }

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            CfgAttribute attribute = new CfgAttribute { Name = name, Value = value };
            attributes.Add(attribute);
            return attribute;
        }
    }

    public class CfgAttribute
    {
        internal string Name { get; set; }
        public object Value { get; set; }
    }
}
