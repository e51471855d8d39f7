/*
 * Thin extension methods that each return one flag of a Type: generic, value type, enum or class.
 */
using System;

public static class TypeExtensions
{
    public static bool IsGeneric(this Type type)
    {
        return type.IsGenericType;
    }

    public static bool IsValue(this Type type)
    {
        return type.IsValueType;
    }

    public static bool IsEnumeration(this Type type)
    {
        return type.IsEnum;
    }

    public static bool IsClassType(this Type type)
    {
        return type.IsClass;
    }
}
