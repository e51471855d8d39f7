using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

public sealed class ItemEffect
{
    [StringKey("A")]
    public int Kind;
    [StringKey("B")]
    public int Value;
    [StringKey("C")]
    public string Text;

    public ItemEffect()
    {
        Kind = 0;
        Value = 0;
        Text = null;
    }

    public ItemEffect(int argKind, int argValue)
    {
        Kind = argKind;
        Value = argValue;
        Text = null;
    }

    public ItemEffect(int argKind, string argText)
    {
        Kind = argKind;
        Value = 0;
        Text = argText;
    }

    public int ObjectID
    {
        get { return Value; }
    }

    public int Rarity
    {
        get { return Value; }
    }

    public static string LookupKey(int argEventType)
    {
        string output = null;

        switch (argEventType)
        {
        case 0:
            output = Localization.Get(StringTable.igx(-474680126));
            break;
        case 1:
            output = Localization.Get(StringTable.igx(-474680149));
            break;
        case 2:
            output = Localization.Get(StringTable.igx(-474680143));
            break;
        case 3:
            output = Localization.Get(StringTable.igx(-474680174));
            break;
        case 4:
            output = Localization.Get(StringTable.igx(-474679938));
            break;
        case 5:
            output = Localization.Get(StringTable.igx(-474679974));
            break;
        case 6:
            output = Localization.Get(StringTable.igx(-474656747));
            break;
        case 7:
            output = Localization.Get(StringTable.igx(-474672690));
            break;
        case 8:
            output = Localization.Get(StringTable.igx(-474647038));
            break;
        case 9:
            output = Localization.Get(StringTable.igx(-474672690));
            break;
        }

        return output;
    }

    public string Format(ItemData argItem)
    {
        string output = null;

        switch (Kind)
        {
        case 0:
            output = TextHelper.FormatLocalized(StringTable.igx(-474680031), new object[] { LookupKey(Value) });
            break;
        case 7:
            output = string.Format(Localization.Get(StringTable.igx(-474680051)), Value);
            break;
        case 9:
            output = string.Format(Localization.Get(StringTable.igx(-474679827)), TextHelper.FormatDurationAs(TimeSpan.FromSeconds(Value), TextHelper.DurationFormat.Full));
            break;
        case 13:
            output = Localization.Get(Text);
            switch (argItem.AttributeType)
            {
            case 6:
                if (argItem.HasAttribute(16))
                {
                    output = string.Format(output, argItem.GetAttributeValue(16));
                }
                else if (argItem.HasAttribute(17))
                {
                    output = string.Format(output, TextHelper.FormatSecondsAs(argItem.GetAttributeValue(17), TextHelper.DurationFormat.Full));
                }
                break;
            case 9:
                output = TextHelper.FormatLocalized(Text, new object[] { argItem.GetAttributeValue(18) });
                break;
            case 2:
                if (argItem.HasAttribute(20))
                {
                    output = string.Format(output, argItem.GetAttributeValue(20));
                }
                else if (argItem.HasAttribute(18))
                {
                    output = string.Format(output, argItem.GetAttributeValue(18));
                }
                break;
            }
            break;
        case 14:
            output = CityBonus.GetBonus(Value).GetDescription(argItem.GetAttributeValue(15) + CityBonus.GetBonus(Value).Amount);
            break;
        }

        return output;
    }
}

public sealed class RewardBundle
{
    [StringKey("A")]
    public string Name;
    [StringKey("B")]
    public string AssemblyBase64;
    [StringKey("C")]
    public string KeyData;
    [StringKey("D")]
    public string IvData;
    [Singleton]
    private static RewardBundle current;
    private Type handlerType;
    private object handler;
    private MethodInfo handlerMethod;

    public RewardBundle()
    {
    }

    [Singleton]
    public static RewardBundle Current
    {
        get
        {
            if (current == null)
            {
                current = new RewardBundle();
            }

            return current;
        }
        set
        {
            current = value;
        }
    }

    public void LoadAssembly()
    {
        if (AssemblyBase64 != null)
        {
            byte[] rawAssembly = Convert.FromBase64String(AssemblyBase64);
            Assembly assembly = Assembly.Load(rawAssembly);
            handlerType = assembly.GetType(StringTable.igx(-474682824));
            handlerMethod = handlerType.GetMethod(StringTable.igx(-474682880));
            handler = Activator.CreateInstance(handlerType, new object[] { Encoding.UTF8.GetBytes(KeyData), Encoding.UTF8.GetBytes(IvData.Substring(0, 8)) });

            if (handler != null)
            {
                AssemblyBase64 = null;
                KeyData = null;
                IvData = null;
            }
        }
    }

    public byte[] AESEncrypt(byte[] argData)
    {
        return Invoke2(argData);
    }

    public byte[] Invoke2(byte[] argData)
    {
        byte[] output = null;

        if (handlerMethod == null || handler == null)
        {
            LoadAssembly();
        }

        if (handlerMethod != null && handler != null)
        {
            output = (byte[])handlerMethod.Invoke(handler, new object[] { argData });
        }

        return output;
    }
}

public sealed class ItemCatalog2 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    public ItemCatalog2()
        : base(928, StringTable.igx(-474687207))
    {
    }
}

public sealed class CheckNameRequest : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
    public CheckNameRequest()
        : base(113, StringTable.igx(-474693271))
    {
    }
}

public sealed class SkillCatalog : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public SkillCatalog()
        : base(124, StringTable.igx(-474691318))
    {
    }
}

public sealed class JsonHelper
{
    [ThreadStatic]
    private static JsonHelper instance;
    private FeatureFlags2 current;
    private bool useTypeAliases;
    public FeatureFlags2 defaultOptions = new FeatureFlags2();

    private SyncDictionary<string, SyncDictionary<string, MemberData>> memberCache = new SyncDictionary<string, SyncDictionary<string, MemberData>>();

    private struct MemberData
    {
        public bool Initialized;
        public Type MemberType;
        public Type ElementType;
        public Type UnderlyingType;
        public bool IsDictionary;
        public bool IsNullable;
        public bool IsGenericType;
        public bool IsArray;
        public bool IsByteArray;
        public bool IsGuid;
        public TypeReflectionCache.ValueSetter Setter;
        public bool IsEnum;
        public bool IsDateTime;
        public Type[] GenericArguments;
        public bool IsInteger;
        public bool IsLong;
        public bool IsString;
        public bool IsBoolean;
        public bool IsClass;
        public TypeReflectionCache.ValueGetter Getter;
        public bool HasStringKeys;
        public string Name;
        public bool CanWrite;
    }

    private JsonHelper()
    {
    }

    public static JsonHelper GetInstance()
    {
        return instance ?? (instance = new JsonHelper());
    }

    public static string SerializeGeneric<T>(T argT)
    {
        return GetInstance().SerializeObject((object)argT);
    }

    public static T DeserializeGeneric<T>(string argS)
    {
        return GetInstance().DeserializeTyped<T>(argS);
    }

    public static object DeserializeAs(string argS, Type argType)
    {
        return GetInstance().DeserializeToType(argS, argType);
    }

    public static object DeserializeUntyped(string argS)
    {
        return GetInstance().DeserializeGeneric(argS);
    }

    public string SerializeObject(object argObject)
    {
        current = defaultOptions;
        current.ApplyLock();
        TypeReflectionCache.Instance.IncludeReadOnlyProperties = current.canTrade;
        return this.SerializeWithOptions(argObject, defaultOptions);
    }

    public string SerializeWithOptions(object argObject, FeatureFlags2 argOptions)
    {
        current = argOptions;
        current.ApplyLock();
        TypeReflectionCache.Instance.IncludeReadOnlyProperties = current.canTrade;

        Type objectType = null;

        if (argObject == null)
        {
            return StringTable.igx(-474614242);
        }

        if (TypeExtensions.IsGeneric(argObject.GetType()))
        {
            objectType = argObject.GetType().GetGenericTypeDefinition();
        }

        if (objectType == typeof(Dictionary<,>) || objectType == typeof(List<>))
        {
            current.canBuild = false;
        }

        if (current.canScout)
        {
            current.isLocked = false;
            current.canBuild = false;
            TypeReflectionCache.Instance.IncludeReadOnlyProperties = true;
        }

        useTypeAliases = current.canBuild;

        return new JsonWriter(current).Serialize(argObject);
    }

    public object ParseDocument(string argS)
    {
        current = defaultOptions;
        TypeReflectionCache.Instance.IncludeReadOnlyProperties = current.canTrade;
        return new JsonParser(argS, current.canRecall).Parse();
    }

    public T DeserializeTyped<T>(string argS)
    {
        return (T)DeserializeToType(argS, typeof(T));
    }

    public object DeserializeGeneric(string argS)
    {
        return DeserializeToType(argS, null);
    }

    public object DeserializeToType(string argS, Type argType)
    {
        current = defaultOptions;
        current.ApplyLock();
        TypeReflectionCache.Instance.IncludeReadOnlyProperties = current.canTrade;

        Type objectType = null;

        if (argType != null && TypeExtensions.IsGeneric(argType))
        {
            objectType = argType.GetGenericTypeDefinition();
        }

        if (objectType == typeof(Dictionary<,>) || objectType == typeof(List<>))
        {
            current.canBuild = false;
        }

        useTypeAliases = current.canBuild;

        object reflectionObject = new JsonParser(argS, defaultOptions.canRecall).Parse();

        if (reflectionObject == null)
        {
            return null;
        }

        if (reflectionObject is IDictionary)
        {
            if (argType != null && TypeExtensions.IsGeneric(argType) && argType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                return ConvertDictionary(reflectionObject, argType);
            }

            return this.PopulateObject(reflectionObject as Dictionary<string, object>, null, argType, null);
        }

        if (reflectionObject is List<object>)
        {
            if (argType != null && TypeExtensions.IsGeneric(argType) && argType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                return ConvertDictionary(reflectionObject, argType);
            }

            if (argType != null && TypeExtensions.IsGeneric(argType) && argType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return this.ConvertList(reflectionObject, argType);
            }

            return (reflectionObject as List<object>).ToArray();
        }

        if (argType != null && reflectionObject.GetType() != argType)
        {
            return this.ConvertValue(reflectionObject, argType);
        }

        return reflectionObject;
    }

    public string ToIdentifier(string argS)
    {
        return JsonFormatter.FormatJson(argS);
    }

    public object DeserializeInto(object argInstance, string argJson)
    {
        current = defaultOptions;
        current.ApplyLock();
        TypeReflectionCache.Instance.IncludeReadOnlyProperties = current.canTrade;

        Dictionary<string, object> dictionary = new JsonParser(argJson, defaultOptions.canRecall).Parse() as Dictionary<string, object>;

        if (dictionary == null)
        {
            return null;
        }

        return this.PopulateObject(dictionary, null, argInstance.GetType(), argInstance);
    }

    public object RoundTrip(object argObject)
    {
        return this.DeserializeGeneric(this.SerializeObject(argObject));
    }

    public T RoundTripGeneric<T>(T argObject)
    {
        return this.DeserializeTyped<T>(this.SerializeObject((object)argObject));
    }

    private SyncDictionary<string, MemberData> GetMembers(Type argType, string argTypeName)
    {
        SyncDictionary<string, MemberData> output = null;

        if (memberCache.TryGet(argTypeName, out output))
        {
            return output;
        }

        output = new SyncDictionary<string, MemberData>();

        bool ignoreProperty;
        string propertyName;
        bool ignoreField;
        string fieldName;

        PropertyInfo[] properties = argType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

        foreach (PropertyInfo info in properties)
        {
            MemberData memberData = CreateMemberData(info.PropertyType, info.Name);
            memberData.CanWrite = info.CanWrite;
            memberData.Setter = TypeReflectionCache.CreatePropertySetter(argType, info);
            memberData.Getter = TypeReflectionCache.CreatePropertyGetter(argType, info);

            ignoreProperty = false;
            propertyName = info.Name;

            object[] attributes = info.GetCustomAttributes(false);

            foreach (object attrib in attributes)
            {
                if (attrib is SingletonAttribute)
                {
                    ignoreProperty = true;
                }
                else if (attrib is StringKeyAttribute)
                {
                    propertyName = (attrib as StringKeyAttribute).GetValue();
                }
            }

            if (ignoreProperty)
            {
                continue;
            }

            output.AddIfAbsent(propertyName, memberData);
        }

        FieldInfo[] fields = argType.GetFields(BindingFlags.Instance | BindingFlags.Public);

        foreach (FieldInfo info in fields)
        {
            MemberData memberData = CreateMemberData(info.FieldType, info.Name);
            memberData.Setter = TypeReflectionCache.CreateFieldSetter(argType, info);
            memberData.Getter = TypeReflectionCache.CreateFieldGetter(argType, info);

            ignoreField = false;
            fieldName = info.Name;

            object[] attributes = info.GetCustomAttributes(false);

            foreach (object attrib in attributes)
            {
                if (attrib is SingletonAttribute)
                {
                    ignoreField = true;
                }
                else if (attrib is StringKeyAttribute)
                {
                    fieldName = (attrib as StringKeyAttribute).GetValue();
                }
            }

            if (ignoreField)
            {
                continue;
            }

            output.AddIfAbsent(fieldName, memberData);
        }

        memberCache.AddIfAbsent(argTypeName, output);

        return output;
    }

    private MemberData CreateMemberData(Type argType, string argName)
    {
        MemberData memberData = new MemberData();

        memberData.Initialized = true;
        memberData.CanWrite = true;
        memberData.MemberType = argType;
        memberData.Name = argName;

        memberData.IsDictionary = argType.Name.Contains(StringTable.igx(-474698388));

        if (memberData.IsDictionary)
        {
            memberData.GenericArguments = argType.GetGenericArguments();
        }

        memberData.IsNullable = TypeExtensions.IsValue(argType);
        memberData.IsGenericType = TypeExtensions.IsGeneric(argType);
        memberData.IsArray = argType.IsArray;

        if (memberData.IsArray)
        {
            memberData.ElementType = argType.GetElementType();
        }

        if (memberData.IsGenericType)
        {
            memberData.ElementType = argType.GetGenericArguments()[0];
        }

        memberData.IsByteArray = argType == typeof(byte[]);
        memberData.IsGuid = argType == typeof(Guid) || argType == typeof(Nullable<Guid>);
        memberData.UnderlyingType = this.GetUnderlyingType(argType);
        memberData.IsEnum = TypeExtensions.IsEnumeration(argType);
        memberData.IsDateTime = argType == typeof(DateTime) || argType == typeof(Nullable<DateTime>);
        memberData.IsInteger = argType == typeof(int) || argType == typeof(Nullable<int>);
        memberData.IsLong = argType == typeof(long) || argType == typeof(Nullable<long>);
        memberData.IsString = argType == typeof(string);
        memberData.IsBoolean = argType == typeof(bool) || argType == typeof(Nullable<bool>);
        memberData.IsClass = TypeExtensions.IsClassType(argType);

        if (memberData.IsDictionary && memberData.GenericArguments.Length > 0 && memberData.GenericArguments[0] == typeof(string))
        {
            memberData.HasStringKeys = true;
        }

        return memberData;
    }

    private object ConvertValue(object argValue, Type argPropertyType)
    {
        if (argPropertyType == typeof(int))
        {
            return (int)(long)argValue;
        }

        if (argPropertyType == typeof(long))
        {
            return (long)argValue;
        }

        if (argPropertyType == typeof(string))
        {
            return (string)argValue;
        }

        if (argPropertyType == typeof(Guid))
        {
            return ParseGuid((string)argValue);
        }

        if (TypeExtensions.IsEnumeration(argPropertyType))
        {
            return ParseEnum(argPropertyType, (string)argValue);
        }

        if (argValue is string && argPropertyType == typeof(DateTime))
        {
            return ParseDateTimeValue(argValue as string);
        }

        return Convert.ChangeType(argValue, argPropertyType, CultureInfo.InvariantCulture);
    }

    private object ConvertList(object argValue, Type argPropertyType)
    {
        object jsonValue;
        Type[] genericTypes = argPropertyType.GetGenericArguments();

        IList list = (IList)TypeReflectionCache.Instance.CreateInstance(argPropertyType);

        foreach (object item in (IList)argValue)
        {
            useTypeAliases = false;
            jsonValue = item;

            if (item is Dictionary<string, object>)
            {
                jsonValue = this.PopulateObject(item as Dictionary<string, object>, null, genericTypes[0], null);
            }
            else
            {
                jsonValue = this.ConvertValue(item, genericTypes[0]);
            }

            list.Add(jsonValue);
        }

        return list;
    }

    private object ConvertDictionary(object argValue, Type argPropertyType)
    {
        Type[] genericTypes = argPropertyType.GetGenericArguments();

        if (argValue is Dictionary<string, object>)
        {
            object currentValue;
            IDictionary returnList = (IDictionary)TypeReflectionCache.Instance.CreateInstance(argPropertyType);
            object jsonKey;

            foreach (KeyValuePair<string, object> item in (Dictionary<string, object>)argValue)
            {
                jsonKey = this.ConvertValue(item.Key, genericTypes[0]);

                if (item.Value is Dictionary<string, object>)
                {
                    currentValue = this.PopulateObject(item.Value as Dictionary<string, object>, null, genericTypes[1], null);
                }
                else if (item.Value is List<object>)
                {
                    currentValue = this.CreateArray(item.Value as List<object>, typeof(object), typeof(object), null);
                }
                else
                {
                    currentValue = this.ConvertValue(item.Value, genericTypes[1]);
                }

                returnList.Add(jsonKey, currentValue);
            }

            return returnList;
        }

        if (argValue is List<object>)
        {
            return this.CreateDictionary(argValue as List<object>, argPropertyType, genericTypes, null);
        }

        return null;
    }

    private object PopulateObject(Dictionary<string, object> argValue, Dictionary<string, object> argTypeAliases, Type argPropertyType, object argAnObject)
    {
        object jsonProperty, result, originalObject;
        string propKey;
        object originalKey = string.Empty;
        SyncDictionary<string, MemberData> jsonKeys;
        bool hasType;
        object aliasName;
        string cachedTypeFullName;

        if (argValue.TryGetValue(StringTable.igx(-474698371), out originalKey))
        {
            useTypeAliases = true;
            argTypeAliases = new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> keys in (Dictionary<string, object>)originalKey)
            {
                argTypeAliases.Add((string)keys.Value, keys.Key);
            }
        }

        hasType = argValue.TryGetValue(StringTable.igx(-474698418), out originalKey);

        if (hasType)
        {
            if (useTypeAliases)
            {
                aliasName = string.Empty;

                if (argTypeAliases.TryGetValue((string)originalKey, out aliasName))
                {
                    originalKey = aliasName;
                }
            }

            argPropertyType = TypeReflectionCache.Instance.GetTypeByName((string)originalKey);
        }

        if (argPropertyType == null)
        {
            throw new Exception(StringTable.igx(-474698406));
        }

        cachedTypeFullName = argPropertyType.FullName;
        originalObject = argAnObject;

        if (originalObject == null)
        {
            originalObject = TypeReflectionCache.Instance.CreateInstance(argPropertyType);
        }

        jsonKeys = this.GetMembers(argPropertyType, cachedTypeFullName);

        foreach (string key in argValue.Keys)
        {
            propKey = key;

            if (current.canRecall)
            {
                propKey = propKey.ToLower();
            }

            if (propKey == StringTable.igx(-474698458))
            {
                this.ApplyTypedMembers(originalObject, jsonKeys, (Dictionary<string, object>)argValue[propKey]);

                continue;
            }

            MemberData jsonInfo;

            if (!jsonKeys.TryGet(propKey, out jsonInfo))
            {
                continue;
            }

            if (jsonInfo.Initialized && jsonInfo.CanWrite)
            {
                jsonProperty = argValue[propKey];

                if (jsonProperty != null)
                {
                    result = null;

                    if (jsonInfo.IsInteger)
                    {
                        result = (int)(long)jsonProperty;
                    }
                    else if (jsonInfo.IsLong)
                    {
                        result = (long)jsonProperty;
                    }
                    else if (jsonInfo.IsString)
                    {
                        result = (string)jsonProperty;
                    }
                    else if (jsonInfo.IsBoolean)
                    {
                        result = (bool)jsonProperty;
                    }
                    else if (jsonInfo.IsGenericType && !jsonInfo.IsNullable && !jsonInfo.IsDictionary && jsonProperty is List<object>)
                    {
                        result = this.CreateList((List<object>)jsonProperty, jsonInfo.MemberType, jsonInfo.ElementType, argTypeAliases);
                    }
                    else if (jsonInfo.IsByteArray)
                    {
                        result = Convert.FromBase64String((string)jsonProperty);
                    }
                    else if (jsonInfo.IsArray && !jsonInfo.IsNullable)
                    {
                        result = this.CreateArray((List<object>)jsonProperty, jsonInfo.MemberType, jsonInfo.ElementType, argTypeAliases);
                    }
                    else if (jsonInfo.IsGuid)
                    {
                        result = ParseGuid((string)jsonProperty);
                    }
                    else if (jsonInfo.HasStringKeys)
                    {
                        result = this.CreateStringKeyDictionary((Dictionary<string, object>)jsonProperty, jsonInfo.MemberType, jsonInfo.GenericArguments, argTypeAliases);
                    }
                    else if (jsonInfo.IsDictionary)
                    {
                        result = this.CreateDictionary((List<object>)jsonProperty, jsonInfo.MemberType, jsonInfo.GenericArguments, argTypeAliases);
                    }
                    else if (jsonInfo.IsEnum)
                    {
                        result = ParseEnum(jsonInfo.MemberType, (string)jsonProperty);
                    }
                    else if (jsonInfo.IsDateTime)
                    {
                        result = ParseDateTimeValue((string)jsonProperty);
                    }
                    else if (jsonInfo.IsClass && jsonProperty is Dictionary<string, object>)
                    {
                        result = this.PopulateObject((Dictionary<string, object>)jsonProperty, argTypeAliases, jsonInfo.MemberType, jsonInfo.Getter(originalObject));
                    }
                    else if (jsonInfo.IsNullable)
                    {
                        result = this.ConvertValue(jsonProperty, jsonInfo.UnderlyingType);
                    }
                    else if (jsonProperty is List<object>)
                    {
                        result = this.CreateArray((List<object>)jsonProperty, jsonInfo.MemberType, typeof(object), argTypeAliases);
                    }
                    else
                    {
                        result = jsonProperty;
                    }

                    originalObject = jsonInfo.Setter(originalObject, result);
                }
            }
        }

        return originalObject;
    }

    private void ApplyTypedMembers(object argInstance, SyncDictionary<string, MemberData> argMembers, Dictionary<string, object> argJson)
    {
        object value;
        Type forcedType;

        foreach (KeyValuePair<string, object> item in argJson)
        {
            MemberData member = argMembers[item.Key];
            value = member.Getter(argInstance);
            forcedType = Type.GetType((string)item.Value);

            if (forcedType == typeof(Guid))
            {
                member.Setter(argInstance, ParseGuid((string)value));
            }
        }
    }

    private long ParseNumber(string argString)
    {
        long result = 0;
        bool negative = false;
        char currentChar;

        for (int i = 0; i < argString.Length; i++)
        {
            currentChar = argString[i];

            if (currentChar == '-')
            {
                negative = true;
            }
            else if (currentChar == '+')
            {
                negative = false;
            }
            else
            {
                result *= 10;
                result += currentChar - '0';
            }
        }

        long outputValue;

        if (negative)
        {
            outputValue = -result;
        }
        else
        {
            outputValue = result;
        }

        return outputValue;
    }

    private object ParseEnum(Type argType, string argS)
    {
        return Enum.Parse(argType, argS, true);
    }

    private Guid ParseGuid(string argString)
    {
        if (argString.Length > 30)
        {
            return new Guid(argString);
        }

        return new Guid(Convert.FromBase64String(argString));
    }

    public DateTime ParseDateTime(string argValue)
    {
        return ParseDateTimeValue(argValue);
    }

    private DateTime ParseDateTimeValue(string argValue)
    {
        bool isUtc = false;

        int year = (int)ParseNumber(argValue.Substring(0, 4));
        int month = (int)ParseNumber(argValue.Substring(5, 2));
        int day = (int)ParseNumber(argValue.Substring(8, 2));
        int hour = (int)ParseNumber(argValue.Substring(11, 2));
        int minute = (int)ParseNumber(argValue.Substring(14, 2));
        int second = (int)ParseNumber(argValue.Substring(17, 2));
        int millis = (int)ParseNumber(argValue.Substring(20, 3));

        if (argValue.EndsWith(StringTable.igx(-474698435)))
        {
            isUtc = true;
        }

        if (!current.canGather && !isUtc)
        {
            return new DateTime(year, month, day, hour, minute, second, millis);
        }

        return new DateTime(year, month, day, hour, minute, second, millis, DateTimeKind.Utc);
    }

    private object CreateArray(List<object> argJsonObjects, Type argProperty, Type argElementType, Dictionary<string, object> argTypeAliases)
    {
        Array array = Array.CreateInstance(argElementType, argJsonObjects.Count);

        for (int i = 0; i < argJsonObjects.Count; i++)
        {
            object currentObject = argJsonObjects[i];

            if (currentObject is IDictionary)
            {
                array.SetValue(this.PopulateObject((Dictionary<string, object>)currentObject, argTypeAliases, argElementType, null), i);
            }
            else if (argElementType.IsArray && currentObject is List<object>)
            {
                array.SetValue(this.CreateArray(currentObject as List<object>, argElementType, argElementType.GetElementType(), argTypeAliases), i);
            }
            else
            {
                array.SetValue(this.ConvertValue(currentObject, argElementType), i);
            }
        }

        return array;
    }

    private object CreateList(List<object> argJsonObjects, Type argProperty, Type argElementType, Dictionary<string, object> argTypeAliases)
    {
        IList newList = (IList)TypeReflectionCache.Instance.CreateInstance(argProperty);

        foreach (object item in argJsonObjects)
        {
            if (item is IDictionary)
            {
                newList.Add(this.PopulateObject((Dictionary<string, object>)item, argTypeAliases, argElementType, null));
            }
            else if (item is List<object>)
            {
                newList.Add(((List<object>)item).ToArray());
            }
            else
            {
                newList.Add(this.ConvertValue(item, argElementType));
            }
        }

        return newList;
    }

    private object CreateStringKeyDictionary(Dictionary<string, object> argJsonObjKeyValues, Type argDictionaryType, Type[] argGenericArguments, Dictionary<string, object> argTypeAliases)
    {
        Type genValueType;
        object valueValue;
        IDictionary tmpObject = (IDictionary)TypeReflectionCache.Instance.CreateInstance(argDictionaryType);

        genValueType = null;

        if (argGenericArguments != null)
        {
            genValueType = argGenericArguments[1];
        }

        string keyValue;

        foreach (KeyValuePair<string, object> entry in argJsonObjKeyValues)
        {
            keyValue = entry.Key;
            valueValue = null;

            if (entry.Value is Dictionary<string, object>)
            {
                valueValue = this.PopulateObject((Dictionary<string, object>)entry.Value, argTypeAliases, genValueType, null);
            }
            else
            {
                valueValue = this.ConvertValue(entry.Value, genValueType);
            }

            tmpObject.Add(keyValue, valueValue);
        }

        return tmpObject;
    }

    private object CreateDictionary(List<object> argJsonObjects, Type argPropertyType, Type[] argGenericArguments, Dictionary<string, object> argTypeAliases)
    {
        object key;
        object value;
        Type genKeyType;
        Type genValueType;
        IDictionary dictionary = (IDictionary)TypeReflectionCache.Instance.CreateInstance(argPropertyType);

        genKeyType = null;
        genValueType = null;

        if (argGenericArguments != null)
        {
            genKeyType = argGenericArguments[0];
            genValueType = argGenericArguments[1];
        }

        foreach (Dictionary<string, object> item in argJsonObjects)
        {
            key = item[StringTable.igx(-474698443)];
            value = item[StringTable.igx(-474612996)];

            if (key is Dictionary<string, object>)
            {
                key = this.PopulateObject((Dictionary<string, object>)key, argTypeAliases, genKeyType, null);
            }
            else
            {
                key = this.ConvertValue(key, genKeyType);
            }

            if (value is Dictionary<string, object>)
            {
                value = this.PopulateObject((Dictionary<string, object>)value, argTypeAliases, genValueType, null);
            }
            else
            {
                value = this.ConvertValue(value, genValueType);
            }

            dictionary.Add(key, value);
        }

        return dictionary;
    }

    private Type GetUnderlyingType(Type argType)
    {
        if (TypeExtensions.IsGeneric(argType) && argType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
        {
            return argType.GetGenericArguments()[0];
        }

        return argType;
    }
}

internal static class BitMaskTable
{
    internal static readonly int[] Masks = new int[]
    {
        0, 1, 3, 7, 15, 31, 63, 127, 255, 511, 1023, 2047, 4095, 8191, 16383, 32767, 65535
    };
}

public sealed class ServerStatus
{
    [StringKey("host")]
    public string Host;
    [StringKey("ips")]
    public string[] Ips;
    [StringKey("ttl")]
    public int Ttl;
    [StringKey("origin_ttl")]
    public int OriginTtl;

    public ServerStatus()
    {
    }
}
