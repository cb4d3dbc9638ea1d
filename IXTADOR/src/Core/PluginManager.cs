/*
 * Loads plugin assemblies from the plugins folder, then creates and starts every concrete type
 * implementing IPlugin, storing each instance under its type's full name. Loading and initialising
 * run as two passes, so a DLL that fails to load is only logged and never scanned. Failures are
 * reported through Global.Log instead of being thrown. StopPlugins later walks the same table to
 * stop each stored plugin.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;

namespace IXTADOR.Core
{
    public class PluginManager
    {
        public Hashtable plugins = new Hashtable();
        public PluginManager()
        {
        }

        public void LoadPlugins()
        {
            // Keyed by file path, so each DLL found is loaded once per call.
            Hashtable assemblies = new Hashtable();
            try
            {
                if (!Directory.Exists(Global.AppPluginsPath)) return;

                string[] files = Directory.GetFiles(Global.AppPluginsPath, "*.dll");
                if (files.Length == 0) return;

                Assembly assembly;
                foreach (string s in files)
                {
                    try
                    {
                        assembly = Assembly.LoadFrom(s);
                        assemblies.Add(s, assembly);
                    }
                    catch (Exception ex)
                    {
                        Global.Log("Plugin [" + s + "] load fail :" + ex.Message);
                    }
                }

                Type[] types;
                foreach (Assembly asm in assemblies.Values)
                {
                    try
                    {
                        types = asm.GetTypes();
                        foreach (Type t in types)
                        {
                            Type[] interfaces = t.GetInterfaces();
                            foreach (Type i in interfaces)
                            {
                                if (i == typeof(IPlugin) && !t.IsAbstract)
                                {
                                    // The instance is stored before Start runs, so it stays in the
                                    // table, and is later stopped, even if Start throws. That
                                    // exception, like a duplicate full name, ends the scan of this
                                    // assembly's remaining types.
                                    IPlugin plugin = (IPlugin)asm.CreateInstance(t.FullName);
                                    plugins.Add(t.FullName, plugin);
                                    plugin.Start();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.Log("Plugin [" + asm.FullName + "] init fail: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.Log("PluginManager load fail: " + ex.Message);
            }
        }

        public void StopPlugins()
        {
            IDictionaryEnumerator it = plugins.GetEnumerator();
            while (it.MoveNext())
            {
                // Each Stop is wrapped on its own so one throwing plugin does not keep the rest
                // from stopping; the table is left filled.
                try
                {
                    ((IPlugin)it.Value).Stop();
                }
                catch { }
            }
            GC.Collect(); //强制进行垃圾回收
        }
    }
}
