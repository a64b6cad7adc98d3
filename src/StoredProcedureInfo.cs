/*
 * Names a stored procedure and lists its parameters, starting with an empty, non-null list.
 */
using System.Collections.Generic;

namespace CommonUtilities
{
    public class StoredProcedureInfo
    {
        public string Name { get; set; }
        public List<ParameterInfo> Parameters { get; set; } = new List<ParameterInfo>();
    }
}
