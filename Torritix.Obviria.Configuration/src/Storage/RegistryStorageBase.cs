using System;
using System.Reflection;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Maps typed settings to registry kinds. Small integers, float and uint are stored as DWord.
    /// long, ulong and double are stored as QWord. Text, dates, spans and enums are stored as
    /// String, and arrays as MultiString of strings. null is stored as a marker string.
    /// </summary>
    public abstract class RegistryStorageBase : ConfigStorage
    {
        /// <summary>
        /// The string representation of the <c>null</c>
        /// </summary>
        /// <remarks>
        /// Due to a fact that registry values does not support NULL registry type this placeholder is used for the
        /// case of storing <c>null</c> values in the registry
        /// </remarks>
        private const string NULL_VALUE = "NULL-B27CDAF2-8694-4580-90EE-C1D6FB311A96";
        /// <summary>
        /// The Default value for all properties
        /// </summary>
        private const string DEFAULT_VALUE = "DEFAULT-D5A6142A-B230-413C-BEEF-6889DCB4B170";
        /// <summary>
        /// The map of the currently supported registry value kinds
        /// </summary>
        protected enum LocalRegistryValueKind
        {
            /// <summary>
            /// The numbers must stay equal to Microsoft.Win32.RegistryValueKind, because
            /// RegistryStorage casts between the two.
            /// </summary>
            None = -1,
            Unknown = 0,
            String = 1,
            ExpandString = 2,
            Binary = 3,
            DWord = 4,
            MultiString = 7,
            QWord = 11
        } ;
        /// <summary>
        /// The root path of the storage
        /// </summary>
        private readonly string _RootKey;
        /// <summary>
        /// The case map of the supported single value types
        /// </summary>
        private static readonly CaseMap<Type> _SingleValueTypeCaseMap = new CaseMap<Type>(typeof(uint),
                                                                                          typeof(ulong),
                                                                                          typeof(IntPtr),
                                                                                          typeof(UIntPtr),
                                                                                          typeof(Single),
                                                                                          typeof(Double),
                                                                                          typeof(DateTime),
                                                                                          typeof(TimeSpan));
        /// <summary>
        /// The case map of the supported registry array types
        /// </summary>
        private static readonly CaseMap<Type> _ArrayValueTypeCaseMap = new CaseMap<Type>(typeof(bool),
                                                                                         typeof(byte),
                                                                                         typeof(sbyte),
                                                                                         typeof(short),
                                                                                         typeof(ushort),
                                                                                         typeof(int),
                                                                                         typeof(char),
                                                                                         typeof(float),
                                                                                         typeof(uint),
                                                                                         typeof(long),
                                                                                         typeof(ulong),
                                                                                         typeof(double),
                                                                                         typeof(IntPtr),
                                                                                         typeof(UIntPtr),
                                                                                         typeof(string),
                                                                                         typeof(DateTime),
                                                                                         typeof(TimeSpan));

        protected abstract object GetRegistryValue(string compositePath, object defaultValue);
        protected abstract void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType);
        protected abstract void DeleteRegistryValue(string compositePath);


        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryStorageBase"/> class.
        /// </summary>
        /// <param name="rootKey">The path to the root registry key.</param>
        protected RegistryStorageBase(string rootKey)
        {
            // The trailing separator is trimmed. Keys appended later are therefore expected to
            // begin with a backslash.
            _RootKey = (string)new Path<BackSlash>(rootKey).TrimEnd();
        }

        /// <summary>
        /// Checks whether or not the given type of value can be stored by this
        /// <see cref="ConfigStorage"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <returns>
        /// <c>true</c> if the given type of value can be stored; otherwise <c>false</c>.
        /// </returns>
        protected sealed override bool CanStore<T>()
        {
            var argType = typeof (T);
            // Accepts primitives, enums, string, DateTime and TimeSpan, one-dimensional arrays of these,
            // and nullable forms of them. Nullable arrays and jagged arrays are rejected.
            if (!IsSimpleType<T>(argType)
                && !(argType.IsArray && argType.HasElementType && argType.GetArrayRank() == 1 && IsSimpleType<T>(argType.GetElementType())))
            {
                if (argType.GetTypeInfo().IsGenericType && (argType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                {
                    var genericArgs = argType.GetGenericArguments();
                    if (genericArgs.Length == 1)
                    {
                        return IsSimpleType<T>(genericArgs[0]);
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Performs actual work of attempting to get a value
        /// </summary>
        /// <typeparam name="T">The type of the value to be retrieved.</typeparam>
        /// <param name="fullKey">The sunk key the value is expected to be stored under.</param>
        /// <param name="value">
        /// When this method returns, if a value has been found in the storage, contains the value;
        /// otherwise <c>null</c>.
        /// </param>
        /// <returns><c>true</c> if stored value found in the storage</returns>
        /// <remarks>
        /// This method performs actual work of attempting to retrieve the stored value. No checks for parameters validity
        /// are performed as this method is for the internal use only. The appropriate checks are supposed to be performed
        /// in advance.
        /// </remarks>
        protected sealed override bool DoTryGetValue<T>(string fullKey, out T value)
        {
            var compositeKey = _RootKey + fullKey;
            // A sentinel default tells "absent" apart from any real stored value, including the
            // null marker.
            object regValue = GetRegistryValue(compositeKey, DEFAULT_VALUE);
            if (regValue.Equals(DEFAULT_VALUE))
            {
                value = default(T);
                return false;
            }
            if (typeof(T).IsArray && typeof(T).HasElementType)
            {
                string sValue;
                string[] aValue;
                Type elementType = typeof(T).GetElementType();
                // A plain string in place of an array is valid only as the null marker written for
                // a null array.
                if ((sValue = regValue as string) != null)
                {
                    if (sValue == NULL_VALUE)
                    {
                        value = default(T);
                    }
                    else
                    {
                        throw new StorageIntegrityException(
                            string.Format("Unexpected string value '{0}' for the array of '{1}' types",
                                          sValue, elementType.FullName));
                    }
                }
                else if ((aValue = regValue as string[]) != null)
                {
                    // An empty MultiString gives an empty array, not null.
                    var result = Array.CreateInstance(elementType, aValue.Length);
                    if (aValue.Length > 0)
                    {
                        System.Func<string, object> converter;
                        // An element type missing from the map, such as an enum, makes the indexer
                        // return something with no matching case, which ends in the default
                        // branch.
                        switch ((uint) _ArrayValueTypeCaseMap[elementType])
                        {
                            case 0: //case typeof (bool):
                                converter = item => Boolean.Parse(item);
                                break;
                            case 1: //case typeof(byte):
                                converter = item => Byte.Parse(item);
                                break;
                            case 2: //case typeof(sbyte):
                                converter = item => SByte.Parse(item);
                                break;
                            case 3: //case typeof(short):
                                converter = item => Int16.Parse(item);
                                break;
                            case 4: //case typeof(ushort):
                                converter = item => UInt16.Parse(item);
                                break;
                            case 5: //case typeof(int):
                                converter = item => Int32.Parse(item);
                                break;
                            case 6: //case typeof(char):
                                converter = item => Char.Parse(item);
                                break;
                            case 7: //case typeof(float):
                                converter = item => Single.Parse(item);
                                break;
                            case 8: //case typeof(uint):
                                converter = item => UInt32.Parse(item);
                                break;
                            case 9: //case typeof(long):
                                converter = item => Int64.Parse(item);
                                break;
                            case 10: //case typeof(ulong):
                                converter = item => UInt64.Parse(item);
                                break;
                            case 11: //case typeof(double):
                                converter = item => Double.Parse(item);
                                break;
                            case 12: //case typeof(IntPtr):
                                // Array pointers are parsed as 64-bit values and then narrowed to
                                // the pointer size of the process.
                                converter = item => new IntPtr(Int64.Parse(item));
                                break;
                            case 13: //case typeof(UIntPtr):
                                converter = item => new UIntPtr(UInt32.Parse(item));
                                break;
                            case 14: //case typeof(string):
                                // Only string items are checked for the null marker. Other element
                                // types would fail to parse it.
                                converter = item => (item == NULL_VALUE) ? null : ConvertEx.ChangeType(item, elementType);
                                break;
                            case 15: //case typeof(DateTime):
                                converter = item => DateTime.Parse(item);
                                break;
                            case 16: //case typeof(TimeSpan):
                                converter = item => TimeSpan.Parse(item);
                                break;
                            default:
                                // Enums are written by name and parsed back by name.
                                if (elementType.GetTypeInfo().IsEnum)
                                {
                                    converter = item => Enum.Parse(elementType, item);
                                    break;
                                }
                                // Other element types are not expected here.
                                throw new ArgumentOutOfRangeException("elementType");
                        }

                        for (int i = 0; i < aValue.Length; i++)
                        {
                            result.SetValue(converter(aValue[i]), i);
                        }
                    }

                    value = (T) (object) result;
                }
                else
                {
                    throw new StorageIntegrityException(string.Format("Unexpected '{0}' registry type", regValue.GetType().FullName));
                }
            }
            else
            {
                object propValue;
                // Types not in the map, such as int, bool, string and enums, use the default
                // branch. The stored value is passed to ChangeType as read.
                switch ((uint) _SingleValueTypeCaseMap[typeof(T)])
                {
                    case 0: // case typeof(uint):
                        // The registry returns DWord as int and QWord as long. The casts restore
                        // the unsigned bit pattern, for example -1 becomes 4294967295.
                        propValue = (uint)(int)regValue;
                        break;
                    case 1: // case typeof(ulong):
                        propValue = (ulong)(long)regValue;
                        break;
                    case 2: // case typeof(IntPtr):
                        switch (IntPtr.Size)
                        {
                            case 4:
                                propValue = new IntPtr((int)regValue);
                                break;
                            case 8:
                                propValue = new IntPtr((long)regValue);
                                break;
                            default:
                                throw new InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}", UIntPtr.Size));
                        }
                        break;
                    case 3: // case typeof(UIntPtr):
                        switch (UIntPtr.Size)
                        {
                            case 4:
                                propValue = new UIntPtr((uint)(int)regValue);
                                break;
                            case 8:
                                propValue = new UIntPtr((ulong)(long)regValue);
                                break;
                            default:
                                throw new InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));
                        }
                        break;
                    case 4: // case typeof(float):
                        // The bits are reinterpreted, not converted numerically. 1.0f is stored as
                        // DWord 1065353216.
                        propValue = BitConverter.ToSingle(BitConverter.GetBytes((int)regValue), 0);
                        break;
                    case 5: // case typeof(double):
                        propValue = BitConverter.ToDouble(BitConverter.GetBytes((long)regValue), 0);
                        break;
                    case 6: // case typeof(DateTime):
                        propValue = DateTime.Parse((string)regValue);
                        break;
                    case 7: // case typeof(TimeSpan):
                        propValue = TimeSpan.Parse((string)regValue);
                        break;
                    default:
                        // A null marker read for a value type makes ChangeType receive null. The
                        // result for that type depends on ConvertEx.
                        propValue = regValue.Equals(NULL_VALUE) ? null : regValue;
                        break;
                }

                // Enums stored as names rely on ConvertEx to parse them back.
                value = (T)ConvertEx.ChangeType(propValue, typeof(T));
            }
           
            return true;
        }

        /// <summary>
        /// Performs actual storage setting operation
        /// </summary>
        /// <typeparam name="T">The type of the value to be stored.</typeparam>
        /// <param name="fullKey">The sunk key to which the key must be stored.</param>
        /// <param name="value">The value to be stored.</param>
        /// <remarks>
        /// This method performs actual work of setting the stored value. No checks for parameters validity
        /// are performed as this method is for the internal use only. The appropriate checks are supposed to be performed
        /// in advance.
        /// </remarks>
        protected sealed override void DoSet<T>(string fullKey, T value)
        {
            var compositeKey = _RootKey + fullKey;

            var type = typeof (T);
            if (type.IsArray && type.HasElementType)
            {
                if (value != null)
                {
                    // Each element becomes a string. Dates and spans use the same formats as
                    // single values, so the parsers can read them back.
                    var srcValue = (Array)(object)value;
                    var trgValue = new string[srcValue.Length];
                    for (int i = 0; i < srcValue.Length; i++)
                    {
                        var element = srcValue.GetValue(i);
                        switch (element)
                        {
                            case DateTime date:
                                // The "s" format drops fractional seconds and the Kind, so reading
                                // back loses sub-second precision. For example
                                // 2020-01-02T03:04:05.
                                trgValue[i] = date.ToString("s");
                                break;
                            case TimeSpan span:
                                // A TimeSpan of 1 day 2 h 3 min 4 s gives "1.02:03:04.0000000".
                                // Negative spans get a leading minus sign.
                                trgValue[i] = ConvertEx.ToText(span);
                                break;
                            case null:
                                trgValue[i] = NULL_VALUE;
                                break;
                            default:
                                // Convert.ToString uses the current culture, and the parsers on
                                // read do too. Changing the culture between a write and a read can
                                // break floating-point values.
                                trgValue[i] = Convert.ToString(element);
                                break;
                        }
                    }
                    SetRegistryValue(compositeKey, trgValue, LocalRegistryValueKind.MultiString);
                }
                else // Even if the actual value will be marked as null expect more for future
                {
                    // A null array is written as a single marker string. Reading recognises it and
                    // returns null.
                    SetRegistryValue(compositeKey, NULL_VALUE, LocalRegistryValueKind.String);
                }
            }
            else
            {
                object propValue;
                LocalRegistryValueKind registryValueKind;

                // The pattern switch runs on the runtime value, so a null value of any type T
                // takes the null case.
                switch (value)
                {
                    case bool _:
                    case byte _:
                    case sbyte _:
                    case short _:
                    case ushort _:
                    case int _:
                    case char _:
                        registryValueKind = LocalRegistryValueKind.DWord;
                        // These are boxed as their own types, not as int. Conversion to DWord is
                        // left to the registry helper.
                        propValue = value;
                        break;
                    case float typedValue:
                        registryValueKind = LocalRegistryValueKind.DWord;
                        // Stores the float's raw bits, which DoTryGetValue reverses with
                        // BitConverter.ToSingle.
                        propValue = BitConverter.ToInt32(BitConverter.GetBytes(typedValue), 0);
                        break;
                    case uint typedValue:
                        registryValueKind = LocalRegistryValueKind.DWord;
                        // Unchecked conversion, so uint.MaxValue is stored as -1 and restored on
                        // read.
                        propValue = (int) typedValue;
                        break;
                    case long _:
                        registryValueKind = LocalRegistryValueKind.QWord;
                        propValue = value;
                        break;
                    case ulong typedValue:
                        registryValueKind = LocalRegistryValueKind.QWord;
                        propValue = (long) typedValue;
                        break;
                    case double typedValue:
                        registryValueKind = LocalRegistryValueKind.QWord;
                        propValue = BitConverter.ToInt64(BitConverter.GetBytes(typedValue), 0);
                        break;
                    case IntPtr typedValue:
                        switch (IntPtr.Size)
                        {
                            case 4:
                                registryValueKind = LocalRegistryValueKind.DWord;
                                propValue = typedValue.ToInt32();
                                break;
                            case 8:
                                registryValueKind = LocalRegistryValueKind.QWord;
                                propValue = typedValue.ToInt64();
                                break;
                            default:
                                throw new InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}", IntPtr.Size));
                        }
                        break;
                    case UIntPtr typedValue:
                        switch (UIntPtr.Size)
                        {
                            case 4:
                                registryValueKind = LocalRegistryValueKind.DWord;
                                propValue = (int) typedValue.ToUInt32();
                                break;
                            case 8:
                                registryValueKind = LocalRegistryValueKind.QWord;
                                propValue = (long) typedValue.ToUInt64();
                                break;
                            default:
                                throw new InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));
                        }
                        break;
                    case string _:
                        registryValueKind = LocalRegistryValueKind.String;
                        propValue = value;
                        break;
                    case DateTime dateTime:
                        registryValueKind = LocalRegistryValueKind.String;
                        propValue = dateTime.ToString("s");
                        break;
                    case TimeSpan timeSpan:
                        registryValueKind = LocalRegistryValueKind.String;
                        propValue = ConvertEx.ToText(timeSpan);
                        break;
                    // Enums are written by name. Combined flags are written in comma-joined form
                    // such as "A, B".
                    case Enum @enum:
                        registryValueKind = LocalRegistryValueKind.String;
                        propValue = @enum.ToString();
                        break;
                    case null:
                        registryValueKind = LocalRegistryValueKind.String;
                        propValue = NULL_VALUE;
                        break;
                    default:
                        throw new StorageIntegrityException(string.Format("Unexpected value type '{0}'", type.FullName));
                }

                SetRegistryValue(compositeKey, propValue, registryValueKind);
            }
        }

        /// <summary>
        /// Performs actual removing of a stored value
        /// </summary>
        /// <param name="fullKey">The sunk key the value is stored under.</param>
        /// 
        /// <remarks>
        /// This method performs actual work of removing the specified stored value. No checks for unknown key or
        /// whether a given value even exists are performed as this method is for the internal use only. The appropriate
        /// checks are supposed to be performed in advance.
        /// </remarks>
        protected sealed override void DoRemove(string fullKey)
        {
            var compositeKey = _RootKey + fullKey;
            DeleteRegistryValue(compositeKey);
        }

        /// <summary>
        /// T is unused. Only argType is examined.
        /// </summary>
        internal static bool IsSimpleType<T>(Type argType)
        {
            var typeInfo = argType.GetTypeInfo();
            return typeInfo.IsPrimitive
                   || typeInfo.IsEnum
                   || argType == typeof (string)
                   || argType == typeof (DateTime)
                   || argType == typeof (TimeSpan);
        }
    }
}
