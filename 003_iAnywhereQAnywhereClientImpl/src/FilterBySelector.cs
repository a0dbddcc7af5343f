using System.Collections;

namespace iAnywhere.QAnywhere.ClientImpl
{
	/// <summary>
	/// Filter based on selector and properties defined at a query time.
	/// </summary>
	class FilterBySelector : FilterByCondition
	{
		private ArrayList selectorProps;
		private string extendedFrom;

		public FilterBySelector(
			string/*|null*/ extendedFrom,
			string condition,
			int totalParms,
			ArrayList selectorProps,
			string[] orderBy) : base(condition, totalParms, orderBy)
		{
			this.extendedFrom = extendedFrom;
			this.selectorProps = selectorProps;
		}

		public ArrayList SelectorProps
		{
			get
			{
				return selectorProps;
			}
		}

		// extended FROM: something like "Message, MessageProps"
		public string ExtendedFrom
		{
			get
			{
				return extendedFrom;
			}
		}
	}
}
