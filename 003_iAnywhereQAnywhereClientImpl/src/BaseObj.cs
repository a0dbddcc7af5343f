namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Beans representing a table row should implement this interface.
    /// </summary>
    interface BaseObj
    {
        /// <summary>
        /// Gets the value of a given field.
        /// </summary>
        object GetVal(string field);

        /// <summary>
        /// Sets the value of a given field.
        /// </summary>
        void SetVal(string field, object val);
    }
}
