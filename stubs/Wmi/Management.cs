/*
 * STAND-IN for WMI (System.Management), which this machine lacks. It declares only the members the
 * program calls and answers them from a simulated machine: one XML file, named by the environment
 * variable WMI_STANDIN_XML, else wmi.xml beside the program, read again at each query. The file's
 * root holds <namespace path="root\..."> elements; each child element is an instance of the class
 * that the element names, its attributes being the instance's properties. InvokeMethod does not act
 * on this machine: it prints one line naming the class, the method and its in-parameters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
        /// <summary>
        /// Reads the simulated machine and returns the instances of className in scope.
        /// </summary>
        internal static ManagementObjectCollection Query(string scope, string className)
        {
            string file = Environment.GetEnvironmentVariable("WMI_STANDIN_XML");
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.xml");
            }
            XmlDocument document = new XmlDocument();
            document.Load(file);

            ManagementObjectCollection result = new ManagementObjectCollection();
            foreach (XmlElement ns in document.DocumentElement.SelectNodes("namespace"))
            {
                if (!string.Equals(ns.GetAttribute("path"), scope, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (XmlElement instance in ns.ChildNodes.OfType<XmlElement>().Where(e => string.Equals(e.Name, className, StringComparison.OrdinalIgnoreCase)))
                {
                    ManagementObject item = new ManagementObject { ClassName = instance.Name };
                    foreach (XmlAttribute property in instance.Attributes)
                    {
                        item[property.Name] = property.Value;
                    }
                    result.Add(item);
                }
            }
            return result;
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal string ClassName { get; set; }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
            set { m_properties[propertyName] = value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (!m_properties.TryGetValue(propertyName, out value))
            {
                throw new ManagementException("Not found: " + ClassName + "." + propertyName);
            }
            return value;
        }

        internal IEnumerable<KeyValuePair<string, object>> Properties
        {
            get { return m_properties; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject { ClassName = ClassName };
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            Console.WriteLine("WMI: " + ClassName + "." + methodName + "(" +
                string.Join(", ", inParameters.Properties.Select(p => p.Key + "=" + p.Value)) + ")");
            return new ManagementBaseObject { ClassName = ClassName };
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string m_scope;
        private readonly string m_query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            m_scope = scope;
            m_query = queryString;
        }

        /// <summary>
        /// Runs a query of the form SELECT * FROM Class.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            string[] words = m_query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return ManagementObjectCollection.Query(m_scope, words.Last());
        }
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ConnectionOptions Options { get; } = new ConnectionOptions();
    }

    public class ManagementClass : ManagementObject
    {
        /// <summary>
        /// The program names its class without a namespace, which means root\cimv2.
        /// </summary>
        public ManagementClass(string path)
        {
            ClassName = path;
        }

        public ManagementScope Scope { get; } = new ManagementScope();

        /// <summary>
        /// Binds to the class; its instances are read when GetInstances is called.
        /// </summary>
        public void Get()
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            return ManagementObjectCollection.Query(@"root\cimv2", ClassName);
        }
    }
}
