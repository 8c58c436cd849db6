// Stand-in for WMI (System.Management), a Windows service. A query's FROM class names a
// tab-separated table of the machine's devices in the working directory (Win32_PnPEntity.tsv):
// the first line holds the column names, each further line one entity; no file is an empty table.
// WQL understood: Select a,b From Class [Where Prop Like 'pattern' [or Prop Like 'pattern' ...]].
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// The real ManagementObjectSearcher asks the WMI service; this stub answers Get from a file
    /// only, and its Dispose does nothing.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        const string CONDITION = @"(\w+)\s+like\s+'((?:[^'\\]|\\.)*)'";
        string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match q = Regex.Match(query, @"^\s*select\s+(.+?)\s+from\s+(\w+)(?:\s+where\s+(.*?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!q.Success)
            {
                throw new NotSupportedException("WQL: " + query);
            }
            string[] selected = q.Groups[1].Value.Split(',').Select(s => s.Trim()).ToArray();
            List<KeyValuePair<string, Regex>> conditions = new List<KeyValuePair<string, Regex>>();
            if (q.Groups[3].Success)
            {
                if (!Regex.IsMatch(q.Groups[3].Value, "^" + CONDITION + @"(?:\s+or\s+" + CONDITION + ")*$", RegexOptions.IgnoreCase))
                {
                    throw new NotSupportedException("WQL: " + query);
                }
                foreach (Match c in Regex.Matches(q.Groups[3].Value, CONDITION, RegexOptions.IgnoreCase))
                {
                    string pattern = Regex.Replace(c.Groups[2].Value, @"\\(.)", "$1");
                    // In WQL, LIKE also treats [ ] as a character set, as in [a-f], and ^ inside
                    // brackets as negation; here only % and _ are wildcards, and Regex.Escape
                    // makes brackets literal.
                    pattern = Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".");
                    conditions.Add(new KeyValuePair<string, Regex>(c.Groups[1].Value,
                        new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline)));
                }
            }

            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            string table = q.Groups[2].Value + ".tsv";
            if (File.Exists(table))
            {
                string[] lines = File.ReadAllLines(table);
                List<string> columns = lines.Length > 0 ? lines[0].Split('\t').ToList() : new List<string>();
                foreach (string line in lines.Skip(1).Where(l => l.Length > 0))
                {
                    string[] cells = line.Split('\t');
                    Func<string, string> cell = name =>
                    {
                        int i = columns.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
                        return i >= 0 && i < cells.Length ? cells[i] : null;
                    };
                    if (conditions.Count == 0 || conditions.Any(c => cell(c.Key) != null && c.Value.IsMatch(cell(c.Key))))
                    {
                        found.Add(new ManagementBaseObject(selected.ToDictionary(s => s, cell, StringComparer.OrdinalIgnoreCase)));
                    }
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        Dictionary<string, string> properties;

        internal ManagementBaseObject(Dictionary<string, string> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException from the dictionary here, while
        /// System.Management throws a ManagementException.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }
}
