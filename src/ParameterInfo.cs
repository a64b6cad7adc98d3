/*
 * Describes one stored-procedure parameter by name, direction, position and database type text.
 */
using System.Data;

namespace CommonUtilities
{
    public class ParameterInfo
    {
        public string Name { get; set; }
        public ParameterDirection ParDirection { get; set; }
        public int Sequence { get; set; }
        public string DataType { get; set; }
    }
}
