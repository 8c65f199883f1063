using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using Nito.AsyncEx.Synchronous;
using SelteRia.Configuration;
using static SelteRia.Configuration.MappingDefinition;
using ZenvaFen.Extensions;

namespace SelteRia.FileIO
{
    /// <summary>
    /// Adapts an XML file to the generic file adapter. The document is loaded once, lazily, and
    /// every read, clear and write works on that one in-memory copy until UpdateSource saves it
    /// back.
    /// </summary>
    public class XMLFileAdapter : FileAdapter<XmlElement>
    {
        /// <summary>
        /// XML Document that will be read from and written to
        /// </summary>
        private XmlDocument _xmlDoc;

        /// <summary>
        /// Represents an invalid charcter in XML
        /// </summary>
        private static readonly byte[] _invalidXmlBytes = new byte[] { 0x0 };

        /// <summary>
        /// Represents the first three bytes of a UTF-8 BOM encoded file
        /// </summary>
        private static readonly byte[] _bomMark = [0xEF, 0xBB, 0xBF];

        /// <summary>
        /// Regex used to extract field value components
        /// </summary>
        private static readonly Regex _timeValue = new Regex("(\\d{1,2}):(\\d{1,2}):(\\d{1,2})\\s(am|AM|pm|PM)");

        /// <summary>
        /// Initialize a new instance of the <see cref="XMLFileAdapter" /> class
        /// </summary>
        /// <param name="filePath">Path of file to read from or write to</param>
        public XMLFileAdapter(int schoolId, string filePath, string token, Microsoft.Extensions.Logging.ILogger logger)
            : base(schoolId, filePath, token, MappingType.XML, logger)
        {
        }

        /// <summary>
        /// Behavior for reading a data source
        /// </summary>
        /// <typeparam name="U">The type that the data source is mapped to</typeparam>
        /// <returns>An enumerable of source data</returns>
        protected override IEnumerable<XmlElement> LoadDataSource<U>()
        {
            var mappings = GetObjectMapping(typeof(U));
            var data = new List<XmlElement>();
            XmlDocument doc = GetDocument();

            if (mappings != null && mappings.Source.Length > 0)
            {
                XmlElement element = doc.SelectSingleNode(mappings.Source) as XmlElement;
                if (element != null)
                    foreach (XmlElement e in element.ChildNodes.Cast<XmlElement>().Where(p => p.Name.Equals(mappings.SourceName)))
                    {
                        data.Add(e);
                    }
            }

            // Pads the result with empty "Placeholder" elements up to MinimumInstances, so a
            // mapping needing 2 records that finds none still yields 2 objects built from
            // defaults. This line reads mappings without the null check used above, so it assumes
            // a mapping always exists.
            while (data.Count() < mappings.MinimumInstances)
            {
                data.Add(doc.CreateElement("Placeholder"));
            }

            return data;
        }

        /// <summary>
        /// Behavior for clearing a data source
        /// </summary>
        /// <typeparam name="U">The type that the data source is mapped to</typeparam>
        public override void ClearDataSource<U>()
        {
            var mappings = GetObjectMapping(typeof(U));
            if (!mappings.Ignore && mappings.Source.Length > 0)
            {
                XmlDocument doc = GetDocument();
                XmlNode node = doc.SelectSingleNode(mappings.Source);

                if (node != null)
                {
                    // The query is lazy and is re-evaluated on each pass, so removing the first
                    // match shrinks the set until Any() is false. Removing while enumerating a
                    // live ChildNodes list directly would skip nodes.
                    var childNodes = node.ChildNodes.Cast<XmlNode>().Where(p => p.Name.Equals(mappings.SourceName));
                    while (childNodes.Any())
                    {
                        node.RemoveChild(childNodes.First());
                    }
                }
            }
        }

        /// <summary>
        /// Loads the XML file represented by the <see cref="XMLFileAdapter._filePath" />
        /// </summary>
        /// <returns>XMLDocument representation of the XML file </returns>
        private XmlDocument GetDocument()
        {
            // The document is cached after the first load. Later calls never re-read the file, so
            // writes from other adapters made after this point are not seen.
            if (_xmlDoc == null)
            {
                _xmlDoc = new XmlDocument();

                using (Stream standardXmlData = ReadDataStream(_schoolId, _filePath, _fileToken).WaitAndUnwrapException())
                {
                    using (MemoryStream strippedData = new MemoryStream())
                    {
                        standardXmlData.CopyTo(strippedData);

                        // GetBuffer returns the whole backing array, which can be longer than the
                        // data written. Any unused tail bytes are zeros, and the filter on the
                        // next line removes them together with embedded nul bytes before parsing.
                        byte[] buffer = strippedData.GetBuffer();
                        using (MemoryStream trimmedStandardXmlData = new MemoryStream(buffer.Where(p => !_invalidXmlBytes.Contains(p)).ToArray()))
                        {
                            _xmlDoc.Load(trimmedStandardXmlData);
                        }
                    }
                }
            }

            return _xmlDoc;
        }

        /// <summary>
        /// Removes the character codes that represent a BOM from the given byte array
        /// </summary>
        /// <param name="data">Source data array</param>
        /// <returns>Source array without BOM character codes</returns>
        private byte[] TrimBOMMark(byte[] data)
        {
            var ascii = new List<byte>();
            // Strips the BOM only when the data is longer than the three mark bytes. A file that
            // holds nothing but the BOM is returned unchanged.
            if (data.Length > _bomMark.Length &&
                data[0] == _bomMark[0] &&
                data[1] == _bomMark[1] &&
                data[2] == _bomMark[2])
            {
                for (int i = 3; i < data.Length; i++)
                    ascii.Add(data[i]);
            }
            else ascii.AddRange(data);

            return ascii.ToArray();
        }

        /// <summary>
        /// Behavior for reading a single object a data source
        /// </summary>
        /// <typeparam name="U">The type that the data source is mapped to</typeparam>
        /// <param name="sourceData">The source data to be read</param>
        /// <returns>An object of mapped type</returns>
        protected override U ReadSingleObject<U>(XmlElement sourceData)
        {
            return (U)ReadSingleObject(typeof(U), sourceData);
        }

        /// <summary>
        /// Reads a single xml element into an object of the provided type
        /// </summary>
        /// <param name="type">Type to map the xml data to</param>
        /// <param name="sourceData">Element to read from</param>
        /// <returns></returns>
        private object ReadSingleObject(Type type, XmlElement sourceData)
        {
            // Requires a public parameterless constructor on every mapped type, including nested
            // element types.
            object result = Activator.CreateInstance(type);
            object value = null;

            try
            {
                var mapping = GetObjectMapping(type);
                int count = 0;

                foreach (FieldMapping field in mapping.Fields.Where(p => !p.Ignore))
                {
                    var sourceProperty = type.GetProperty(field.Target);
                    if (sourceProperty == null)
                    {
                        throw new Exception(string.Format("The target property {0} was not found in target object type {1}", field.Target, mapping.Type));
                    }

                    // newValue holds the type's default and acts as a sentinel. Further down,
                    // value == newValue is a reference comparison, so for boxed value types it
                    // stays true only while value has not been reassigned, which is what the "no
                    // source data found" check depends on.
                    object newValue = GetDefault(sourceProperty.PropertyType);
                    value = newValue;

                    if (field.Source.Length > 0)
                    {
                        // Only the first descendant with this tag name is used, and the search
                        // goes to any depth, not only direct children.
                        XmlElement element = sourceData.GetElementsByTagName(field.Source)[0] as XmlElement;
                        if (element != null)
                        {
                            if (field.Source.Length > 0)
                            {
                                if (field.IsElement)
                                {
                                    Type elementType = GetElementType(sourceProperty.PropertyType);
                                    if (field.IsCollection
                                        && sourceProperty.PropertyType.IsGenericType
                                        && (sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                            || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                            || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)))
                                    {
                                        IEnumerable newCollection = (IEnumerable)Activator.CreateInstance(typeof(List<>).MakeGenericType(sourceProperty.PropertyType.GetGenericArguments()[0]));
                                        // Each child of the collection element is read as one
                                        // item. A non-element child, such as text or a comment,
                                        // fails the XmlElement cast and aborts the whole read.
                                        foreach (XmlElement item in element.ChildNodes)
                                        {
                                            ((IList)newCollection).Add(ReadSingleObject(elementType, item));
                                        }

                                        value = newCollection;
                                    }
                                    else
                                    {
                                        value = ReadSingleObject(elementType, element);
                                    }
                                }
                                else
                                {
                                    value = element.InnerText;

                                    // no value so set value to null
                                    if (value.ToString().Length == 0 && sourceProperty.PropertyType != typeof(string))
                                    {
                                        value = null;
                                    }
                                    // value is char (PropertyType can be nullable - special rule - just do it)
                                    else if (value.ToString().Length > 0
                                        && (sourceProperty.PropertyType == typeof(char)
                                                || (sourceProperty.PropertyType.IsGenericType
                                                && sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)
                                                && Nullable.GetUnderlyingType(sourceProperty.PropertyType) == typeof(char))))
                                    {
                                        value = value.ToString()[0];
                                    }
                                    else if (value.GetType() != sourceProperty.PropertyType)
                                    {
                                        if (sourceProperty.PropertyType != typeof(string))
                                        {
                                            double oaTime = 0.0;

                                            // A plain number in a DateTime field is read as an OLE
                                            // Automation date. For example, 45000.5 becomes noon
                                            // on the day that serial number stands for. A
                                            // non-numeric date instead goes to the type converter
                                            // below.
                                            if (sourceProperty.PropertyType == typeof(DateTime) && double.TryParse(value.ToString(), out oaTime))
                                            {
                                                value = DateTime.FromOADate(oaTime);
                                            }
                                            else if (sourceProperty.PropertyType == typeof(TimeSpan))
                                            {
                                                // parse standard TimeSpan
                                                if (TimeSpan.TryParse(value.ToString(), out TimeSpan standardTS))
                                                {
                                                    // A zero duration is treated as "no time" and stored
                                                    // as null, so midnight cannot be told apart from
                                                    // empty.
                                                    if (standardTS.ToString() == "00:00:00")
                                                    {
                                                        value = null;
                                                    }
                                                    else
                                                    {
                                                        // Converts through DateTime and keeps only
                                                        // TimeOfDay. A span of a day or more, or a negative
                                                        // one, is therefore not kept as parsed.
                                                        value = new DateTime(2000, 1, 1).Add(standardTS).TimeOfDay;
                                                    }
                                                }
                                                // parse odd TimeSpan ES-35
                                                else if (_timeValue.IsMatch(value.ToString()))
                                                {
                                                    try
                                                    {
                                                        var groups = _timeValue.Match(value.ToString()).Groups;

                                                        // pass hour, minute, seconds,  AM/PM
                                                        value = DateTime.ParseExact($"{groups[1].Value.PadLeft(2, '0')}:{groups[2].Value.PadLeft(2, '0')}:{groups[3].Value.PadLeft(2, '0')} {groups[4]}", "hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        value = null;
                                                    }
                                                }
                                                else value = null;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    value = TypeDescriptor.GetConverter(sourceProperty.PropertyType).ConvertFrom(value);
                                                }
                                                catch (Exception ex)
                                                {
                                                    var propType = sourceProperty.PropertyType;
                                                    if (propType.GenericTypeArguments.Length > 0)
                                                        propType = propType.GenericTypeArguments.First();
                                                    throw new Exception($"There was an issue converting {value} to type {propType.Name} in field {field.Source}", ex);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Defaults apply only when no source value replaced the sentinel, and also
                    // when a value was found but became null. If the first default has no
                    // MatchField, only that first entry is used.
                    if ((value == newValue || value == null) && field.Defaults != null && field.Defaults.Length > 0)
                    {
                        if (field.Defaults.First().MatchField == null || field.Defaults.First().MatchField.Length == 0)
                        {
                            switch (field.Defaults.First().Value)
                            {
                                case "$index":
                                    // "$index" is the zero-based position of this record among its
                                    // siblings, and "$index1" is the same plus one. For example,
                                    // the third record gives 2 and 3.
                                    value = TypeDescriptor.GetConverter(sourceProperty.PropertyType).ConvertFrom(GetSiblingIndex(sourceData, field.Defaults.First().GroupField).ToString());
                                    break;

                                case "$index1":
                                    value = TypeDescriptor.GetConverter(sourceProperty.PropertyType).ConvertFrom((GetSiblingIndex(sourceData, field.Defaults.First().GroupField) + 1).ToString());
                                    break;

                                default:
                                    value = TypeDescriptor.GetConverter(sourceProperty.PropertyType).ConvertFrom(field.Defaults.First().Value);
                                    break;
                            }
                        }
                        else
                        {
                            foreach (var def in field.Defaults)
                            {
                                XmlElement el = sourceData.GetElementsByTagName(def.MatchField)[0] as XmlElement;

                                // Conditional defaults are checked in order, and the last matching
                                // entry wins. An empty MatchValue matches when the match field is
                                // absent.
                                if ((el == null && def.MatchValue.Length == 0)
                                    || (el != null && el.InnerText == def.MatchValue))
                                {
                                    value = TypeDescriptor.GetConverter(sourceProperty.PropertyType).ConvertFrom(def.Value);
                                }
                            }
                        }
                    }
                    else if (value == newValue && field.IsCollection
                        && sourceProperty.PropertyType.IsGenericType
                        && (sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                            || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                            || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)))
                    {
                        // An unmatched collection property gets an empty list rather than null, so
                        // callers can iterate it.
                        value = Activator.CreateInstance(typeof(List<>).MakeGenericType(sourceProperty.PropertyType.GetGenericArguments()[0]));
                    }

                    sourceProperty.SetValue(result, value);

                    count++;
                }

                // does it match the filter - shallow check to get type instances
                if (mapping.Condition != null && mapping.Condition.Length > 0)
                {
                    // A record that fails the filter comes back as null, or as a default instance
                    // for value types, rather than being skipped here. Callers must discard these.
                    if (!mapping.Filter.Evaluate(result))
                    {
                        if (type.IsValueType)
                        {
                            return Activator.CreateInstance(type);
                        }

                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is rewrapped with only the message kept. The inner exception and
                // stack trace are dropped.
                throw new Exception($"An error occurred reading xml data, " + e.Message.ToSuffix());
            }

            return result;
        }

        /// <summary>
        /// Determines the index of a given node relative to its siblings.
        /// </summary>
        /// <param name="currentNode">The node we are searching for.</param>
        /// <param name="groupField">Field used to filter sibling nodes.</param>
        /// <returns>The sibling index of a node.</returns>
        private static int GetSiblingIndex(XmlElement currentNode, string groupField)
        {
            if (currentNode.ParentNode == null)
                return -1;

            var list = new List<XmlNode>(currentNode.ParentNode.ChildNodes.Cast<XmlNode>());

            if (!string.IsNullOrEmpty(groupField))
            {
                var groupValue = (currentNode.GetElementsByTagName(groupField)[0] as XmlElement).InnerText;

                // With a group field, the index is counted only among siblings sharing this
                // record's group value. Every sibling must contain that field, because
                // a[groupField] that is null throws.
                list = list.GroupBy(a => a[groupField].InnerText).Where(a => a.Key == groupValue).SelectMany(a => a).ToList();
            }

            // Returns -1 if the node is not found in the list.
            return list.IndexOf(currentNode);
        }

        /// <summary>
        /// Gets the element type of a type that is or implements <see cref="IEnumerable&lt;&gt;" />.
        /// </summary>
        /// <param name="seqType">Type that is or implements <see cref="IEnumerable&lt;&gt;" />.</param>
        /// <returns>Element <see cref="Type" />.</returns>
        internal static Type GetElementType(Type seqType)
        {
            Type ienum = FindIEnumerable(seqType);
            if (ienum == null) return seqType;
            return ienum.GetGenericArguments()[0];
        }

        /// <summary>
        /// Finds the <see cref="IEnumerable&lt;&gt;" /> of a type if one exists.
        /// </summary>
        /// <param name="seqType">Type that is or implements <see cref="IEnumerable&lt;&gt;" />.</param>
        /// <returns></returns>
        private static Type FindIEnumerable(Type seqType)
        {
            // String is excluded so that a string property is treated as a scalar and not as a
            // sequence of characters.
            if (seqType == null || seqType == typeof(string))
                return null;
            if (seqType.IsArray)
                return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
            if (seqType.IsGenericType)
            {
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    Type ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (ienum.IsAssignableFrom(seqType))
                    {
                        return ienum;
                    }
                }
            }

            Type[] ifaces = seqType.GetInterfaces();
            if (ifaces != null && ifaces.Length > 0)
            {
                foreach (Type iface in ifaces)
                {
                    Type ienum = FindIEnumerable(iface);
                    if (ienum != null) return ienum;
                }
            }

            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return FindIEnumerable(seqType.BaseType);
            }

            return null;
        }

        /// <summary>
        /// Behavior for writing a single object to a data source
        /// </summary>
        /// <typeparam name="U">The type that the data source is mapped to</typeparam>
        /// <param name="sourceData">The source data to be read</param>
        /// <returns>A value indicating success or failure</returns>
        protected override bool WriteSingleObject<U>(U writeData)
        {
            XmlDocument doc = GetDocument();
            this.WriteSingleObject(typeof(U), writeData, ref doc);

            // Always reports success, whatever the inner write returned.
            return true;
        }

        /// <summary>
        /// Writes a single object to an xml element
        /// </summary>
        /// <param name="type">Type to write to xml data</param>
        /// <param name="writeData">data to be written</param>
        /// <param name="xmlDoc">The xml document to write to </param>
        /// <param name="parent">Optional parent element to write to </param>
        /// <returns>value indicating success or failure</returns>
        private bool WriteSingleObject(Type type, object writeData, ref XmlDocument xmlDoc, XmlNode parent = null)
        {
            bool result = true;

            try
            {
                var mapping = GetObjectMapping(type);
                if (!mapping.Ignore)
                {
                    // Records go under the mapped Source path, or under the given parent when
                    // nested. If the path is missing, nothing is written and false is returned.
                    XmlNode createNode = parent ?? xmlDoc.SelectSingleNode(mapping.Source) as XmlElement;

                    if (createNode != null)
                    {
                        // Elements take the root element's namespace so that new records match the
                        // existing document.
                        XmlElement recordNode = xmlDoc.CreateElement("", mapping.SourceName, xmlDoc.DocumentElement.NamespaceURI);

                        foreach (FieldMapping field in mapping.Fields.Where(p => !p.Ignore))
                        {
                            XmlElement element = xmlDoc.CreateElement("", field.Source, xmlDoc.DocumentElement.NamespaceURI);

                            var sourceProperty = type.GetProperty(field.Target);
                            object value = sourceProperty.GetValue(writeData);

                            if (value != null)
                            {
                                if (field.IsElement)
                                {
                                    Type elementType = GetElementType(sourceProperty.PropertyType);
                                    if (field.IsCollection
                                        && sourceProperty.PropertyType.IsGenericType
                                        && (sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                            || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                            || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)))
                                    {
                                        foreach (object item in (IEnumerable)value)
                                        {
                                            this.WriteSingleObject(elementType, item, ref xmlDoc, element);
                                        }

                                        recordNode.AppendChild(element);
                                    }
                                    else
                                    {
                                        // A nested single object is written as its own record
                                        // element directly under this record. No wrapper element
                                        // named by field.Source is added.
                                        result = this.WriteSingleObject(elementType, value, ref xmlDoc, recordNode);
                                    }
                                }
                                else
                                {
                                    // Boxed values are compared by reference, so this test is
                                    // always true for value types and the default value is still
                                    // encoded. As a result, 0 is written as "0", not as empty.
                                    element.InnerText = value != GetDefault(sourceProperty.PropertyType) ? this.XmlEncode(value, field) : string.Empty;

                                    recordNode.AppendChild(element);
                                }
                            }
                            else
                            {
                                // A null property adds no element for that field but still writes
                                // the rest of the record. Only the result flag marks it.
                                result = false;
                            }
                        }

                        createNode.AppendChild(recordNode);
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Behavior for writing an enumerable of objects to a data source
        /// </summary>
        /// <typeparam name="U">The type that the data source is mapped to</typeparam>
        /// <param name="sourceData">The source data to be read</param>
        /// <returns>A value indicating success or failure</returns>
        protected override bool WriteMultiObject<U>(IEnumerable<U> writeData)
        {
            Type type = typeof(U);
            ObjectFieldMappings mapping = this.GetObjectMapping(type);

            if (!mapping.Ignore && mapping.Source.Length > 0)
            {
                XmlDocument doc = this.GetDocument();
                // Creates any missing nodes along the Source path first, so the SelectSingleNode
                // below finds the parent even in a new, empty file.
                MakeXPath(doc, mapping.Source);

                XmlElement parent = doc.SelectSingleNode(mapping.Source) as XmlElement;
                if (parent != null)
                {
                    List<object> data = new List<object>();
                    foreach (U item in writeData)
                        data.Add(item);

                    this.WriteMultiObject(typeof(U), data, ref doc, parent);
                }

                return true;
            }
            else
            {
                // An ignored mapping, or one with no source, counts as success, and nothing is
                // written.
                return true;
            }
        }

        /// <summary>
        /// Writes multiple objects to an xml element
        /// </summary>
        /// <param name="type">Type of objects to write to xml data</param>
        /// <param name="writeData">data to be written</param>
        /// <param name="xmlDoc">The xml document to write to </param>
        /// <param name="parent">Optional parent element to write to </param>
        /// <returns>value indicating success or failure</returns>
        private bool WriteMultiObject(Type type, List<object> writeData, ref XmlDocument xmlDoc, XmlNode parent = null)
        {
            bool result = true;

            try
            {
                var mapping = this.GetObjectMapping(type);

                if (!mapping.Ignore)
                {
                    var createNode = parent ?? xmlDoc.SelectSingleNode(mapping.Source) as XmlElement;
                    if (createNode != null)
                    {
                        foreach (object rowElem in writeData)
                        {
                            XmlElement recordNode = xmlDoc.CreateElement("", mapping.SourceName, xmlDoc.DocumentElement.NamespaceURI);

                            foreach (FieldMapping field in mapping.Fields.Where(p => !p.Ignore))
                            {
                                XmlElement element = xmlDoc.CreateElement("", field.Source, xmlDoc.DocumentElement.NamespaceURI);

                                var sourceProperty = type.GetProperty(field.Target);
                                object value = sourceProperty.GetValue(rowElem);

                                if (value != null)
                                {
                                    if (field.IsElement)
                                    {
                                        Type elementType = GetElementType(sourceProperty.PropertyType);
                                        if (field.IsCollection
                                            && sourceProperty.PropertyType.IsGenericType
                                            && (sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                                || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                                || sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)))
                                        {
                                            List<object> subData = new List<object>();

                                            foreach (object item in (IEnumerable)value)
                                            {
                                                subData.Add(item);
                                            }

                                            this.WriteMultiObject(elementType, subData, ref xmlDoc, element);
                                            recordNode.AppendChild(element);
                                        }
                                        else
                                        {
                                            List<object> subData = new List<object>();
                                            subData.Add(value);

                                            result = this.WriteMultiObject(elementType, subData, ref xmlDoc, recordNode);
                                        }
                                    }
                                    else
                                    {
                                        element.InnerText = value != GetDefault(sourceProperty.PropertyType) ? this.XmlEncode(value, field) : string.Empty;

                                        recordNode.AppendChild(element);
                                    }
                                }
                                else
                                {
                                    result = false;
                                }
                            }

                            createNode.AppendChild(recordNode);
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets the default value for a type
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>the default value</returns>
        private object GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Behavior for formatting an object value for storage to an XML file
        /// </summary>
        /// <param name="value"><see cref="DateTime"/> value to be formatted</param>
        /// <param name="mapping"></param>
        /// <returns>string representing the formatted value</returns>
        /// <remarks>This class is necessary to handle the TOMS XML defined seriazation of DateTime values</remarks>
        private string XmlEncode(object value, FieldMapping mapping)
        {
            switch (value.GetType().Name.ToLower())
            {
                case "boolean":
                    return XmlConvert.ToString((bool)value);

                case "byte":
                    return XmlConvert.ToString((byte)value);

                case "char":
                    return XmlConvert.ToString((char)value);

                case "datetime":
                    if (mapping.DateAsNumber)
                    {
                        return XmlConvert.ToString(((DateTime)value).ToOADate());
                    }
                    return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Utc);

                case "datetimeoffset":
                    return XmlConvert.ToString((DateTimeOffset)value);

                case "decimal":
                    // Whole numbers are written without a fraction, so 5.0 becomes "5". Values
                    // with a fraction, positive or negative, are written in full.
                    if ((decimal)value % 1.0M != 0.0M)
                        return XmlConvert.ToString((decimal)value);
                    else
                        return ((decimal)value).ToString("0", System.Globalization.CultureInfo.InvariantCulture);

                case "double":
                    if ((double)value % 1.0 != 0.0)
                        return XmlConvert.ToString((double)value);
                    else
                        return ((double)value).ToString("0", System.Globalization.CultureInfo.InvariantCulture);

                case "guid":
                    // A Guid is written upper-case in braces, for example "{0A1B...}".
                    return string.Format("{{{0}}}", value.ToString().ToUpper());

                case "int16":
                    return XmlConvert.ToString((Int16)value);

                case "int32":
                    return XmlConvert.ToString((Int32)value);

                case "int64":
                    return XmlConvert.ToString((Int64)value);

                case "sbyte":
                    return XmlConvert.ToString((sbyte)value);

                case "single":
                    return XmlConvert.ToString((Single)value);

                case "timespan":
                    // Keeps only hours and minutes in 12-hour form, for example 14:30 becomes
                    // "02:30 PM". Seconds are lost, and the current culture supplies the AM/PM
                    // text.
                    return new DateTime(2000, 1, 1, ((TimeSpan)value).Hours, ((TimeSpan)value).Minutes, 0).ToString("hh:mm tt");

                case "uint16":
                    return XmlConvert.ToString((UInt16)value);

                case "uint32":
                    return XmlConvert.ToString((UInt32)value);

                case "uint64":
                    return XmlConvert.ToString((UInt64)value);

                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Makes an Xpath ensuring that appropriate nodes are in place
        /// </summary>
        /// <param name="doc">source document</param>
        /// <param name="xpath">xpath to create if nodes are not present</param>
        /// <returns>the source xml doc object</returns>
        private XmlNode MakeXPath(XmlDocument doc, string xpath)
        {
            return MakeXPath(doc, doc, xpath);
        }

        /// <summary>
        /// makes an Xpath ensuring that Excel specific nodes are in place
        /// </summary>
        /// <param name="doc">source document</param>
        /// <param name="parent">parent node to append to</param>
        /// <param name="xpath">Xpath to create if nodes are not present</param>
        /// <returns>the source xml doc object</returns>
        private XmlNode MakeXPath(XmlDocument doc, XmlNode parent, string xpath)
        {
            // grab the next node name in the xpath; or return parent if empty
            string[] parts = xpath.Trim('/').Split('/');
            // Handles one path step per call and recurses on the rest. Steps that are already
            // present are reused, so calling this repeatedly is idempotent.
            string next = parts.First();
            if (string.IsNullOrEmpty(next))
                return parent;

            // get or create the node from the name
            XmlNode node = parent.SelectSingleNode(next);
            if (node == null)
                node = parent.AppendChild(doc.CreateElement(StripXPathName(next), parent.NamespaceURI));

            // rest of the path
            string rest = string.Join("/", parts.Skip(1).ToArray());

            // continue
            return MakeXPath(doc, node, rest);
        }

        /// <summary>
        /// Removes the excel specific portions of an xpath name
        /// </summary>
        /// <param name="xPath">source declaration</param>
        /// <returns>resulting stripped name</returns>
        private string StripXPathName(string xPath)
        {
            int index = xPath.IndexOf("*[local-name()='");

            if (index >= 0)
            {
                // 16 is the length of "*[local-name()='", so the name between the quotes is
                // extracted. For example, "*[local-name()='Row']" gives "Row".
                index += 16;
                return xPath.Substring(index, xPath.IndexOf("'", index) - index);
            }
            else
            {
                return xPath;
            }
        }

        /// <summary>
        /// Converts a string to Title Case
        /// </summary>
        /// <param name="value">The input value</param>
        /// <returns>Title Case represenation of input value</returns>
        private string ToTitle(string value)
        {
            return value.Length > 0 ?
                char.ToUpper(value[0]) + value.Substring(1) : value;
        }

        /// <summary>
        /// Updates the data source
        /// </summary>
        /// <returns>Value indicating success or failure</returns>
        public override bool UpdateSource()
        {
            return WriteToXMLFile(GetDocument());
        }

        /// <summary>
        /// Writes to an XML format
        /// </summary>
        /// <param name="xmlDoc">Document to save</param>
        /// <returns>Value indicating success or failure</returns>
        private bool WriteToXMLFile(XmlDocument xmlDoc)
        {
            bool result = false;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings
                    {
                        Encoding = new UTF8Encoding(false),
                        CloseOutput = true,
                        Indent = true
                    };

                    using (XmlWriter writer = XmlWriter.Create(ms, settings))
                    {
                        xmlDoc.Save(writer);
                    }

                    // The whole document replaces the file. The result is true only if saving and
                    // overwriting both complete, and errors are traced rather than thrown.
                    OverwriteDataStream(_schoolId, _filePath, _fileToken, TrimBOMMark(ms.ToArray())).WaitAndUnwrapException();
                }

                result = true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Error writing to XML to file: " + e.Message + "\n" + e.StackTrace);
            }

            return result;
        }
    }
}
