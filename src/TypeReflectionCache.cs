internal sealed partial class TypeReflectionCache
{
    /// <summary>
    /// When false, GetMemberAccessors skips properties without a setter. It is read only on a
    /// type's first lookup, because the list is cached afterwards.
    /// </summary>
    public bool IncludeReadOnlyProperties;
    /// <summary>
    /// Four caches, each filled by check-then-AddIfAbsent: when two callers race, the first stored
    /// value stays and the other caller returns its own equal result.
    /// </summary>
    private SyncDictionary<System.Type, string> typeNames = new SyncDictionary<System.Type, string>();
    private SyncDictionary<string, System.Type> typesByName = new SyncDictionary<string, System.Type>();
    private SyncDictionary<System.Type, InstanceFactory> factories = new SyncDictionary<System.Type, InstanceFactory>();
    private SyncDictionary<System.Type, System.Collections.Generic.List<ServiceBinding>> memberAccessors = new SyncDictionary<System.Type, System.Collections.Generic.List<ServiceBinding>>();

    private TypeReflectionCache()
    {
    }

    private static readonly System.Type[] NoTypes = System.Type.EmptyTypes;
    /// <summary>
    /// The constructor is private, so this one instance holds every cache.
    /// </summary>
    public static readonly TypeReflectionCache Instance = new TypeReflectionCache();

    internal string GetAssemblyQualifiedName(System.Type type)
    {
        string cached = string.Empty;
        if (typeNames.TryGet(type, out cached))
        {
            return cached;
        }

        string name = type.AssemblyQualifiedName;
        typeNames.AddIfAbsent(type, name);
        return name;
    }

    /// <summary>
    /// Type.GetType returns null for a name it cannot resolve, and that null is handed to
    /// AddIfAbsent like any other result.
    /// </summary>
    internal System.Type GetTypeByName(string name)
    {
        System.Type cached = null;
        if (typesByName.TryGet(name, out cached))
        {
            return cached;
        }

        System.Type type = System.Type.GetType(name);
        typesByName.AddIfAbsent(name, type);
        return type;
    }

    /// <summary>
    /// One factory per type is kept; the closure made on a cache hit is not used. Any failure,
    /// including from the constructor, is rethrown with the type's full and assembly-qualified
    /// names and the original exception as inner.
    /// </summary>
    internal object CreateInstance(System.Type type)
    {
        InstanceFactoryClosure closure = new InstanceFactoryClosure();
        closure.TargetType = type;
        try
        {
            InstanceFactory factory = null;
            if (factories.TryGet(closure.TargetType, out factory))
            {
                return factory.Invoke();
            }

            factory = new InstanceFactory(closure.Create);
            factories.AddIfAbsent(closure.TargetType, factory);
            return factory.Invoke();
        }
        catch (System.Exception e)
        {
            throw new System.Exception(string.Format(StringTable.igx(-474697996), closure.TargetType.FullName, closure.TargetType.AssemblyQualifiedName), e);
        }
    }

    internal static ValueSetter CreateFieldSetter(System.Type type, System.Reflection.FieldInfo field)
    {
        return new ValueSetter(new FieldSetterClosure() { Field = field }.SetValue);
    }

    /// <summary>
    /// GetSetMethod returns only a public setter, so a property whose setter is non-public yields
    /// null, and callers must check for it.
    /// </summary>
    internal static ValueSetter CreatePropertySetter(System.Type type, System.Reflection.PropertyInfo property)
    {
        PropertySetterClosure closure = new PropertySetterClosure();
        closure.Setter = property.GetSetMethod();
        if (closure.Setter == null)
        {
            return null;
        }

        return new ValueSetter(closure.SetValue);
    }

    internal static ValueGetter CreateFieldGetter(System.Type type, System.Reflection.FieldInfo field)
    {
        return new ValueGetter(new FieldGetterClosure() { Field = field }.GetValue);
    }

    /// <summary>
    /// Same rule as the setter: no public getter gives null, which GetMemberAccessors uses to skip
    /// write-only properties.
    /// </summary>
    internal static ValueGetter CreatePropertyGetter(System.Type type, System.Reflection.PropertyInfo property)
    {
        PropertyGetterClosure closure = new PropertyGetterClosure();
        closure.Getter = property.GetGetMethod();
        if (closure.Getter == null)
        {
            return null;
        }

        return new ValueGetter(closure.GetValue);
    }

    /// <summary>
    /// Builds one binding per public instance property and then per public field, keyed by name or
    /// StringKey value. The same list instance is returned on later calls for the type, so changes
    /// to it reach every caller.
    /// </summary>
    internal System.Collections.Generic.List<ServiceBinding> GetMemberAccessors(System.Type type)
    {
        System.Collections.Generic.List<ServiceBinding> accessors;
        bool skipProperty;
        string propertyKey;
        ValueGetter propertyGetter;
        bool skipField;
        string fieldKey;
        ValueGetter fieldGetter;
        System.Collections.Generic.List<ServiceBinding> cached = null;
        if (memberAccessors.TryGet(type, out cached))
        {
            return cached;
        }

        System.Reflection.PropertyInfo[] properties = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        accessors = new System.Collections.Generic.List<ServiceBinding>();
        object[] propertyAttributes;
        System.Reflection.FieldInfo[] fields;
        object[] fieldAttributes;
        foreach (System.Reflection.PropertyInfo property in properties)
        {
            // CanWrite is true for a non-public setter too, so such properties are kept even when
            // IncludeReadOnlyProperties is false.
            if (!property.CanWrite && !IncludeReadOnlyProperties)
            {
                continue;
            }

            skipProperty = false;
            propertyKey = property.Name;
            propertyAttributes = property.GetCustomAttributes(false);
            // Singleton skips the member whatever the attribute order; with several StringKey
            // attributes the last one read wins. On BattleReport, field Cell gets key "A", IsRead
            // gets "Read", and IsVictory is skipped.
            foreach (object attribute in propertyAttributes)
            {
                if (attribute is SingletonAttribute)
                {
                    skipProperty = true;
                }
                else if (attribute is StringKeyAttribute)
                {
                    propertyKey = (attribute as StringKeyAttribute).GetValue();
                }
            }

            if (skipProperty)
            {
                continue;
            }

            propertyGetter = CreatePropertyGetter(type, property);
            if (propertyGetter != null)
            {
                ServiceBinding propertyBinding;
                propertyBinding = new ServiceBinding();
                propertyBinding.Key = propertyKey;
                propertyBinding.Binding = propertyGetter;
                propertyBinding.ValueType = property.PropertyType;
                accessors.Add(propertyBinding);
            }
        }

        fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        foreach (System.Reflection.FieldInfo field in fields)
        {
            skipField = false;
            fieldKey = field.Name;
            fieldAttributes = field.GetCustomAttributes(false);
            foreach (object attribute in fieldAttributes)
            {
                if (attribute is SingletonAttribute)
                {
                    skipField = true;
                }
                else if (attribute is StringKeyAttribute)
                {
                    fieldKey = (attribute as StringKeyAttribute).GetValue();
                }
            }

            if (skipField)
            {
                continue;
            }

            fieldGetter = CreateFieldGetter(type, field);
            if (fieldGetter != null)
            {
                ServiceBinding fieldBinding;
                fieldBinding = new ServiceBinding();
                fieldBinding.Key = fieldKey;
                fieldBinding.Binding = fieldGetter;
                fieldBinding.ValueType = field.FieldType;
                accessors.Add(fieldBinding);
            }
        }

        // If another call stored a list first, this call still returns its own list, built the
        // same way.
        memberAccessors.AddIfAbsent(type, accessors);
        return accessors;
    }

    private sealed partial class FieldGetterClosure
    {
        internal System.Reflection.FieldInfo Field;

        internal object GetValue(object target)
        {
            return Field.GetValue(target);
        }
    }

    private sealed partial class PropertyGetterClosure
    {
        internal System.Reflection.MethodInfo Getter;

        internal object GetValue(object target)
        {
            return Getter.Invoke(target, null);
        }
    }

    private sealed partial class FieldSetterClosure
    {
        internal System.Reflection.FieldInfo Field;

        /// <summary>
        /// Returns the target, so a boxed struct comes back with the new value in it.
        /// </summary>
        internal object SetValue(object target, object value)
        {
            Field.SetValue(target, value);
            return target;
        }
    }

    private sealed partial class InstanceFactoryClosure
    {
        internal System.Type TargetType;

        /// <summary>
        /// Passing true lets Activator use a non-public parameterless constructor.
        /// </summary>
        internal object Create()
        {
            return System.Activator.CreateInstance(TargetType, true);
        }
    }

    private sealed partial class PropertySetterClosure
    {
        internal System.Reflection.MethodInfo Setter;

        internal object SetValue(object target, object value)
        {
            Setter.Invoke(target, new object[] { value });
            // Returns the target for the same reason as the field setter: a property set on a
            // boxed struct changes the box itself.
            return target;
        }
    }

    private delegate object InstanceFactory();

    internal delegate object ValueGetter(object p0);

    /// <summary>
    /// The setter returns the target so a caller holding a boxed struct can take back the updated
    /// box.
    /// </summary>
    internal delegate object ValueSetter(object p0, object p1);
}
