// Stand-in for the CAD host's runtime API: add-in start-up, command registration and dispatch,
// module loading and class descriptions. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }

    public static class SystemObjects
    {
        private static readonly DynamicLinker _linker = new DynamicLinker();

        public static DynamicLinker DynamicLinker
        {
            get { return _linker; }
        }
    }

    /// <summary>Keeps the names of the modules loaded; the host's native modules are not here.</summary>
    public class DynamicLinker
    {
        private readonly HashSet<string> _loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public bool IsModuleLoaded(string name)
        {
            return _loaded.Contains(name);
        }

        public bool LoadModule(string fileName, bool printErrorMessages, bool loadAsSystemModule)
        {
            return _loaded.Add(fileName);
        }
    }

    public class RXClass
    {
        internal RXClass(string name, string dxfName)
        {
            Name = name;
            DxfName = dxfName;
        }

        public string Name { get; private set; }
        public string DxfName { get; private set; }
    }

    /// <summary>
    /// What the host does when it loads an add-in: it runs the add-in's IExtensionApplication
    /// start-up and registers its [CommandMethod] commands, which Run then dispatches by name.
    /// </summary>
    public static class ExtensionLoader
    {
        private static readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static void Load(Assembly addIn)
        {
            foreach (Type type in addIn.GetTypes().Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract))
            {
                ((IExtensionApplication)Instance(type)).Initialize();
            }
            foreach (MethodInfo method in addIn.GetTypes().SelectMany(t => t.GetMethods()))
            {
                CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
                if (command != null)
                {
                    _commands[command.GlobalName.TrimStart('_')] = method;
                }
            }
        }

        /// <summary>Runs each command of the input, one a line; an unknown one is only reported.</summary>
        public static void Run(string input)
        {
            foreach (string name in input.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                MethodInfo method;
                if (_commands.TryGetValue(name.Trim().TrimStart('_'), out method))
                {
                    method.Invoke(method.IsStatic ? null : Instance(method.DeclaringType), null);
                }
                else
                {
                    Console.WriteLine("Unknown command \"{0}\".", name.Trim());
                }
            }
        }

        private static object Instance(Type type)
        {
            object instance;
            if (!_instances.TryGetValue(type, out instance))
            {
                instance = Activator.CreateInstance(type);
                _instances[type] = instance;
            }
            return instance;
        }
    }
}
