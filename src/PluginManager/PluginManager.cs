/*
 * Loads each .dll in the plugin folder and returns a new instance of the first concrete class that
 * inherits, directly or further up its chain, from a class with the given simple name. Only the
 * top folder is searched, and files are tried in the order Directory.GetFiles returns them.
 */
using System;
using System.IO;
using System.Reflection;

namespace PluginManager
{
    /// <summary>
    /// 插件管理：从插件目录加载组件
    /// </summary>
    public class PluginManager
    {
        public string PluginPath { get; set; }

        /// <summary>
        /// 返回插件目录中第一个派生自该名称类型的类的实例，没有时返回 null
        /// </summary>
        public object GetBaseType(string baseTypeName)
        {
            foreach (string file in Directory.GetFiles(PluginPath, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (BadImageFormatException)
                {
                    // A file that is not a .NET assembly is skipped; any other load or type error
                    // propagates.
                    continue;
                }
                foreach (Type type in types)
                {
                    // Abstract types and interfaces are skipped, and so are types without a public
                    // parameterless constructor, because Activator.CreateInstance needs one.
                    if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) continue;
                    // Only base classes are compared, by Name without namespace, so a class named
                    // baseTypeName itself is never returned.
                    for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                    {
                        if (baseType.Name == baseTypeName)
                            return Activator.CreateInstance(type);
                    }
                }
            }
            return null;
        }
    }
}
