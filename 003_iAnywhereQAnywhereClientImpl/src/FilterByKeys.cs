namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Filter bean using one of its keys.
    /// </summary>
    class FilterByKeys : Filter
    {                                        
        private string[] keys;

        public FilterByKeys(string[] keys, string[] orderBy) : base(keys.Length, orderBy)
        {
            this.keys = keys;
        }

        public string[] Keys
        {
            get
            {
                return keys;
            }
        }

        /// <summary>
        /// Makes it possible to reuse this instance, IF the repository itself doesn't keep references to this object (as opposed to parameters).
        ///
        /// keys: new filter keys.
        /// orderBy: new sorting collumn list.
        /// </summary>
        public void Reuse(string[] keys, string[] orderBy)
        {
            this.keys = keys;
            this.totalParams = keys.Length;
            this.orderBy = orderBy;
        }

    }
}
