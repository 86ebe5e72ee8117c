using System;
using System.Linq;
using System.Reflection;
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    /// <summary>Looks up a public method or property of a type by name (null when there is none).</summary>
    public class ReflectionHelper : IReflectionHelper
    {
        public MethodInfo GetMethodInfo(Type type, string methodName) =>
            type.GetRuntimeMethods().FirstOrDefault(m => m.IsPublic && m.Name == methodName);

        public PropertyInfo GetPropertyInfo(Type type, string propertyName) =>
            type.GetRuntimeProperty(propertyName);
    }
}
