using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelteRia.Configuration;
using System.Reflection;
using System.Xml.Serialization;
using ZenvaFen.Settings;
using ZenvaFen.Azure;
using System.Linq.Expressions;
using SelteRia.DataManagers;

namespace SelteRia.FileIO
{
    /// <summary>
    /// T is the raw row type read from the source. U is the record type mapped from each row.
    /// </summary>
    public abstract class FileAdapter<T> : FileAdapter, IFileAdapter
    {
        protected IEnumerable<T> _dataSource;
        protected int _schoolId;
        protected string _filePath;
        protected string _fileToken;
        protected string _extension;

        protected SelteRia.Configuration.MappingDefinition.MappingType _sourceType;
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each
        /// FileAdapter&lt;T&gt; loads and holds its own copy of the config.
        /// </summary>
        protected static MappingConfiguration _config;
        
        protected Dictionary<Type, ObjectFieldMappings> _objectFieldMappings;
        protected Microsoft.Extensions.Logging.ILogger _logger;
        #region protected methods
        protected abstract IEnumerable<T> LoadDataSource<U>();
        public abstract void ClearDataSource<U>();

        protected abstract U ReadSingleObject<U>(T sourceData);

        protected abstract bool WriteSingleObject<U>(U writeData);

        protected abstract bool WriteMultiObject<U>(IEnumerable<U> writeData);

        public FileAdapter (int schoolId, string filePath, string fileToken,   MappingDefinition.MappingType sourceType, Microsoft.Extensions.Logging.ILogger logger)
        {
            _schoolId = schoolId;
            _filePath = filePath;
            _fileToken = fileToken;
            // The extension keeps its case but loses the dot, so "data.CSV" gives "CSV". It is
            // matched case-sensitively against the mapping's Extension.
            _extension = System.IO.Path.GetExtension(_filePath).Replace(".", "");
            _sourceType = sourceType;
            _objectFieldMappings = new Dictionary<Type, ObjectFieldMappings>();
            _logger = logger;
        }

        public DataContainer<U> ReadSourceData<U>()
        {
            // Each read replaces the previous data source.
            _dataSource = this.LoadDataSource<U>();

            var returnDataContainer = new DataContainer<U>();
            if (_dataSource != null)
            {
                foreach (T row in _dataSource)
                {
                    U returnValue = this.ReadSingleObject<U>(row);
                    // Rows that map to default(U) are dropped. That is null for reference types,
                    // and also zero-valued results for value types.
                    if (!object.Equals(returnValue, default(U)))   
                    {
                        returnDataContainer.Add(returnValue);
                    }
                }
            }

            return returnDataContainer;
        }

        public bool WriteSourceData<U>(DataContainer<U> writeData)
        {
            // The source is cleared first, so afterwards it holds only writeData. If the write
            // then fails, the earlier contents are already gone.
            this.ClearDataSource<U>();
            if (!this.WriteMultiObject(writeData))
            {
                // A false result from the writer becomes an exception, so this method only ever
                // returns true.
                throw new Exception(string.Format("An exception occurred writing datatype {0} to source file", typeof(U).Name));
            }
            return true;
        }

        public bool WriteSingleSourceData<U>(U writeData)
        {
            if (!this.WriteSingleObject(writeData))
            {
                throw new Exception(string.Format("An exception occurred writing datatype {0} to source file", typeof(U).Name));
            }
            return true;
        }
        
        /// <summary>
        /// calls the underlying method to save the data
        /// </summary>
        /// <returns></returns>
        public abstract bool UpdateSource();

        /// <summary>
        /// Load mapping data for the given object type
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        protected ObjectFieldMappings GetObjectMapping(Type objectType)
        {
            if (_objectFieldMappings.ContainsKey(objectType))
            {
                return _objectFieldMappings[objectType];
            }
            else
            {
                // Load the file if not done so already
                this.LoadConfig();

                // get mapping for provided type
                var singleMapping = _config.Mappings.Where(p => p.Type.Equals(_sourceType) && string.Equals(p.Extension, this._extension));
                // A mapping for this extension wins over the default mapping, which has a null
                // Extension, for the object types it holds; a type it lacks is taken from the
                // default mapping. If several match, the first one is used.
                var defaultMapping = _config.Mappings.Where(p => p.Type.Equals(_sourceType) && p.Extension == null);

                IEnumerable<MappingDefinition> mappingData;
                if (singleMapping.Any())
                {
                    mappingData = singleMapping;
                }
                else if (defaultMapping.Any())
                {
                    mappingData = defaultMapping;
                }
                else
                {
                    throw new Exception(string.Format("No mapping data was found for the file type {0}", _sourceType));
                }

                // Objects are matched by their short type name without a namespace, so two types
                // with the same Name share one mapping.
                var typeName = objectType.Name;

                var mapping = mappingData.Take(1).Single().Objects.Concat(defaultMapping.Take(1).SelectMany(p => p.Objects)).Where(p => p.Type.Equals(typeName));
                if (mapping.Any())
                {
                    return mapping.Take(1).Single();
                }
                else
                {
                    throw new Exception(string.Format("No mapping data was found for the object type {0}", typeName));
                }
            }
        }

        /// <summary>
        /// Load mapping data for the given object type
        /// and field
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        protected FieldMapping GetFieldMapping<U>(string fieldName)
        {
            var objectType = typeof(U);
            var objectMapping = this.GetObjectMapping(objectType);
            
            // The Target must match exactly and case-sensitively. The first match wins.
            var mapping = objectMapping.Fields.Where(p => p.Target.Equals(fieldName));
            if (mapping.Any())
            {
                return mapping.Take(1).Single();
            }
            else
            {
                throw new Exception(string.Format("No mapping data was found for the field {0}", fieldName));
            }
        }

        /// <summary>
        /// Load the config file if it has not been loaded yet.
        /// Once complete it will load config into static variable
        /// that is available from all implementations
        /// </summary>
        protected void LoadConfig()
        {
            // Load the config file. This file is shared by all
            // instances of this object, so there is no need to
            // read it for each instance of the application
            if (_config == null)
            {
                var xmlSerializer = new XmlSerializer(typeof(MappingConfiguration));
                var assembly = Assembly.GetAssembly(typeof(FileAdapter<T>));

                // The resource name must match the embedded name exactly.
                // GetManifestResourceStream returns null when no resource has that name.
                using (Stream stream = assembly.GetManifestResourceStream("SelteRia.Configuration.Mappings.config"))
                {
                    _config = xmlSerializer.Deserialize(stream) as MappingConfiguration;
                }
            }
        }

        /// <summary>
        /// Returns the text between each '[' and the next ']'. For example, "[A] &gt; 1 and [B]"
        /// gives A and B. Nested brackets are not balanced, so "[a[b]]" gives "a[b". An empty
        /// string gives an empty list.
        /// </summary>
        protected IEnumerable<string> ExtractConiditionFields(string conditions)
        {
            var returnValue = new List<string>();
            int endPos;
            int startPos = 0;
            do
            {
                startPos = conditions.IndexOf('[', startPos);
                if (startPos >=0)
                {
                    endPos = conditions.IndexOf(']', startPos);
                    // A '[' with no closing ']' ends the scan. Fields found before it are still
                    // returned.
                    if (endPos > 0)
                    {
                        returnValue.Add(conditions.Substring(startPos+1, (endPos - startPos - 1)));
                        // The next search starts at the ']' just found, which cannot match '['.
                        startPos = endPos;
                    }
                    else
                    {
                        startPos = -1;
                    }
                }

            } while (startPos >= 0);

            return returnValue;
        }
        #endregion
    }
}
