using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bralerio.Shared.Report
{
    /// <summary>
    /// One named value handed by the report page to the report class.
    /// </summary>
    public class ProcessParameter
    {
        public ProcessParameter(object value)
        {
            this.Value = value;
        }

        public object Value { get; set; }
    }

    /// <summary>
    /// The name-value pairs of a report's parameters.
    /// </summary>
    public class ProcessParameters
    {
        private Dictionary<string, ProcessParameter> parameters =
            new Dictionary<string, ProcessParameter>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, object value)
        {
            parameters[name] = new ProcessParameter(value);
        }

        /// <summary>
        /// The parameter of that name, or null when it was not given.
        /// </summary>
        public ProcessParameter Item(string name)
        {
            ProcessParameter parameter = null;
            parameters.TryGetValue(name, out parameter);
            return parameter;
        }

        [IndexerName("Parameter")]
        public ProcessParameter this[string name]
        {
            get { return Item(name); }
        }
    }
}
