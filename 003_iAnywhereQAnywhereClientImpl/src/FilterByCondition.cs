namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Filter based on a condition that will be compiled into a WHERE clause.
    /// </summary>
    class FilterByCondition : Filter
    {
        private string condition;

        public FilterByCondition(string condition, int totalParams, string[] orderBy) : base(totalParams, orderBy)
        {
            this.condition = condition;
        }

        /// <summary>
        /// Makes it possible to reuse this instance, IF the repository itself doesn't keep references to this object (as opposed to parameters).
        ///
        /// condition: the condition to be compiled into a WHERE clause.
        /// totalParams: total number of parameters the condition holds (total length of the parameters array to be used).
        /// orderBy: new sorting collumn list.
        /// </summary>
        public void Reuse(string condition, int totalParams, string[] orderBy)
        {
            this.totalParams = totalParams;
            this.orderBy = orderBy;
            this.condition = condition;
        }

        public string Condition
        {
            get
            {
                return condition;
            }
        }
    }
}
