namespace Bralerio.Shared.VMGold
{
    /// <summary>
    /// Names the VMGold databases and their objects as the SQL text of the reports writes them.
    /// </summary>
    public static class DBSettings
    {
        /// <summary>
        /// The owner of the application database's tables and procedures.
        /// </summary>
        public const string DBObjectOwner = "dbo";

        /// <summary>
        /// The default entry of the application's connectionStrings.
        /// </summary>
        public const string DBSourceKey = "VMGSys";

        /// <summary>
        /// The application database's name for the database in use.
        /// </summary>
        public static string AppDBName(string dbInUse)
        {
            return dbInUse;
        }
    }
}
