/*
 * Pairs a change type with the object the change concerns. Both are set once in the constructor
 * and exposed read-only, so an event never changes after it is created.
 */
using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
    /// <summary>
    /// Describes a change made to an object in a repository.
    /// </summary>
    internal class ChangeEvent
    {
	private ChangeEventType evtType;
        private Object obj; //The object that was added / removed / updated

        public ChangeEvent(ChangeEventType evtType, Object obj)
        {
	    this.evtType = evtType;
	    this.obj = obj;
	}

	public ChangeEventType EventType
	{
	    get { return evtType; }
	}

	public Object EventObject
	{
	    get { return obj; }
	}
    }
}
