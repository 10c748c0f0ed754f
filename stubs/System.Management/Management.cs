// Stand-in for WMI's process list (System.Management) where Windows is not: only the members
// ProcessUtil calls. A query for Win32_Process lists the processes running now, read from
// /proc/<pid>/exe; no other WMI class is served.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// A query for the given properties of the instances of one WMI class.
    /// </summary>
    public class SelectQuery
    {
        public SelectQuery(string className, string condition, string[] selectedProperties)
        {
            ClassName = className;
        }

        internal string ClassName { get; }
    }

    /// <summary>
    /// Runs a query.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly SelectQuery _query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            _query = query;
        }

        /// <summary>
        /// One object per running process whose executable can be read, with ExecutablePath and Name.
        /// </summary>
        public List<ManagementObject> Get()
        {
            if (!string.Equals(_query.ClassName, "Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Only Win32_Process is served: " + _query.ClassName);
            }
            List<ManagementObject> processes = new List<ManagementObject>();
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                // Only the numbered folders are processes; /proc/self would list this one twice.
                string executablePath = int.TryParse(Path.GetFileName(folder), out _) ? ReadLink(Path.Combine(folder, "exe")) : null;
                if (executablePath != null)
                {
                    processes.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "ExecutablePath", executablePath },
                        { "Name", Path.GetFileName(executablePath) },
                    }));
                }
            }
            return processes;
        }

        [DllImport("libc", EntryPoint = "readlink", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        /// <summary>
        /// The target of a symbolic link, or null where it cannot be read.
        /// </summary>
        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            long length = readlink(path, buffer, (IntPtr)buffer.Length).ToInt64();
            return length > 0 ? Encoding.UTF8.GetString(buffer, 0, (int)length) : null;
        }
    }

    /// <summary>
    /// One WMI instance: its properties by name.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }
    }
}
