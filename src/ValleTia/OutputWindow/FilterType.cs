namespace ValleTia.OutputWindow
{
    /// <summary>
    /// Enum to filter on type. All/Error/Warning/Warning+Error/Info. 
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        ///Enums indicates no filtering applied
        /// </summary>
        NoFilter = 0,

        /// <summary>
        /// Enums indicates includes only error messages
        /// </summary>
        Errors,
      
        /// <summary>
        /// Enums indicates includes only informational messages
        /// </summary>
        Information,

        /// <summary>
        /// Enums indicates includes only warning messages
        /// </summary>
        Warning,

        /// <summary>
        /// Enums indicates includes warning and error messages
        /// </summary>
        WarningAndErrors
     }
}
