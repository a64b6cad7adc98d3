/*
 * Holds one stored-procedure argument with its value, direction, result cell and type text, and
 * can copy itself.
 */
using System.ComponentModel;
using System.Data;
using GrapeCity.Forguncy.ServerApi;

namespace CommonUtilities
{
    public class StoredProcedureParamter : IStoredProcedureParamter, System.ICloneable
    {
        [DefaultValue(null)]
        public string Name { get; set; }

        [DefaultValue(null)]
        public object Value { get; set; }

        /// <summary>
        /// DefaultValue only records metadata; the initializer is what actually sets Input, so the
        /// two must change together.
        /// </summary>
        [DefaultValue(ParameterDirection.Input)]
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        [DefaultValue(null)]
        public object ReturnCell { get; set; }

        [DefaultValue(null)]
        public string DataType { get; set; }

        public object Clone()
        {
            // Value and ReturnCell are cloned only when they implement ICloneable; any other
            // object is shared between the original and the copy.
            return new StoredProcedureParamter
            {
                Name = Name,
                Value = Value is System.ICloneable ? (Value as System.ICloneable).Clone() : Value,
                Direction = Direction,
                ReturnCell = ReturnCell is System.ICloneable ? (ReturnCell as System.ICloneable).Clone() : ReturnCell,
                DataType = DataType,
            };
        }
    }
}
