/*
 * Base for query filters. It holds how many placeholder parameters the filter needs and the
 * columns to sort by, and createParametersHolder sizes an argument array to match that count.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Boilerplate stuff for any filter.
	/// </summary>
	abstract class Filter
	{
		// the ascending sort order
		public const int DIRECTION_ASC = 0;

		protected int totalParams;
		protected string[] orderBy;

		public Filter(int totalParams, string[] orderBy)
		{
			this.totalParams = totalParams;
			this.orderBy = orderBy;
		}

		public int TotalParameters
		{
			get
			{
				return totalParams;
			}
		}

		public Object[] createParametersHolder()
		{
			return new Object[TotalParameters];
		}

		public string[] OrderBy
		{
			get
			{
				return orderBy;
			}
		}
	}
}
