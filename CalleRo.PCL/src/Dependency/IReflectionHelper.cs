/*
 * Contract that looks up a method or property of a Type by name, returning its reflection info.
 */
using System;
using System.Reflection;

namespace CalleRo.PCL.Dependency
{
    public interface IReflectionHelper
    {
        MethodInfo GetMethodInfo(Type type, string methodName);

        PropertyInfo GetPropertyInfo(Type type, string propertyName);
    }
}
