// Stand-in for Windows Management (WMI), which exists only on Windows: Mono's System.Management
// throws NotImplementedException. It holds only what License.GetID calls. The class
// Win32_Processor has one instance, whose ProcessorID is this machine's name; every other class
// has none. The program's own build keeps the framework's System.Management.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// Answers a query by its class name alone. Each call to Get builds a new list, and the
    /// collection wraps that list's enumerator, so foreach works without the framework's collection
    /// interfaces.
    /// </summary>
    public class ObjectQuery
    {
        internal string ClassName;
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className)
        {
            ClassName = className;
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException from the dictionary here,
            // unlike the framework's class, which throws a ManagementException.
            get { return Properties[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            if (string.Equals(query.ClassName, "Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                ManagementObject processor = new ManagementObject();
                processor.Properties["ProcessorID"] = Environment.MachineName;
                found.Add(processor);
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private List<ManagementBaseObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current
            {
                get { return inner.Current; }
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Dispose()
            {
                inner.Dispose();
            }
        }
    }
}
