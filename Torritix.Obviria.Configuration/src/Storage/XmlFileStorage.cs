/*
 * Persists configuration values in an XML document held in memory and written back to a file. Each
 * key is split into segments that map to nested Group elements ending in a Property element. That
 * Property element's single child is either a Value element or a ValueList of Value elements.
 * Reads, writes and removals work on the in-memory document under a lock on it. Each write or
 * removal then starts a background save that copies the document and replaces the file through a
 * temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Threading;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Stores properties as a nested elements inside an XML file.
    /// </summary>
    public sealed class XmlFileStorage : ConfigStorage
    {
        private readonly string _FilePathName;
        /// <summary>
        /// Save writes the document here first; the real file is deleted and replaced only after
        /// this copy has been fully written.
        /// </summary>
        private readonly string _TemporaryPathName;
        private readonly XDocument _Document;
        /// <summary>
        /// Counts Save calls that have not yet finished; Save uses it to let at most two of them go
        /// on to write.
        /// </summary>
        private int _SaveCounter;
        /// <summary>
        /// Held by Save, through EnterAsync, around each copy-and-write so that saves touch the
        /// temporary and target files one after another.
        /// </summary>
        private readonly LockAsync _SaveSync = new LockAsync();

        /// <summary>
        /// Create instance of XmlFileStorage for the specified XML file.
        /// </summary>
        /// <param name="filePathName">Path and name of the XML file.</param>
        public XmlFileStorage(string filePathName)
        {
            if (filePathName == null)
                throw new ArgumentNullException("filePathName");
            if (filePathName == String.Empty)
                throw new ArgumentException("Path and name must not be empty", "filePathName");

            _FilePathName = filePathName;
            _TemporaryPathName = filePathName + ".tmp";
            // A missing file is not an error: storage starts from an empty Configuration root, and
            // the first save creates the file.
            if (File.Exists(filePathName))
                _Document = XDocument.Load(filePathName);
            else
                _Document = new XDocument(new XElement("Configuration"));
        }

        /// <summary>
        /// ParseValue switches on the index this map yields, handling 0, 1 and 2 as TimeSpan,
        /// IntPtr and UIntPtr in the order given here; any other result falls to generic
        /// conversion.
        /// </summary>
        private static readonly CaseMap<Type> _ValueTypeCaseMap = new CaseMap<Type>(typeof(TimeSpan), typeof(IntPtr), typeof(UIntPtr));

        /// <summary>
        /// Accepts primitives, which include IntPtr and UIntPtr, plus enums, String, DateTime and
        /// TimeSpan; these are the types written as a single Value element.
        /// </summary>
        internal static Boolean IsSimpleType<T>(Type argType)
        {
            var typeInfo = argType.GetTypeInfo();
            return typeInfo.IsPrimitive
                || typeInfo.IsEnum
                || argType == typeof(String)
                || argType == typeof(DateTime)
                || argType == typeof(TimeSpan);
        }

        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override Boolean CanStore<T>()
        {
            // Only typeof(T) decides: int, int[] and int? are accepted, while int[,], List<int> or
            // a class type are refused.
            var type = typeof(T);
            if (IsSimpleType<T>(type))
                return true;
            // Only single-dimension arrays of simple elements qualify, because they are stored as
            // a flat ValueList.
            if (type.IsArray && type.HasElementType && type.GetArrayRank() == 1)
            {
                var elementType = type.GetElementType();
                if (IsSimpleType<T>(elementType))
                    return true;
            }
            else if (type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var enArgs = type.GetGenericArguments();
                if (enArgs.Length == 1)
                {
                    return IsSimpleType<T>(enArgs[0]);
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the key's segments from the root: every segment before the last must match a Group
        /// element and the last a Property element, each by its Name attribute. With ensure set,
        /// missing elements are created on the way, so segments A, B, C yield Group A, Group B,
        /// Property C under the root. Without ensure, the walk returns null at the first missing
        /// element.
        /// </summary>
        private struct PropertyElementFinder
        {
            private readonly String[] _Path;
            private readonly int _LastIndex;
            private readonly bool _Ensure;

            public PropertyElementFinder(String[] path, bool ensure)
            {
                _Path = path;
                _LastIndex = path.Length - 1;
                _Ensure = ensure;
            }

            public XElement Execute(XElement root)
            {
                return Execute(0, root);
            }

            private XElement Execute(int index, XElement element)
            {
                var pathPart = _Path[index];
                if (index < _LastIndex)
                {
                    // Element must be a group:
                    var child = (from item in element.Elements("Group") where (String)item.Attribute("Name") == pathPart select item).FirstOrDefault();
                    if (child != null)
                        return Execute(index + 1, child);
                    else if (_Ensure)
                    {
                        child = new XElement("Group", new XAttribute("Name", pathPart));
                        element.Add(child);
                        return Execute(index + 1, child);
                    }
                    return null;
                }
                else
                {
                    // Element must be a property:
                    var child = (from item in element.Elements("Property") where (String)item.Attribute("Name") == pathPart select item).FirstOrDefault();
                    if (child != null)
                        return child;
                    else if (_Ensure)
                    {
                        child = new XElement("Property", new XAttribute("Name", pathPart));
                        element.Add(child);
                        return child;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Carries the key's path so that parse errors can name the property.
        /// </summary>
        private struct ValueReadContext<T>
        {
            public Path<BackSlash> path;
        }

        private static Object ParseValue<T>(XElement valueElement, Type valueType, ref ValueReadContext<T> context)
        {
            // A self-closing Value element, as written for a null value, gives null text rather
            // than an empty string.
            var text = valueElement.IsEmpty ? null : valueElement.Value;
            var tagName = valueElement.Name.LocalName;
            switch (tagName)
            {
                case "Value":
                    switch (_ValueTypeCaseMap[valueType])
                    {
                        case 0:
                            return TimeSpan.Parse(valueElement.Value);

                        case 1:
                            // The parsed width follows the process pointer size: Int32 for 4-byte
                            // pointers, Int64 for 8-byte ones.
                            switch (IntPtr.Size)
                            {
                                case 4:
                                    return new IntPtr(Int32.Parse(valueElement.Value));
                                case 8:
                                    return new IntPtr(Int64.Parse(valueElement.Value));
                            }
                            throw new InvalidOperationException(String.Format("Unexpected IntPtr.Size of {0}", IntPtr.Size));

                        case 2:
                            switch (UIntPtr.Size)
                            {
                                case 4:
                                    return new UIntPtr(UInt32.Parse(valueElement.Value));
                                case 8:
                                    return new UIntPtr(UInt64.Parse(valueElement.Value));
                            }
                            throw new InvalidOperationException(String.Format("Unexpected UIntPtr.Size of {0}", UIntPtr.Size));

                        default:
                            return ConvertEx.ChangeType(text, valueType);
                    }

                default:
                    // Any child tag other than Value is treated as corrupt storage.
                    throw new StorageIntegrityException(String.Format("Unexpected value tag name '{0}' for '{1}' property", tagName, context.path));
            }
        }

        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override Boolean DoTryGetValue<T>(String fullKey, out T value)
        {
            var context = default(ValueReadContext<T>);
            context.path = new Path<BackSlash>(fullKey);
            lock (_Document)
            {
                // The lookup does not create elements, so reading a missing key leaves the
                // document unchanged.
                var element = new PropertyElementFinder((String[])context.path, false).Execute(_Document.Root);
                if (element != null)
                {
                    // A property must hold exactly one child element; SingleOrDefault throws when
                    // there are several, and none leads to the integrity exception below.
                    var valueElement = element.Elements().SingleOrDefault();
                    if (valueElement != null)
                    {
                        var valueType = typeof(T);
                        switch (valueElement.Name.LocalName)
                        {
                            case "ValueList":
                                if (valueType.IsArray && valueType.HasElementType)
                                {
                                    // An empty ValueList is what DoSet writes for a null array, so
                                    // it reads back as default(T), a null array.
                                    if (valueElement.IsEmpty)
                                    {
                                        value = default(T);
                                        return true;
                                    }

                                    var elements = valueElement.Elements().ToList();
                                    var elementType = valueType.GetElementType();
                                    // Each child is parsed against the array's element type, not
                                    // T, and stored at its position in document order.
                                    var array = Array.CreateInstance(elementType, elements.Count);
                                    int index = 0;
                                    foreach (var item in elements)
                                        array.SetValue(ParseValue<T>(item, elementType, ref context), index++);

                                    value = (T)(Object)array;
                                    return true;
                                }
                                else
                                    throw new StorageIntegrityException(String.Format("Value type at '{0}' property is expected to be an array", context.path));

                            default:
                                value = (T)ParseValue<T>(valueElement, valueType, ref context);
                                return true;
                        }
                    }
                    throw new StorageIntegrityException(String.Format("Unable to find value tag for '{0}' property", context.path));
                }
                // A missing property is the only case reported as not found; a present but
                // malformed one throws instead.
                value = default(T);
                return false;
            }
        }

        internal static XElement CreateValueElement<T>(Object argValue)
        {
            var value = argValue;
            // A null value becomes an empty Value element, which ParseValue reads as null text.
            if (value != null)
            {
                if (value is TimeSpan)
                {
                    // TimeSpan is written through ConvertEx.ToText and read back with
                    // TimeSpan.Parse.
                    return new XElement("Value", ConvertEx.ToText((TimeSpan)value));
                }

                if (value is IntPtr)
                {
                    return new XElement("Value", (IntPtr)value);
                }
                if (value is UIntPtr)
                {
                    return new XElement("Value", (UIntPtr)value);
                }

                return new XElement("Value", argValue);
            }

            return new XElement("Value");
        }

        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override void DoSet<T>(String fullKey, T value)
        {
            lock (_Document)
            {
                // Missing groups and the property element are created here, so a set always has an
                // element to write into.
                var element = new PropertyElementFinder((String[])new Path<BackSlash>(fullKey), true).Execute(_Document.Root);
                if (typeof(T).IsArray)
                {
                    var valueListElement = new XElement("ValueList");
                    var array = (Array)(Object)value;
                    if (array != null)
                    {
                        foreach (var item in array)
                            valueListElement.Add(CreateValueElement<T>(item));

                        // A non-null array with no items would leave the ValueList empty; giving
                        // it empty text keeps it apart from the null case, so a zero-length array
                        // reads back as a zero-length array rather than null.
                        if (valueListElement.IsEmpty)
                            valueListElement.SetValue(String.Empty);
                    }
                    // Clearing the old child nodes keeps the one-child rule that DoTryGetValue
                    // relies on; the Name attribute stays.
                    element.RemoveNodes();
                    element.Add(valueListElement);
                }
                else
                {
                    element.RemoveNodes();
                    element.Add(CreateValueElement<T>(value));
                }
            }
            // The save is not awaited here, so the file may lag behind the in-memory document.
            TaskEx.GoOn(Save());
        }

        async private Task Save()
        {
            // Yielding first moves the work off the caller's thread before any file access.
            await ThreadPoolEx.Yield();
            try
            {
                // Only calls that raise the counter to 1 or 2 save: the first writes, and the
                // second waits on the lock and then copies the newer document. A third call
                // arriving meanwhile sees 3 and skips, because the waiting save will still capture
                // its change.
                if (Interlocked.Increment(ref _SaveCounter) <= 2)
                    using (await _SaveSync.EnterAsync().ConfigureAwait(false))
                    {
                        XDocument copy;
                        // The copy is taken under the same lock as the edits, so the file gets a
                        // consistent snapshot while edits go on during the write.
                        lock (_Document)
                            copy = new XDocument(_Document);
                        using (var stream = File.Open(_TemporaryPathName, FileMode.Create, FileAccess.Write, FileShare.None))
                            copy.Save(stream);
                        // The old file is deleted only after the temporary file is complete, and
                        // the temporary file then takes its name.
                        File.Delete(_FilePathName);
                        File.Move(_TemporaryPathName, _FilePathName);
                    }
            }
            finally
            {
                // The counter is decremented even when the save was skipped or failed, balancing
                // the increment above.
                Interlocked.Decrement(ref _SaveCounter);
            }
        }

        /// <summary>
        /// Single-threaded isolation provided by instance lock.
        /// </summary>
        protected override void DoRemove(String fullKey)
        {
            lock (_Document)
            {
                // Only the Property element is removed, so Group elements left empty stay in the
                // document; a save is started whether or not the key existed.
                var element = new PropertyElementFinder((String[])new Path<BackSlash>(fullKey), false).Execute(_Document.Root);
                if (element != null)
                    element.Remove();
            }
            TaskEx.GoOn(Save());
        }
    }
}
