using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace blazeDBInterface
{
    /// <summary>
    /// Code to initialize and manage the connection string
    /// </summary>
    [System.Serializable()]
    public class connectionStrings : PersistedDatabaseTable
    {
        /// <summary>
        /// Singleton pattern
        /// </summary>
        private static connectionStrings _instance;
        public static connectionStrings Instance
        {
            get
            {
                // Lazily created on first access; this check is not synchronized between threads.
                if (_instance == null)
                {
                    _instance = new connectionStrings();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public connectionStrings()
        { 
            // Add is populated in the constructor so GetConnectionString never dereferences null,
            // even before Initialize runs.
            _add = new add(); 
        }

        /// <summary>
        /// Initialize the connection string from the XML configuration file
        /// </summary>
        /// <param name="configFileName">The XML file name</param>
        public void Initialize(string configFileName)
        {
            //if _instance is null, then we are being asked to provide the connection string for use in
            //deserializing. Don't try to load it
            if (_instance != null && string.IsNullOrEmpty(_instance.Add.connectionString) && !string.IsNullOrEmpty(configFileName))
            {
                // Assemble the full path, go fetch the data
                string configFilePath = AssembleFilePath(configFileName);
                // Deserializes a whole new connectionStrings; its constructor runs and sees
                // _instance already set.
                var connstr = DeSerializeFromFile<connectionStrings>(configFilePath);
                // Did we get data from the file?  Update the data if yes
                if (connstr != null)
                {
                    // Copies the values into this object's Add rather than replacing the instance,
                    // so references already handed out stay valid.
                    Add.name = connstr.Add.name;
					Add.connectionString = connstr.Add.connectionString;
                    Add.providerName = connstr.Add.providerName;
                }
            }
        }

        public string GetConnectionString()
        {
            // Returns null until Initialize has loaded a file.
            return Add.connectionString;
        }

		/// <summary>
		/// Specify the content of the add element of the config file
		/// </summary>
		private add _add;
		public add Add
		{
			get
			{
				return _add;
			}
			set
			{
				_add = value;
			}
		}
        protected T DeSerializeFromFile<T>(string filePath)
        {
           
            // A missing file or malformed XML throws here, and the exception propagates to
            // Initialize's caller.
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(T));
            // A FileStream is needed to read the XML document.
            using (TextReader readStream = new StreamReader(filePath))
            {
                // Call the Deserialize method to restore the object's state.
                return (T)serializer.Deserialize(readStream);
            }
        }

        public void SerializeToFile<T>(string filePath, T data)
        {
            // A null path writes nothing and reports no error.
            if (filePath != null)
            {
                System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(filePath))
                {
                    serializer.Serialize(writer, data);
                }
            }
        }

		[System.Serializable()]
		public class add
		{
			private string _name;
			private string _connectionString;
            private string _providerName;
			
			[XmlAttribute("name", DataType = "string")]
			public string name
			{
				get
				{
					return _name;
				}
				set
				{
					_name = value;
				}
			}
			
			[XmlAttribute("connectionString", DataType = "string")]
			public string connectionString
			{
				get
				{
					return _connectionString;
				}
				set
				{
					_connectionString = value;
				}
			}
			
			[XmlAttribute("providerName", DataType = "string")]
			public string providerName
			{
				get
				{
					return _providerName;
				}
				set
				{
					_providerName = value;
				}
			}
		}
    }
}
