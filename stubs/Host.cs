// A plain stand-in for the enova365 host, not the product: the host's part that loads the add-on,
// runs its menu actions on rows and creates its form extenders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Soneta.Business.App
{
    public static class Host
    {
        static readonly List<WorkerAttribute> workers = new List<WorkerAttribute>();

        /// <summary>Takes in the add-on's [assembly: Worker] registrations.</summary>
        public static void Load(Assembly addon)
        {
            foreach (WorkerAttribute worker in addon.GetCustomAttributes<WorkerAttribute>())
                if (!workers.Any(w => w.WorkerType == worker.WorkerType && w.DataType == worker.DataType))
                    workers.Add(worker);
        }

        /// <summary>The context of a list or a form: the row, and the selected rows (the row alone by default).</summary>
        public static Context ContextFor(GuidedRow row, params GuidedRow[] selection)
        {
            Context cx = Context.Empty.Clone(row.Session);
            cx.Set(row);
            cx.Set(selection.Length > 0 ? selection : new[] { row });
            return cx;
        }

        /// <summary>Runs the menu action of that caption, from the workers registered for the row's type, its base types and interfaces.</summary>
        public static object RunAction(GuidedRow row, string caption, Context cx = null)
        {
            cx = cx ?? ContextFor(row);
            foreach (WorkerAttribute registration in workers.Where(w => w.DataType.IsInstanceOfType(row)))
            {
                MethodInfo method = registration.WorkerType.GetMethods().FirstOrDefault(m => m.GetCustomAttribute<ActionAttribute>()?.Caption == caption);
                if (method == null)
                    continue;
                object worker = Create(registration.WorkerType, cx);
                MethodInfo isVisible = registration.WorkerType.GetMethod("IsVisible" + method.Name);
                if (isVisible == null || (bool)isVisible.Invoke(worker, new object[] { row }))
                    return method.Invoke(worker, null);
            }
            throw new InvalidOperationException("Akcja \"" + caption + "\" nie jest dostępna dla " + row.GetType().Name);
        }

        /// <summary>Creates a form's extender (or a worker): its constructor taking a Context, else the parameterless one with [Context] properties filled.</summary>
        public static T CreateExtender<T>(Context cx) { return (T)Create(typeof(T), cx); }

        static object Create(Type type, Context cx)
        {
            if (type.GetConstructor(new[] { typeof(Context) }) != null)
                return Activator.CreateInstance(type, cx);
            object created = Activator.CreateInstance(type, true);
            IEnumerable<PropertyInfo> properties = type.GetProperties()
                .Where(p => p.IsDefined(typeof(ContextAttribute)))
                .OrderBy(p => p.PropertyType == typeof(Context) || p.PropertyType == typeof(Session) ? 0 : 1);
            foreach (PropertyInfo property in properties)
            {
                object value = property.PropertyType == typeof(Context) ? cx
                    : property.PropertyType == typeof(Session) ? cx.Session : cx[property.PropertyType];
                if (value != null)
                    property.SetValue(created, value);
            }
            return created;
        }
    }

    /// <summary>The navigator of a list, with its focused row.</summary>
    public class NavigatorContext : INavigatorContext
    {
        public Row FocusedRow { get; set; }
    }
}
