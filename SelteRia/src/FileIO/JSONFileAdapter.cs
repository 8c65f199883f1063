/*
 * Maps between a JSON document and typed objects, following field mappings that the base adapter
 * looks up for each target type. The document is loaded lazily once and cached in _jsonDoc, so
 * every read, clear and write works on the same in-memory JObject, and nothing reaches storage
 * until UpdateSource serializes it. Reading selects tokens with the mapping's JSONPath source,
 * optionally flattening nested child arrays into rows that carry parent fields, then fills each
 * object property by property through reflection. Writing does the reverse: objects become a
 * JArray that either replaces a top-level property or is split back into the child arrays of
 * matching parent items.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using SelteRia.Configuration;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using Nito.AsyncEx.Synchronous;
using Microsoft.Extensions.Logging;
using static SelteRia.Configuration.MappingDefinition;
using System.Globalization;
using System.Linq.Expressions;
using MappingType = SelteRia.Configuration.MappingDefinition.MappingType;

namespace SelteRia.FileIO
{
    public class JSONFileAdapter : FileAdapter<JToken>
    {
        /// <summary>
        /// Cached parsed document. It is null until GetDocument first runs, after which all
        /// operations share and mutate this one instance.
        /// </summary>
        private JObject _jsonDoc;
        /// <summary>
        /// Matches a 12-hour time with seconds and a meridiem, such as "9:05:00 pm", capturing
        /// hour, minute, second and the am/pm text as groups 1 to 4.
        /// </summary>
        private static readonly Regex _timeValue = new Regex(@"(\d{1,2}):(\d{1,2}):(\d{1,2})\s(am|AM|pm|PM)");
        /// <summary>
        /// Passes MappingType.JSON so the base adapter works with the JSON mappings for this school
        /// and file.
        /// </summary>
        public JSONFileAdapter(int schoolId, string filePath, string token, ILogger logger) : base(schoolId, filePath, token, MappingType.JSON, logger)
        {
        }

        #region Read
        /// <summary>
        /// Source is a JSONPath, optionally followed by a brace descriptor. Without braces the
        /// matched tokens are returned as they are. With braces, the base query before the brace
        /// selects parent items whose child arrays are then flattened. The document is loaded here
        /// only when a mapping with a non-empty source exists.
        /// </summary>
        protected override IEnumerable<JToken> LoadDataSource<U>()
        {
            ObjectFieldMappings mapping = GetObjectMapping(typeof(U));
            List<JToken> items = new List<JToken>();

            if (mapping != null && mapping.Source.Length > 0)
            {
                JObject jsonDoc = GetDocument();
                string objectDescriptor = GetObjectDescriptor(mapping.Source);
                if (objectDescriptor == null)
                {
                    items = jsonDoc.SelectTokens(mapping.Source).ToList();
                }
                else
                {
                    items = BuildCompositeObjects(objectDescriptor, jsonDoc.SelectTokens(GetBaseQuery(mapping.Source)).ToList());
                }
            }
            // Pads the result with serialized blank instances of U. With MinimumInstances of 2 and
            // no matching tokens, the caller still gets two items, and each reads back with
            // default property values.
            while (items.Count() < mapping.MinimumInstances)
            {
                items.Add(JToken.FromObject(Activator.CreateInstance(typeof(U))));
            }

            return items;
        }

        /// <summary>
        /// Flattens parent-child data: for each parent, every element of every donor array becomes
        /// one result row. For a descriptor "id(classId)-&gt;students||teachers", each element of a
        /// parent's students and teachers arrays gets a classId property copied from that parent's
        /// id. The children are the document's own tokens, so the copied properties are also added
        /// to the cached document.
        /// </summary>
        protected List<JToken> BuildCompositeObjects(string objectDescriptor, List<JToken> items)
        {
            List<JToken> results = new List<JToken>();
            string[] objectSegments = GetObjectSegments(objectDescriptor);
            // Requires a "->" in the descriptor, since fields come from the part before it and
            // donor array names from the part after it.
            string[] childFields = GetObjectFields(objectSegments[0]);
            string[] childDonors = GetChildDonors(objectSegments[1]);

            foreach (JToken item in items)
            {
                foreach (string childDonor in childDonors)
                {
                    foreach (JToken child in item.SelectTokens(childDonor + "[*]"))
                    {
                        foreach (string s in childFields)
                        {
                            string propertyName = s;
                            string itemIdPropertyName = s;
                            // A field written as name(alias) reads the parent's name property and
                            // stores it under alias on the child; a plain name is used for both.
                            // The alias may contain word characters and $ % ^ &.
                            Match m = new Regex(@"\(([\w\$\%\^\&]+)\)").Match(s);
                            if (m != null && m.Success)
                            {
                                itemIdPropertyName = m.Groups[1].Value;
                                propertyName = s.Replace(m.Value, "");
                            }

                            child[itemIdPropertyName] = item[propertyName];
                        }
                        results.Add(child);
                    }
                }

            }
            return results;
        }

        /// <summary>
        /// Returns the text between the first "{" and the first "}", so
        /// "$.classes[*]{id-&gt;students}" gives "id-&gt;students". A source with no "{" gives
        /// null, which callers treat as a plain query.
        /// </summary>
        protected string GetObjectDescriptor(string sourceString)
        {
            int itemNameStart = sourceString.IndexOf("{");
            if (itemNameStart < 0)
            {
                return null;
            }

            return sourceString.Substring(itemNameStart + 1, sourceString.IndexOf("}") - itemNameStart - 1);
        }

        /// <summary>
        /// Returns the JSONPath before the descriptor, such as "$.classes[*]" from the example
        /// above, or the whole string when there is no brace.
        /// </summary>
        protected string GetBaseQuery(string sourceString)
        {
            if (sourceString.IndexOf("{") == -1)
            {
                return sourceString;
            }

            return sourceString.Substring(0, sourceString.IndexOf("{"));
        }

        /// <summary>
        /// Removes every character that is not a letter, digit or whitespace, so "$.students[*]"
        /// becomes "students". This turns a simple path into the top-level property name used for
        /// clearing and writing.
        /// </summary>
        protected string GetPropertyName(string sourceString)
        {
            return Regex.Replace(sourceString, "[^0-9a-zA-Z\\s]+", "");
        }

        protected string[] GetObjectSegments(string objectDescriptor)
        {
            return objectDescriptor.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Dots are stripped so that fields may be written path-style as ".id"; commas separate
        /// multiple fields.
        /// </summary>
        protected string[] GetObjectFields(string objectSegment)
        {
            string[] fields = objectSegment.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0; i < fields.Length; i++)
            {
                fields[i] = fields[i].Replace(".", "");
            }

            return fields;
        }
        /// <summary>
        /// Donor arrays are separated by "||", and each is queried on the parent as "name[*]".
        /// </summary>
        protected string[] GetChildDonors(string objectSegment)
        {
            return objectSegment.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        /// <summary>
        /// Empties the top-level array named by the stripped source, but only for plain sources;
        /// composite sources with braces are left untouched. The change lives only in the cached
        /// document until UpdateSource is called. The cast requires that property, when present, to
        /// be an array.
        /// </summary>
        public override void ClearDataSource<U>()
        {
            ObjectFieldMappings mapping = GetObjectMapping(typeof(U));

            if (!mapping.Ignore && mapping.Source.Length > 0)
            {
                if (mapping.Source.IndexOf("{") == -1)
                {
                    JObject jsonDoc = GetDocument();
                    JArray oldData = (JArray)jsonDoc[GetPropertyName(GetBaseQuery(mapping.Source))];

                    if (oldData != null)
                    {
                        oldData.Clear();
                    }
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Reads the whole stream on first use, blocking on the asynchronous read, and caches the
        /// parse. JObject.Parse requires the root to be a JSON object, so a file whose root is an
        /// array fails here.
        /// </summary>
        private JObject GetDocument()
        {
            if (_jsonDoc == null)
            {
                using (Stream fileStream = FileAdapter.ReadDataStream(_schoolId, _filePath, _fileToken).WaitAndUnwrapException())
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        _jsonDoc = JObject.Parse(reader.ReadToEnd());
                    }
                }
            }
            return _jsonDoc;
        }



        #endregion

        #region Read
        /// <summary>
        /// Casts the untyped result. For a reference type that failed the mapping condition, this
        /// yields null.
        /// </summary>
        protected override U ReadSingleObject<U>(JToken sourceData)
        {
            return (U)ReadSingleObject(typeof(U), sourceData);
        }

        /// <summary>
        /// Builds a new instance of the type and fills each non-ignored mapped property in turn;
        /// nested elements recurse into this same method with the element type. Any failure is
        /// wrapped twice, first naming the field and then as a JSON read error, so the message
        /// carries both prefixes.
        /// </summary>
        private object ReadSingleObject(Type type, JToken sourceData)
        {
            object readData = Activator.CreateInstance(type);
            try
            {
                ObjectFieldMappings mappings = GetObjectMapping(type);
                List<PropertyInfo> properties = type.GetTypeInfo().DeclaredProperties.ToList();
                int dstRowIndex = 0;


                foreach (FieldMapping fieldInfo in mappings.Fields.Where(p => !p.Ignore))
                {
                    // Looks up the target by name on the runtime type. A mapping that names a
                    // property which does not exist stops the whole read with an exception.
                    PropertyInfo pi = type.GetProperty(fieldInfo.Target);
                    if (pi == null)
                    {
                        throw new Exception(string.Format("The target property {0} was not found in target object type {1}", fieldInfo.Target, mappings.Type));
                    }

                    try
                    {
                        // Starts from the type's default: a boxed zero value for value types and
                        // null otherwise. origVal keeps this same reference so that later steps
                        // can tell whether any branch replaced it.
                        object val = GetDefault(pi.PropertyType);
                        object origVal = val;

                        if (fieldInfo.Source.Length > 0)
                        {
                            // The source is looked up as a direct property name on the item, not
                            // evaluated as a path.
                            JToken selectedVal = sourceData[fieldInfo.Source];

                            // A field whose value is null is read as a missing one.
                            if (selectedVal != null && selectedVal.Type != JTokenType.Null)
                            {
                                if (fieldInfo.Source.Length > 0)
                                {
                                    if (fieldInfo.IsElement)
                                    {
                                        // For a collection property this is its item type; for a
                                        // single nested object it is the property type itself.
                                        Type listType = GetElementType(pi.PropertyType);

                                        // Only IEnumerable<T> and IList<T> properties are built as
                                        // a List<T>, with each child token read as one element.
                                        if (fieldInfo.IsCollection && pi.PropertyType.IsGenericType && (pi.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || pi.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || pi.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)))
                                        {
                                            object collectionObj = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { pi.PropertyType.GetGenericArguments()[0] }));
                                            foreach (JToken node in selectedVal.Children())
                                            {
                                                ((System.Collections.IList)collectionObj).Add(ReadSingleObject(listType, node));
                                            }
                                            val = collectionObj;
                                        }
                                        else
                                        {
                                            val = ReadSingleObject(listType, selectedVal);
                                        }
                                    }
                                    else
                                    {
                                        if(selectedVal.Type == JTokenType.Date)
                                        {
                                            // Date tokens are rendered to text with milliseconds
                                            // and a literal Z suffix, then go through the same
                                            // conversions as other strings.
                                            val = selectedVal.Value<DateTime>().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                                        }
                                        else
                                        {
                                            val = selectedVal.Value<string>();
                                        }
                                        // An empty string means no value for any non-string
                                        // property, which is then set to null.
                                        if (val.ToString().Length == 0 && pi.PropertyType != typeof(string))
                                        {
                                            val = null;
                                        }
                                        else if (val.ToString().Length > 0 && (pi.PropertyType == typeof(char) || (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && Nullable.GetUnderlyingType(pi.PropertyType) == typeof(char))))
                                        {
                                            // Char properties take only the first character, so
                                            // "Yes" becomes 'Y'.
                                            val = val.ToString()[0];
                                        }
                                        else if (pi.PropertyType == typeof(TimeSpan) || pi.PropertyType == typeof(Nullable<TimeSpan>))
                                        {
                                            // 12-hour text such as "9:05 PM" gives 21:05:00. The
                                            // next check accepts 24-hour text such as "13:45",
                                            // giving 13:45:00.
                                            if (DateTime.TryParseExact(val.ToString(), "h:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                                            {
                                                val = result.TimeOfDay;
                                            }
                                            else if (DateTime.TryParseExact(val.ToString(), new[] { "H:mm", "HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                                            {
                                                val = result.TimeOfDay;
                                            }
                                            else if (result.TimeOfDay.ToString() == "00:00:00")
                                            {
                                                val = null;
                                            }
                                            else if (_timeValue.IsMatch(val.ToString()))
                                            {
                                                try
                                                {
                                                    GroupCollection results = _timeValue.Match(val.ToString()).Groups;
                                                    val = DateTime.ParseExact($"{ results[1].Value.PadLeft(2, '0') }:{results[2].Value.PadLeft(2, '0')}:{results[3].Value.PadLeft(2, '0')} {results[4]}", "hh:mm:ss tt", CultureInfo.InvariantCulture).TimeOfDay;
                                                }
                                                catch (Exception)
                                                {
                                                    val = null;
                                                }
                                            }
                                            else
                                            {
                                                val = null;
                                            }
                                        }
                                        else if (selectedVal.Type.GetType() != pi.PropertyType)
                                        {
                                            if(selectedVal.Type.GetType() != typeof(string)) // Type was not converted to string
                                            {

                                                // For DateTime targets, numeric text is taken as an
                                                // OLE Automation date: the integer part counts days
                                                // and the fraction the time of day, so a fraction of
                                                // .5 is noon.
                                                if (pi.PropertyType == typeof(DateTime) && double.TryParse(val.ToString(), out double test))
                                                {
                                                    val = DateTime.FromOADate(test);
                                                }
                                                else if (pi.PropertyType == typeof(DateTime) || Nullable.GetUnderlyingType(pi.PropertyType) == typeof(DateTime))
                                                {
                                                    var temp = val.ToString();
                                                    // Day-first slash formats are tried before the
                                                    // general converter handles the text.
                                                    string[] formats = { "dd/MM/yyyy", "d/M/yyyy" };
                                                    if (DateTime.TryParseExact(temp, formats, null, DateTimeStyles.None, out DateTime convertedDate))
                                                    {
                                                        val = convertedDate;
                                                    }
                                                    else
                                                    {
                                                        val = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(val);
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other target type goes through its
                                                    // TypeDescriptor converter from the string, so "42"
                                                    // becomes an int 42. Text the converter rejects
                                                    // throws and aborts the read.
                                                    val = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(val);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Defaults apply only when no branch above reassigned val, since this is a
                        // reference comparison with the starting default. With no match field on
                        // the first default, that default's value is used for the field.
                        if (val == origVal && fieldInfo.Defaults != null && fieldInfo.Defaults.Length > 0)
                        {
                            if (fieldInfo.Defaults.First().MatchField == null || fieldInfo.Defaults.First().MatchField.Length == 0)
                            {
                                string useVal = fieldInfo.Defaults.First().Value;

                                // "$index" and "$index1" give the item's zero- and one-based
                                // position among its parent's children, so the third item of an
                                // array gets 2 or 3.
                                if(useVal == "$index")
                                {
                                    val = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(sourceData.Parent.ToList().IndexOf(sourceData).ToString());
                                }else if(useVal == "$index1")
                                {
                                    val = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom((sourceData.Parent.ToList().IndexOf(sourceData) + 1).ToString());
                                }else
                                {
                                    val = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(useVal);
                                }
                            }
                            else
                            {
                                // Every default whose match field equals its match value is
                                // applied in order, so a later match overrides an earlier one. A
                                // missing match field counts as matching an empty match value.
                                foreach (Default defVal in fieldInfo.Defaults)
                                {
                                    JToken checkVal = sourceData[defVal.MatchField];
                                    if ((checkVal == null && defVal.MatchValue.Length == 0) || (checkVal != null && checkVal.ToString() == defVal.MatchValue))
                                    {
                                        val = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(defVal.Value);
                                    }
                                }
                            }
                        }
                        else if (val == origVal && fieldInfo.IsCollection && pi.PropertyType.IsGenericType && (pi.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || pi.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || pi.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)))
                        {
                            // A collection property with nothing read becomes an empty List<T>
                            // rather than null.
                            val = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { pi.PropertyType.GetGenericArguments()[0] }));
                        }

                        pi.SetValue(readData, val);
                        dstRowIndex++;
                    }
                    catch (Exception e)
                    {
                        throw new Exception("An error occurred reading field " + pi.Name + ": " + e.Message, e);
                    }
                }

                // A filled object that fails the mapping's filter is discarded: the caller gets
                // null for reference types or a fresh default instance for value types.
                if (mappings.Condition != null && mappings.Condition.Length > 0 && !mappings.Filter.Evaluate(readData))
                {
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("An error occurred reading json data {0}", e.Message), e);
            }


            return readData;
        }

        #endregion

        #region Write
        /// <summary>
        /// A single object is written as a source holding that one record
        /// </summary>
        protected override bool WriteSingleObject<U>(U writeData)
        {
            return WriteMultiObject(new[] { writeData });
        }

        /// <summary>
        /// Only the cached document changes here; UpdateSource must be called to persist it. An
        /// ignored mapping or an empty source reports success without writing.
        /// </summary>
        protected override bool WriteMultiObject<U>(IEnumerable<U> writeData)
        {
            Type type = typeof(U);
            ObjectFieldMappings mapping = GetObjectMapping(type);

            if (!mapping.Ignore && mapping.Source.Length > 0)
            {
                JObject jsonDoc = GetDocument();
                List<object> data = new List<object>();

                // convert to object list
                foreach (U itm in writeData)
                {
                    object convertedItm = itm;
                    data.Add(convertedItm);
                }

                bool result = true;
                // A serialization failure returns null, which the plain write turns into an empty
                // array.
                JArray jsonContent = WriteMultiObject(typeof(U), data);
                string objectDescriptor = GetObjectDescriptor(mapping.Source);
                string propertyName = GetPropertyName(mapping.Source);

                // A plain source replaces the property named by the stripped source, so
                // "$.students[*]" writes to "students". Composite descriptors are written back
                // only when they contain "->"; otherwise nothing changes and true is returned.
                if (objectDescriptor == null)
                {
                    if (propertyName.Length > 0)
                    {
                        result = WriteToJsonFile(propertyName, jsonContent);
                    }
                }
                else
                {
                    if (objectDescriptor.IndexOf("->") != -1)
                    {
                        result = WriteCompositeObjectsToFile(objectDescriptor, mapping.Source, jsonContent);
                    }
                }

                return result;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Turns each object into a JObject keyed by the stripped base path of each field's source,
        /// skipping fields marked Ignore or NoOut. Nested element fields recurse, and a single
        /// nested object is still written as a one-element array. Any exception discards the whole
        /// result and returns null.
        /// </summary>
        private JArray WriteMultiObject(Type type, List<object> writeData)
        {
            JArray rows = new JArray();
            try
            {
                ObjectFieldMappings mappings = GetObjectMapping(type);

                foreach (object writeObj in writeData)
                {
                    JObject dataObj = new JObject();

                    foreach (FieldMapping fieldInfo in mappings.Fields.Where(p => !p.Ignore && !p.NoOut))
                    {
                        string propertyName = GetPropertyName(GetBaseQuery(fieldInfo.Source));
                        PropertyInfo pi = type.GetProperty(fieldInfo.Target);
                        object val = pi.GetValue(writeObj);

                        if (val != null)
                        {
                            if (fieldInfo.IsElement)
                            {
                                Type listType = GetElementType(pi.PropertyType);

                                if (fieldInfo.IsCollection && pi.PropertyType.IsGenericType && (pi.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || pi.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || pi.PropertyType.GetGenericTypeDefinition() == typeof(IList<>)))
                                {
                                    List<object> listData = new List<object>();

                                    foreach (object child in (System.Collections.IEnumerable)val)
                                    {
                                        listData.Add(child);
                                    }

                                    dataObj.Add(propertyName, new JArray(WriteMultiObject(listType, listData)));
                                }
                                else
                                {
                                    List<object> listData = new List<object>();
                                    listData.Add(val);

                                    dataObj.Add(propertyName, new JArray(WriteMultiObject(listType, listData)));
                                }
                            }
                            else
                            {
                                dataObj.Add(propertyName, JToken.FromObject(JSONEncode(val, fieldInfo)));
                            }
                        }
                        else
                        {
                            // A null value is omitted when EmptyNull is set and written as an
                            // empty string otherwise.
                            if (!fieldInfo.EmptyNull)
                            {
                                dataObj.Add(propertyName, string.Empty);
                            }
                        }
                    }
                    rows.Add(dataObj);
                }

            }
            catch (Exception)
            {
                rows = null;
            }

            return rows;
        }

        /// <summary>
        /// Adds the property when it is absent and replaces it otherwise; null content becomes an
        /// empty array. Errors are traced and reported as false.
        /// </summary>
        private bool WriteToJsonFile(string sourceName, JArray jsonContent)
        {
            bool result = false;
            JObject jsonDoc = GetDocument();

            try
            {
                if (jsonContent == null)
                {
                    jsonContent = new JArray();
                }

                if (jsonDoc[sourceName] == null)
                {
                    jsonDoc.Add(sourceName, new JArray(jsonContent));
                }
                else
                {
                    jsonDoc[sourceName] = new JArray(jsonContent);
                }

                result = true;
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error writing to JSON File property \"{sourceName}\": {e.Message}\n{e.StackTrace}");
            }

            return result;
        }

        /// <summary>
        /// Writes flattened child rows back under their parents. Parents are re-selected with the
        /// base query, and for each parent carrying the id field, every donor array is set to the
        /// rows whose alias value equals the parent's id. The comparison ignores case and braces,
        /// so "{ABC}" as produced by GUID encoding matches "abc". The id property is then removed
        /// from each child, and for shallow sources the top-level array is reassigned.
        /// </summary>
        private bool WriteCompositeObjectsToFile(string objectDescriptor, string source, JArray jsonContent)
        {
            bool result = false;
            JObject jsonDoc = GetDocument();

            try
            {
                string rawJson = GetDocument().ToString();
                string[] objectSegments = GetObjectSegments(objectDescriptor);
                // Only the first field of the descriptor is used as the join key.
                string idField = GetObjectFields(objectSegments[0])[0];
                string[] childDonors = GetChildDonors(objectSegments[1]);
                
                string propertyName = GetPropertyName(GetBaseQuery(source));
                bool isDeep = false;

                // Counts asterisks in the base query. "$.schools[*].classes[*]" has two and is
                // deep, meaning the parents sit inside other arrays rather than forming one
                // top-level array.
                if(Regex.Matches(GetBaseQuery(source),"[*]").Count >= 2)
                {
                    isDeep = true;
                }

                // Get original data into a list to remove to match json
                List<JToken> origData = jsonDoc.SelectTokens(GetBaseQuery(source)).ToList();

                // A shallow source whose top-level array is empty is left unchanged.
                if(isDeep || jsonDoc[propertyName].Any())
                {
                    string usevl = idField;
                    string alias = idField;
                    Match m = new Regex(@"\(([\w\$\%\^\&]+)\)").Match(idField);
                    if (m != null && m.Success)
                    {
                        alias = m.Groups[1].Value;
                        usevl = idField.Replace(m.Value, "");
                    }

                    // Write data back to the correct places
                    foreach (JToken item in origData)
                    {
                        // Parents without the id property keep their donor arrays as they were.
                        if(item[usevl] != null) // have to find the match
                        {
                            foreach(string childDonor in childDonors)
                            {
                                JToken[] found = jsonContent.Where(i => i[alias].ToString().Replace("{", "").Replace("}","").ToLower() == ((string)item[usevl]).Replace("{","").Replace("}","").ToLower()).ToArray();
                                
                                // In shallow mode each parent's donor array is replaced even when
                                // nothing matches, leaving it empty; in deep mode only parents
                                // with matches are touched.
                                if(!isDeep || found.Length > 0)
                                {
                                    item[childDonor] = new JArray(found);
                                }
                            }
                        }
                    }

                    foreach (JToken item in origData)
                    {
                        foreach(string childDonor in childDonors)
                        {
                            if(!isDeep || item[childDonor] != null)
                            {
                                // Removes the join property, named by the field part of the id
                                // descriptor, from every child under each donor array.
                                item[childDonor].Select(jo => (JObject)jo).ToList().ForEach(x => x.Property(usevl).Remove());
                            }
                        }
                    }

                    // Need added back in
                    if(!isDeep)
                    {
                        // Reassigns the shallow top-level property from the updated parent list.
                        jsonDoc[propertyName] = new JArray(origData);
                    }
                }

                result = true;

            }
            catch(Exception e)
            {
                Trace.TraceError("Error writing to JSON File composite object: " + e.Message + "\n" + e.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Returns a boxed default instance for value types, such as 0 for int, and null for
        /// reference types.
        /// </summary>
        private object GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Switches on the lower-cased runtime type name. Whole decimals and doubles become Int32,
        /// so 4.0 is written as 4 while 4.5 stays as it is; values beyond the Int32 range make
        /// Convert.ToInt32 throw, which the caller turns into a null result. Guids are written
        /// upper-case in braces. Dates are written either as an OLE Automation number in text or as
        /// text with milliseconds and a Z suffix.
        /// </summary>
        private object JSONEncode(object value, FieldMapping mapping)
        {
            switch (value.GetType().Name.ToLower())
            {
                case "decimal":
                    if (decimal.Remainder((decimal)value, decimal.One) == decimal.Zero)
                    {
                        return Convert.ToInt32(value);
                    }

                    break;
                case "double":
                    if (((double)value % 1) == 0)
                    {
                        return Convert.ToInt32(value);
                    }

                    break;
                case "guid":
                    return "{" + value.ToString().ToUpper() + "}";
                case "datetime":
                    if (mapping.DateAsNumber)
                    {
                        return ((DateTime)value).ToOADate().ToString();
                    }
                    return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                default:
                    return value;
            }

            return value;

        }

        /// <summary>
        /// Returns the item type of a sequence, such as Student for List&lt;Student&gt; or
        /// Student[], and the type itself when it is not a sequence; string does not count as a
        /// sequence.
        /// </summary>
        internal static Type GetElementType(Type seqType)
        {
            Type ienum = FindIEnumerable(seqType);
            if (ienum == null) return seqType;
            return ienum.GetGenericArguments()[0];
        }

        /// <summary>
        /// Searches for the IEnumerable&lt;T&gt; that a type implements: arrays directly, then
        /// generic arguments that the type enumerates, then each interface recursively, then up the
        /// base type chain.
        /// </summary>
        private static Type FindIEnumerable(Type seqType)
        {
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
        /// Persists the cached document, loading it first if nothing has touched it yet. This is
        /// the only step that writes to storage.
        /// </summary>
        public override bool UpdateSource()
        {
            return WriteToJsonFile(GetDocument());
        }

        /// <summary>
        /// The whole document is serialized, indented by default, encoded as UTF-8, and replaces
        /// the file contents. Failures are logged and reported as false.
        /// </summary>
        private bool WriteToJsonFile(JObject jsonDoc)
        {
            bool result = false;

            try
            {
                byte[] data = Encoding.UTF8.GetBytes(jsonDoc.ToString());

                FileAdapter.OverwriteDataStream(_schoolId, _filePath, _fileToken, data).WaitAndUnwrapException();

                result = true;
            }
            catch (Exception e)
            {
                _logger.LogError($"Error writing to JSON to file: " + e.Message + "\n" + e.StackTrace);
            }

            return result;
        }
        #endregion
    }
}
