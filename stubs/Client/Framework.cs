// Stand-in for the client framework's module system (PELDEBEX.Client.Framework, absent): BaseForm,
// the [Module] attribute and the registry that finds module forms in the loaded assemblies by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Default.EventArgs;

namespace PELDEBEX.Client.Framework
{
    public interface IModule : IDisposable
    {
        void LoadOptions(LoadOptionsArgs args);

        DialogResult ShowUI(bool modal, IWin32Window owner, bool topMost);

        object PerformAction(string action, object sender, object args);
    }

    public class BaseForm : Form, IModule
    {
        private bool m_fullyPainted;

        // Raised once, after the form has been shown and its first paint has been processed.
        public event EventHandler FullyPainted;

        public virtual void LoadOptions(LoadOptionsArgs args)
        {
        }

        public virtual DialogResult ShowUI(bool modal, IWin32Window owner, bool topMost)
        {
            TopMost = topMost;
            if (modal)
            {
                return ShowDialog(owner);
            }
            if (owner == null)
            {
                Show();
            }
            else
            {
                Show(owner);
            }
            return DialogResult.None;
        }

        public virtual object PerformAction(string action, object sender, object args)
        {
            throw new NotSupportedException($"Module {Name} has no action '{action}'.");
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            BeginInvoke(new Action(RaiseFullyPainted));
        }

        private void RaiseFullyPainted()
        {
            if (m_fullyPainted || IsDisposed)
            {
                return;
            }
            m_fullyPainted = true;
            Update();
            FullyPainted?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public class ModuleInfo
    {
        private IModule m_instance;

        public ModuleInfo(string name, Type type, bool allowMultipleInstances)
        {
            Name = name;
            Type = type;
            AllowMultipleInstances = allowMultipleInstances;
        }

        public string Name { get; }

        public Type Type { get; }

        public bool AllowMultipleInstances { get; }

        // A new module form, or the open one when the module allows a single instance.
        public IModule CreateModule(LoadOptionsArgs args, bool show)
        {
            if (!AllowMultipleInstances && m_instance is Form open && !open.IsDisposed)
            {
                return m_instance;
            }
            var module = (IModule)Activator.CreateInstance(Type);
            module.LoadOptions(args);
            m_instance = module;
            if (show)
            {
                module.ShowUI(false, PELDEBEX.Client.Global.Global.FrmMain, false);
            }
            return module;
        }
    }

    public class ModuleInfoCollection
    {
        private const string FormKeySeparator = ".Frm-";
        private static readonly ModuleInfoCollection s_instance = new ModuleInfoCollection();

        private readonly Dictionary<string, ModuleInfo> m_modules = new Dictionary<string, ModuleInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<Assembly> m_scanned = new HashSet<Assembly>();

        public static ModuleInfoCollection InstanceOf()
        {
            return s_instance;
        }

        // Accepts a module name ("Import.frmImportWizard") or a form key ("<group>.Frm-<module name>").
        public ModuleInfo this[string key]
        {
            get
            {
                lock (m_modules)
                {
                    Scan();
                    if (m_modules.TryGetValue(key, out ModuleInfo info))
                    {
                        return info;
                    }
                    int pos = key.IndexOf(FormKeySeparator, StringComparison.Ordinal);
                    if (pos >= 0 && m_modules.TryGetValue(key.Substring(pos + FormKeySeparator.Length), out info))
                    {
                        return info;
                    }
                }
                throw new KeyNotFoundException($"No module '{key}' in the loaded assemblies.");
            }
        }

        private void Scan()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || assembly.GlobalAssemblyCache || !m_scanned.Add(assembly))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    var attribute = type.GetCustomAttribute<ModuleAttribute>(false);
                    if (attribute != null && !type.IsAbstract && typeof(Form).IsAssignableFrom(type) && typeof(IModule).IsAssignableFrom(type))
                    {
                        m_modules[attribute.Name] = new ModuleInfo(attribute.Name, type, attribute.AllowMultipleInstances);
                    }
                }
            }
        }
    }
}

namespace PELDEBEX.Client.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool AllowMultipleInstances { get; set; } = true;
    }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    // Options a module is opened with; the stand-ins read only whether one item is to be picked.
    public class LoadOptionsArgs : System.EventArgs
    {
        public LoadOptionsArgs(bool singleSelection, params object[] others)
        {
            SingleSelection = singleSelection;
        }

        public bool SingleSelection { get; }
    }
}

namespace PELDEBEX.Client.Framework.Default
{
    public static class Actions
    {
        public static object PerformAction(IModule module, string action, object sender, object args)
        {
            return module.PerformAction(action, sender, args);
        }
    }
}

namespace PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs
{
    public class ParameterEventArgs<T> : System.EventArgs
    {
        public ParameterEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
