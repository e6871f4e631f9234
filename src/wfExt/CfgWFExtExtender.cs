/*
 * Stores two boolean acceptance settings in the configuration tree under the node path wfExt /
 * "Parametry akceptacji", with one attribute per setting. The instance properties pass the context
 * Session to the static GetValue and SetValue, and other code can call those directly with any
 * session. The first write creates the node, the sub-node and the attribute inside its own
 * committed transaction. Reads never create anything and return the supplied default when any part
 * of the path or the value is missing.
 */
using Soneta.Business;
using Soneta.Config;

namespace wfExt
{
    public class CfgWFExtExtender
    {
        [Context]
        public Session Session { get; set; }
               
        public bool DomyslnaAkceptacja
        {
            get
            {
                // Reads false until the attribute has been written once.
                return GetValue("DomyslnaAkceptacja", false);
            }
            set
            {
                SetValue("DomyslnaAkceptacja", value, AttributeType._boolean);
            }
        }

        public bool UkryjPrzyciskBrak
        {
            get
            {
                return GetValue("UkryjPrzyciskBrak", false);
            }
            set
            {
                SetValue("UkryjPrzyciskBrak", value, AttributeType._boolean);
            }
        }

        void SetValue<T>(string name, T value, AttributeType type)
        {
            SetValue(Session, name, value, type);
        }

        T GetValue<T>(string name, T def)
        {
            return GetValue(Session, name, def);
        }

        public static void SetValue<T>(Session session, string name, T value, AttributeType type)
        {
            using (ITransaction tr = session.Logout(true))
            {
                CfgManager cfg = new CfgManager(session);
                // Because of the ??, the first write creates the node and later writes reuse it,
                // so repeated calls add no duplicate nodes.
                CfgNode root = cfg.Root.FindSubNode("wfExt", false) ?? cfg.Root.AddNode("wfExt", CfgNodeType.Node);
                CfgNode parametry = root.FindSubNode("Parametry akceptacji", false) ?? root.AddNode("Parametry akceptacji", CfgNodeType.Leaf);

                // An existing attribute only has its value overwritten. The type argument is used
                // only when the attribute is first added.
                CfgAttribute att = parametry.FindAttribute(name, false);
                if (att == null)
                    parametry.AddAttribute(name, type, value);
                else
                    att.Value = value;
                tr.CommitUI();
            }
        }
        public static T GetValue<T>(Session session, string name, T def)
        {
            CfgManager cfg = new CfgManager(session);
            CfgNode root = cfg.Root.FindSubNode("wfExt", false);
            if (root == null)
                return def;

            CfgNode parametry = root.FindSubNode("Parametry akceptacji", false);
            if (parametry == null)
                return def;

            CfgAttribute att = parametry.FindAttribute(name, false);
            if (att == null)
                return def;
            if (att.Value == null)
                return def;
            // Direct cast, so the stored value must already be of type T, which is bool for both
            // properties here.
            return (T)att.Value;
        }
    }
}
