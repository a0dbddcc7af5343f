/*
 * Wraps another repository and passes every call straight to it, with the same arguments and the
 * same return value. Each operation comes in two forms, one without and one with a transaction,
 * and both go to the same wrapped object. Nothing is stored here except the wrapped reference, and
 * no call is checked or changed on the way.
 */
using System;
using System.Text;
using System.Collections;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// A BeanRepository that forwards every call to another BeanRepository.
    /// </summary>
    internal class DelegatingBeanRepository : BeanRepository
    {
	/// <summary>
	/// Protected, so derived classes can reach the wrapped repository directly; every method here
	/// uses it.
	/// </summary>
	protected BeanRepository delegateRepository;
	public DelegatingBeanRepository(BeanRepository delegateRepository)
	{
	    // No null check is made here, so a null argument only fails, with NullReferenceException,
	    // when the first call is forwarded.
	    this.delegateRepository = delegateRepository;
	}

	public void Add(Object obj)
	{
	    delegateRepository.Add(obj);
	}


	public void Update(Object obj)
	{
	    delegateRepository.Update(obj);
	}

	/// <summary>
	/// Both parameter arrays pass through unchanged and in the same positions, so the wrapped
	/// repository alone decides how they bind to the expressions and the filter.
	/// </summary>
	public void Update(String[] propsToUpdate, String[] exprs, Object[] exprParamz, Filter srchFilter, Object[] paramz) 
	{
	    delegateRepository.Update(propsToUpdate, exprs, exprParamz, srchFilter, paramz);
	}

	public void Upsert(Object obj)
	{
	    delegateRepository.Upsert(obj);
	}


	public Filter GetSubSelect(Filter filter, Object[] paramz, String compColumn, String inColumn, int inColumnOwner, bool notIn)
	{
	    return delegateRepository.GetSubSelect(filter, paramz, compColumn, inColumn, inColumnOwner, notIn);
	}

	public void Remove(Object obj)
	{
	    delegateRepository.Remove(obj);
	}


	public void Remove(Filter srchFilter, Object[] paramz) 
	{
	    delegateRepository.Remove(srchFilter, paramz);
	}

	public void CustomStatement(String sql, bool isQuery) 
	{
	    // The cast gives the null a definite type, so the call binds to the overload that takes a
	    // parameter array; this form passes no parameters.
	    delegateRepository.CustomStatement(sql, (Object[])null, isQuery);
	}

	public void CustomStatement(String sql, Object[] paramz, bool isQuery) 
	{
	    delegateRepository.CustomStatement(sql, paramz, isQuery);
	}
 
	public IEnumerator GetAll()
	{
	   // The enumerator is returned exactly as the wrapped repository produced it, without being
	   // copied or buffered here.
	   return delegateRepository.GetAll();
	}


	public IEnumerator GetByFilter(Filter filter, Object[] paramz) 
	{
	    return delegateRepository.GetByFilter(filter, paramz);
	}

 
	public void Get(Object obj) 
	{
	    delegateRepository.Get(obj);
	}

	public Object GetFirstByFilter(Filter filter, Object[] paramz)
	{
	    return delegateRepository.GetFirstByFilter(filter, paramz);
	}

	public IEnumerator GetValues(String valueExpr, Filter filter, Object[] paramz, bool distinct) 
	{
	    return delegateRepository.GetValues(valueExpr, filter, paramz, distinct);
	}

	public Object GetScalar(String valueExpr, Filter filter, Object[] paramz) 
	{
	    return delegateRepository.GetScalar(valueExpr, filter, paramz);
	}

	public long GetBytes(String valueExpr, Filter filter, Object[] paramz, long offset, long length, byte[] dest)
	{
	    // offset, length and dest are passed on untouched. The returned count comes from the
	    // wrapped repository, and nothing here checks that dest is large enough.
	    return delegateRepository.GetBytes(valueExpr, filter, paramz, offset, length, dest);
	}
	
	///
	/// Transactional methods:
	///

	public void Add(Object obj, BeanRepositoryTransaction transaction) 
	{
	    // The transaction is handed on as given. This wrapper never begins, commits or rolls it
	    // back, so the caller controls its lifetime.
	    delegateRepository.Add(obj, transaction);
	}

	public void Remove(Object obj, BeanRepositoryTransaction transaction) 
	{
	    delegateRepository.Remove(obj, transaction);
	}


	public void Remove(Filter srchFilter, Object[] paramz, BeanRepositoryTransaction transaction) 
	{
	    delegateRepository.Remove(srchFilter, paramz, transaction);
	}


	public void CustomStatement(String sql, bool isQuery, BeanRepositoryTransaction transaction) 
	{
	    // This is the same typed-null cast as the form without a transaction, with the transaction
	    // added.
	    delegateRepository.CustomStatement(sql, (Object[])null, isQuery, transaction);
	}

	public void CustomStatement(String sql, Object[] paramz, bool isQuery, BeanRepositoryTransaction transaction) 
	{
	    delegateRepository.CustomStatement(sql, paramz, isQuery, transaction);
	}

	public void Update(String[] propsToUpdate, String[] exprs, Object[] exprParamz, Filter srchFilter, 
			   Object[] paramz, BeanRepositoryTransaction transaction) 
	{
	    delegateRepository.Update(propsToUpdate, exprs, exprParamz, srchFilter, paramz, transaction);
	}


	public void Update(Object obj, BeanRepositoryTransaction transaction)  
	{
	    delegateRepository.Update(obj, transaction);
	}

	public void Upsert(Object obj, BeanRepositoryTransaction transaction)  
	{
	    delegateRepository.Upsert(obj, transaction);
	}
 
	public IEnumerator GetAll(BeanRepositoryTransaction transaction) 
	{
	    return delegateRepository.GetAll(transaction);
	}


	public IEnumerator GetByFilter(Filter filter, Object[] paramz, BeanRepositoryTransaction transaction) 
	{
	    return delegateRepository.GetByFilter(filter, paramz, transaction);
	}

 
	public void Get(Object obj, BeanRepositoryTransaction transaction) 
	{
	    delegateRepository.Get(obj, transaction);
	}

	public Object GetFirstByFilter(Filter filter, Object[] paramz, BeanRepositoryTransaction transaction) 
	{
	    return delegateRepository.GetFirstByFilter(filter, paramz, transaction);
	}

	public IEnumerator GetValues(String valueExpr, Filter filter, Object[] paramz, bool distinct, BeanRepositoryTransaction transaction) 
	{
	    return delegateRepository.GetValues(valueExpr, filter, paramz, distinct, transaction);
	}

	public Object GetScalar(String valueExpr, Filter filter, Object[] paramz, BeanRepositoryTransaction transaction) 
	{
	    return delegateRepository.GetScalar(valueExpr, filter, paramz, transaction);
	}

	public long GetBytes(String valueExpr, Filter filter, Object[] paramz, long offset, long length, byte[] dest, BeanRepositoryTransaction transaction)
	{
	    return delegateRepository.GetBytes(valueExpr, filter, paramz, offset, length, dest, transaction);
	}



	public Object[] ExtractValues(FilterByKeys filter, Object obj) 
	{
	    // No transaction overload exists for this call; the key filter and the object go straight
	    // through.
	    return delegateRepository.ExtractValues(filter, obj);
	}

	/// <summary>
	/// Add a listener which is notified when changes occur
	/// </summary>
	public void AddChangeListener(ChangeListener listener)
	{
	    // Listeners are registered on the wrapped repository, so anyone else holding that
	    // repository shares them.
	    delegateRepository.AddChangeListener(listener);
	}

	/// <summary>
	/// Remove a listener which is notified when changes occur
	/// </summary>
	public void RemoveChangeListener(ChangeListener listener)
	{
	    delegateRepository.RemoveChangeListener(listener);
	}

	/// <summary>
	/// Add a vetoable change listener
	/// </summary>
	public void AddVetoableChangeListener(VetoableChangeListener listener)
	{
	    // No method here catches anything, so a veto or any other exception from the wrapped
	    // repository reaches the caller unchanged.
	    delegateRepository.AddVetoableChangeListener(listener);
	}

	/// <summary>
	/// Remove a vetoable change listener
	/// </summary>
	public void RemoveVetoableChangeListener(VetoableChangeListener listener)
	{
	    delegateRepository.RemoveVetoableChangeListener(listener);
	}


    }
}
