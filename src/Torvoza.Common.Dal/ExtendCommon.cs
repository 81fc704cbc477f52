/*
 * Tells, by reflection, whether an object's runtime class overrides a virtual method.
 */
using System.Reflection;

namespace Torvoza.Common.Dal
{
    public static class ExtendCommon
    {
        /// <summary>
        /// 对象的类是否重写了该虚方法
        /// </summary>
        public static bool MethodIsOverridden(object obj, string methodName)
        {
            MethodInfo method = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A method that is not overridden has its base definition in its own declaring class,
            // giving false; an overloaded name makes GetMethod throw AmbiguousMatchException.
            return method != null && method.GetBaseDefinition().DeclaringType != method.DeclaringType;
        }
    }
}
