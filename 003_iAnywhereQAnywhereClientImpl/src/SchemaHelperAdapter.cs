/*
 * Gives schema helpers defaults, so a subclass only has to supply its table name, correlation name
 * and keys. Every include and exclude list defaults to null, and the join defaults to CROSS with
 * no condition.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
    internal abstract class SchemaHelperAdapter : SchemaHelper
    {
	protected SchemaHelperAdapter()
	{
	}

	public virtual string[] IncludeReadableProps
	{
	    get { return null; }
	}

	public virtual string[] ExcludeReadableProps
	{
	    get { return null; }
	}

	public virtual string[] IncludeWritableProps
	{
	    get { return null; }
	}

	public virtual string[] ExcludeWritableProps
	{
	    get { return null; }
	}

	/// <summary>
	/// A cross join needs no condition, which matches JoinCondition returning null. A subclass that
	/// changes the join type will usually need to override JoinCondition as well.
	/// </summary>
	public virtual JoinTypeType JoinType
	{
	    get { return JoinTypeType.CROSS; }
	}

	public virtual string JoinCondition
	{
	    get { return null; }
	}


	//
	// MUST OVERRIDE THESE METHODS
	//

	public abstract string TableName
	{
	    get;
	}

	public abstract string CorrelationName
	{
	    get;
	}

	public abstract string[] Keys
	{
	    get;
	}
    }
}
