/*
 * Carries three switches for table creation. The parameterless constructor turns on only
 * AutoCreateID, while the other constructor sets all three from its arguments.
 */
namespace CommonUtilities
{
    public class CreateTableOptions
    {
        public CreateTableOptions()
        {
            // The other two flags stay at the bool default, false.
            AutoCreateID = true;
        }

        public CreateTableOptions(bool autoCreateID, bool autoCreateConcurenceControlColumn, bool autoCreateUpdateHelpColumn)
        {
            AutoCreateID = autoCreateID;
            AutoCreateConcurenceControlColumn = autoCreateConcurenceControlColumn;
            AutoCreateUpdateHelpColumn = autoCreateUpdateHelpColumn;
        }

        public bool AutoCreateID { get; set; }

        public bool AutoCreateConcurenceControlColumn { get; set; }

        public bool AutoCreateUpdateHelpColumn { get; set; }
    }
}
