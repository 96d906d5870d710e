/*
 * Compares two target objects property by property. Each side is a SimpleObjectProperties held in
 * m_objProps1 or m_objProps2, which derived classes assign, and collectPropertyDescriptors builds
 * one descriptor list that both sides share. collectValues reads both targets through each
 * descriptor and stores the chosen entries on both sides, while impArePropertiesEquivalent stops
 * at the first difference. Values judged complex go to a child provider made through
 * PropertyProviderManager, which recurses, so providers form a tree: the parent link passes option
 * flags down and the topmost provider supplies the root objects. The ObjectId variants open both
 * database objects in transactions around the same work.
 */
namespace Autodesk.Aec.PropertyManagement
{
	using System;
	using System.Collections;

    /// <summary>
    /// Base implementation for all IPropertyProvider objects.
    /// </summary>
    public  abstract class SimplePropertyProvider : IPropertyProvider
    {
        /// <summary>
        /// Slot numbers used by objectAt, objectPropertiesAt and getRootObject: 0 is the first
        /// target and 1 the second.
        /// </summary>
        public enum ObjectIndex
        {
			TargetObjectIndex1 = 0,
            TargetObjectIndex2 = 1,
        }

    /////////////////////////////////////////////////////
    //
    // Constructors and Initializers
    //
    #region ------------ Constructors and Initializers ------------

    /// <summary>
    /// Default constructor -- used by public manged interface.
    /// </summary>
    protected SimplePropertyProvider()
    {
    }

    protected SimplePropertyProvider(IPropertyProvider parentProvider)
    {
        // Goes through the ParentProvider setter, so the parent's flags are copied here as well.
        ParentProvider = parentProvider;
    }

    #endregion

    //////////////////////////////////////////////////////////////////////
    //
    // Properties and Methods (unused by unmanaged interface objects)
    //
    #region ------------ Properties and Methods (unused by unmanaged interface objects) ------------

    public IPropertyProvider ParentProvider
    {
        get { return this.m_parentProvider; }
        set
        {
            m_parentProvider = value;

            // Flags are copied through the virtual setters, so AllowNullObjects and
            // ComparablePropertiesOnly also reach both sides when they exist. A null parent leaves
            // the flags as they were, and later changes on the parent are not seen.
            if (m_parentProvider != null)
            {
                this.ExactClassTypeEquivalence = m_parentProvider.ExactClassTypeEquivalence;
                this.DifferencesOnly = m_parentProvider.DifferencesOnly;
                this.AllowNullObjects = m_parentProvider.AllowNullObjects;
                this.ComparablePropertiesOnly = m_parentProvider.ComparablePropertiesOnly;
            }
        }
    }

    #endregion

    ///////////////////////////////////////////////////////////////////
    //
    // Protected Methods
    //
    #region ------------ Protected Methods ------------

    /// <summary>
    /// Returns the object associated with the specified index.
    /// </summary>
    /// <param name="index">enumerated object index value</param>
    /// <returns>
    /// the object at the specified index.
    /// </returns>
    /// <remarks>
    /// This would be considered as part of the public interface, accept
    /// that this abstract class is directly exposed form the managed namespace -- the side
    /// effect is that we cannot make it private or protected.  The proper way to handle this
    /// would be to make this particular class internal, so that it is not visible from the
    /// managed context; however, this is not possible because the internal .NET rules require that
    /// definitions within an assembly be accessible within the defining assembly, which is not possible
    /// for classes conforming to the 'internal' constraint and extensible in derived classes.
    /// </remarks>
    protected virtual object getRootObject(ObjectIndex index)
    {
        // Walks the parent chain to the topmost provider, the one whose ParentProvider is null,
        // and asks it for the target in the requested slot; a provider with no parent answers for
        // itself. Example: in a child of a child, TargetObjectIndex2 returns the top provider's
        // second target.
        IPropertyProvider p = this;
        for( ; p != null; p = p.ParentProvider)
        {
            if(p.ParentProvider == null)
                break;
        }

        return p.objectAt((int)index);
    }

    protected virtual void transferCommonProperties()
    {
        // Pushes this provider's null-object and comparable-only flags into both sides, skipping
        // any side that is not yet assigned.
        if(this.m_objProps1 != null)
        {
            this.m_objProps1.AllowNullObjects = this.AllowNullObjects;
            this.m_objProps1.ComparablePropertiesOnly = this.ComparablePropertiesOnly;
        }

        if(this.m_objProps2 != null)
        {
            this.m_objProps2.AllowNullObjects = this.AllowNullObjects;
            this.m_objProps2.ComparablePropertiesOnly = this.ComparablePropertiesOnly;
        }
    }

    protected bool impArePropertiesEquivalent(object obj1, object obj2)
    {
        bool val = true;
        // Exactly one null target means the objects differ; when both targets are null or both are
        // set, the comparison goes on.
        if(this.isObjectNull(this.m_objProps1.TargetObject) ^ this.isObjectNull(this.m_objProps2.TargetObject))
            return false;

        // A false result from this virtual call ends the comparison as not equivalent.
        if(!collectPropertyDescriptors())
            return false;

        IObjectProperties objProps = this.objectProperties();

        // When nulls are disallowed and either target is null, objectProperties returns null, the
        // loop is skipped and the objects count as equivalent.
        if(objProps != null && objProps.PropertyDescriptors != null && objProps.PropertyDescriptors.Count > 0)
        {
            foreach(IPropertyDescriptor propDesc in objProps.PropertyDescriptors)
            {
                object val1 = null;
                object val2 = null;

                // Descriptors not used in compare leave both values null, so the null check below
                // lets them pass.
                if(propDesc.UsedInCompare)
				{
                    val &= PropertyUtilities.getValue(obj1, propDesc, out val1);
                    val &= PropertyUtilities.getValue(obj2, propDesc, out val2);

                    // A provider on side 1 with null on side 2 is the form collectValues stores
                    // for a nested object, so that child provider is asked for its own
                    // equivalence.
                    if(val1 is IPropertyProvider && val2 == null)
                    {
                        IPropertyProvider pp = val1 as IPropertyProvider;
                        if(PropertyUtilities.exceptionlessArePropertiesEquivalent(pp))
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if(PropertyUtilities.isValueComplex(val1) || PropertyUtilities.isValueComplex(val2))
                    {
                        // For a complex value on either side, a child provider compares the two
                        // sub-objects; when no provider can be created the property is skipped.
                        IPropertyProvider pp = this.getProvider(val1, val2, propDesc);
                        if(pp == null)
                            continue;

                        try
						{
                            if(!PropertyUtilities.exceptionlessArePropertiesEquivalent(pp))
                            {
                                return false;
                            }
							else
							{
								// Super special SQP cirmumvention ... the actual return type
								// doesn't influence the object deltas, so we are just going to
								// assume whatever the remote object wants to be returned is valid
								val1 = null;
                                val2 = null;
							}
						}
						finally
						{
                            // The child is disposed whether the comparison returns, passes or
                            // throws.
                            PropertyUtilities.disposeOfObject(pp);
                        }
                    }
                }

                // Both null counts as equal and exactly one null as different; otherwise
                // valuesAreEqual decides, using the descriptor.
                if(val1 == null)
				{
                    if(val2 == null)
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
				}
				else
				{
					if(val2 == null)
						return false;

                    if(!PropertyUtilities.valuesAreEqual(val1, val2, propDesc))
                    {
                        return false;
                    }
				}
            }
        }

        return true;
    }

    protected bool collectValues(object obj1, object obj2)
    {
        bool val = true;

        // Both tables are cleared first, so results from an earlier pass never remain beside the
        // new ones.
        this.m_objProps1.PropertyValues.Clear();
        this.m_objProps2.PropertyValues.Clear();

        bool isObjNull1 = this.isObjectNull(this.m_objProps1.TargetObject);
        bool isObjNull2 = this.isObjectNull(this.m_objProps2.TargetObject);

        // Root nullness comes from the top of the provider chain, not from this level's targets,
        // and database object ids carrying a null id count as null.
        bool isRootNull1 = this.isRootObjectNull(ObjectIndex.TargetObjectIndex1);
        bool isRootNull2 = this.isRootObjectNull(ObjectIndex.TargetObjectIndex2);

        bool isEquiv = true;

        IObjectProperties objProps = this.objectProperties();
        // Returns false when nulls are disallowed and a target is null, leaving both tables empty;
        // impArePropertiesEquivalent counts that same case as equivalent.
        if(objProps == null)
            return false;
        foreach(IPropertyDescriptor propDesc in objProps.PropertyDescriptors)
        {
            isEquiv = true;
			// With ComparablePropertiesOnly set, descriptors not used in compare are left out of
			// both tables.
			if(!this.ComparablePropertiesOnly || propDesc.UsedInCompare)
			{
                object value1 = null;
                object value2 = null;

                val &= PropertyUtilities.getValue(obj1, propDesc, out value1);
                val &= PropertyUtilities.getValue(obj2, propDesc, out value2);

				if(PropertyUtilities.isValueComplex(value1) || PropertyUtilities.isValueComplex(value2))
                {
                    // The complex value is replaced by a child provider holding both sub-objects.
                    // Its equivalence is taken first, then it collects its own values, and it is
                    // stored on side 1 with null on side 2. When no provider can be created the
                    // property is skipped.
                    IPropertyProvider pp = this.getProvider(value1, value2, propDesc);
                    if(pp == null)
						continue;

					isEquiv = PropertyUtilities.exceptionlessArePropertiesEquivalent(pp);
					pp.collectProperties();

					value1 = pp;
					value2 = null;
				}
				else
				{
					isEquiv = PropertyUtilities.valuesAreEqual(value1, value2, propDesc);
				}

				// An entry is stored unless DifferencesOnly is set, the values match and both
				// roots are alike in presence. Example: with DifferencesOnly true, both roots
				// present and equal values, the entry is skipped; the same values with only one
				// root present are stored.
				if( !this.m_differencesOnly || !isEquiv || isRootNull1 ^ isRootNull2)
				{
                    if(propDesc.CompareType == Autodesk.Aec.PropertyManagement.CompareType.Include_NoProperties)
                    {
                        // For Include_NoProperties, handleCompareState may rewrite both values
                        // from root presence and the equivalence result before they are stored.
                        PropertyUtilities.handleCompareState(!isRootNull1, !isRootNull2, isEquiv, ref value1, ref value2);
                    }

                    // Both sides get an entry for the same descriptor, so the two tables always
                    // hold the same keys.
                    this.m_objProps1.PropertyValues.Add(propDesc, value1);
                    this.m_objProps2.PropertyValues.Add(propDesc, value2);
				}
			}
		}

        return val;
    }

    /// <summary>
    /// An id of either database ObjectId type counts as null when the id it carries is null; any
    /// other object counts only when it is itself null.
    /// </summary>
    protected bool isRootObjectNull(ObjectIndex index)
    {
        object obj = this.getRootObject(index);

        if(obj is Autodesk.Aec.DatabaseServices.ObjectId)
        {
            Autodesk.Aec.DatabaseServices.ObjectId objId = obj as Autodesk.Aec.DatabaseServices.ObjectId;
            return objId.Id.IsNull;
        }
        else if( obj is Autodesk.AutoCAD.DatabaseServices.ObjectId)
        {
            return ((Autodesk.AutoCAD.DatabaseServices.ObjectId)obj).IsNull;
        }

        return obj == null;
    }

    protected virtual IPropertyProvider getProvider(object subObject1, object subObject2, IPropertyDescriptor propDesc)
    {
        //create a provider
        PropertyProviderManager ppm = PropertyProviderManager.getInstance();
        if(ppm != null)
        {
		    // The child gets this provider as its parent, so it inherits the flags and resolves
		    // root objects through this chain; null is returned when no manager instance exists.
		    return (ppm.createProvider(subObject1, subObject2, propDesc.Name, propDesc.DisplayName, this));
        }

        return null;
    }

    protected bool isObjectNull(object obj)
    {
        return PropertyUtilities.isObjectNull(obj);
    }

    /// <summary>
    /// Starts a transaction for each id, side 1 first, reads both objects and compares them. On
    /// success both transactions are committed; on any exception both are aborted and the exception
    /// is rethrown. Cleanup disposes the objects and then the transactions, always finishing side 2
    /// before side 1, the reverse of the start order.
    /// </summary>
    protected bool impArePropertiesEquivalentAsObjectIds(Autodesk.AutoCAD.DatabaseServices.ObjectId objId1, Autodesk.AutoCAD.DatabaseServices.ObjectId objId2)
    {
        bool val = true;

        Autodesk.AutoCAD.DatabaseServices.TransactionManager tm1 = PropertyUtilities.getTransactionManager(objId1);
        Autodesk.AutoCAD.DatabaseServices.TransactionManager tm2 = PropertyUtilities.getTransactionManager(objId2);

        Autodesk.AutoCAD.DatabaseServices.Transaction dbTransactor1 = PropertyUtilities.startTransaction(tm1);
        Autodesk.AutoCAD.DatabaseServices.Transaction dbTransactor2 = PropertyUtilities.startTransaction(tm2);
        Autodesk.AutoCAD.DatabaseServices.DBObject  obj1 = null;
        Autodesk.AutoCAD.DatabaseServices.DBObject  obj2 = null;

        try
        {
            obj1 = PropertyUtilities.getObject(objId1, tm1);
            obj2 = PropertyUtilities.getObject(objId2, tm2);

            val = this.impArePropertiesEquivalent(obj1, obj2);

            PropertyUtilities.commit(dbTransactor2);
            PropertyUtilities.commit(dbTransactor1);
        }
        catch(System.Exception)
        {
            PropertyUtilities.abort(dbTransactor2);
            PropertyUtilities.abort(dbTransactor1);
            throw;
        }
        finally
        {
            PropertyUtilities.disposeOfObject(obj2);
            PropertyUtilities.disposeOfObject(obj1);
            PropertyUtilities.dispose(dbTransactor2);
            PropertyUtilities.dispose(dbTransactor1);
        }

        return val;
    }

    /// <summary>
    /// Uses the same transaction handling as impArePropertiesEquivalentAsObjectIds around
    /// collectValues, so the values are read while both objects are open.
    /// </summary>
    protected bool collectValuesAsObjectIds(Autodesk.AutoCAD.DatabaseServices.ObjectId objId1, Autodesk.AutoCAD.DatabaseServices.ObjectId objId2)
    {
        bool val = false;

        Autodesk.AutoCAD.DatabaseServices.TransactionManager tm1 = PropertyUtilities.getTransactionManager(objId1);
        Autodesk.AutoCAD.DatabaseServices.TransactionManager tm2 = PropertyUtilities.getTransactionManager(objId2);

        Autodesk.AutoCAD.DatabaseServices.Transaction dbTransactor1 = PropertyUtilities.startTransaction(tm1);
        Autodesk.AutoCAD.DatabaseServices.Transaction dbTransactor2 = PropertyUtilities.startTransaction(tm2);
        Autodesk.AutoCAD.DatabaseServices.DBObject  obj1 = null;
        Autodesk.AutoCAD.DatabaseServices.DBObject  obj2 = null;

        try
        {
            obj1 = PropertyUtilities.getObject(objId1, tm1);
            obj2 = PropertyUtilities.getObject(objId2, tm2);

            val = this.collectValues(obj1, obj2);

            PropertyUtilities.commit(dbTransactor2);
            PropertyUtilities.commit(dbTransactor1);
        }
        catch(System.Exception)
        {
            PropertyUtilities.abort(dbTransactor2);
            PropertyUtilities.abort(dbTransactor1);
            throw;
        }
        finally
        {
            PropertyUtilities.disposeOfObject(obj2);
            PropertyUtilities.disposeOfObject(obj1);
            PropertyUtilities.dispose(dbTransactor2);
            PropertyUtilities.dispose(dbTransactor1);
        }

        return val;
    }

    #endregion

    #region ------------- Local data ----------

    /// <summary>
    /// Must be assigned by a derived class before most members are used, since many of them
    /// dereference these fields without a null check.
    /// </summary>
    protected            SimpleObjectProperties m_objProps1 = null;
    protected            SimpleObjectProperties m_objProps2 = null;

    private              bool m_exactEquivalence = false;
    private              bool m_allowNullObjects = true;
    private              bool m_comparablePropertiesOnly = false;
    /// <summary>
    /// When true, collectValues stores only entries whose values differ or whose roots differ in
    /// presence.
    /// </summary>
    private              bool m_differencesOnly = false;
    private              IPropertyProvider m_parentProvider = null;
    private              PropertyCollectionBehaviorType m_behavior = PropertyCollectionBehaviorType.Append;
    private              System.Type m_classType = null;

    private              string m_name = string.Empty;
    private              LocalizableString m_localName = new LocalizableString();
    private              LocalizableString m_localDescription = new LocalizableString();

    #endregion

    /////////////////////////////////////////////////////
    //
    // Properties derived from IPropertyProvider
    //
    #region ------------ Properties derived from IPropertyProvider ------------

    public virtual string Name
	{
		get { return m_name; }
		set
		{
			m_name = value;
			// A side's name is set only when it has none, so a name already given to a side is
			// kept.
			if(this.m_objProps1 != null && this.m_objProps1.Name == string.Empty)
				this.m_objProps1.Name = value;
			if(this.m_objProps2 != null && this.m_objProps2.Name == string.Empty)
				this.m_objProps2.Name = value;
		}
	}

    public virtual bool AllowNullObjects
    {
        get { return this.m_allowNullObjects; }
        set
        {
            m_allowNullObjects = value;
            if(this.m_objProps1 != null)
                this.m_objProps1.AllowNullObjects = this.m_allowNullObjects;

			if(this.m_objProps2!= null)
                this.m_objProps2.AllowNullObjects = this.m_allowNullObjects;
        }
    }

    public virtual bool ComparablePropertiesOnly
    {
        get { return m_comparablePropertiesOnly; }
        set
        {
            m_comparablePropertiesOnly = value;
            if(this.m_objProps1 != null)
                this.m_objProps1.ComparablePropertiesOnly = m_comparablePropertiesOnly;

			if(this.m_objProps2!= null)
                this.m_objProps2.ComparablePropertiesOnly = m_comparablePropertiesOnly;
        }
    }

	public virtual string Description
	{
		get { return m_localDescription.LocalText; }
		set { m_localDescription.LocalText = value; }
	}

	public string ClassTypeName
	{
		get { return ClassType.FullName; }
	}

	public string ClassTypeDisplayName
	{
		get { return ClassType.Name; }
	}

	public virtual string DisplayName
	{
		get { return m_localName.LocalText; }
		set
        {
            m_localName.LocalText = value;
            if(this.m_objProps1 != null && this.m_objProps1.DisplayName == string.Empty)
                this.m_objProps1.DisplayName = value;
            if(this.m_objProps2 != null && this.m_objProps2.DisplayName == string.Empty)
                this.m_objProps2.DisplayName = value;
        }
	}

	public virtual bool ExactClassTypeEquivalence
	{
		get { return m_exactEquivalence; }
		set { m_exactEquivalence = value; }
	}

	public virtual bool DifferencesOnly
	{
		get { return m_differencesOnly; }
		set { m_differencesOnly = value; }
	}

	public virtual System.Type ClassType
	{
		get { return m_classType; }
		set { m_classType = value; }
	}

	public virtual PropertyCollectionBehaviorType Behavior
	{
		get { return m_behavior; }
		set { m_behavior = value; }
	}

    public virtual int ObjectCount
    {
        // A provider always compares exactly two targets.
        get { return 2; }
    }

    public virtual ArrayList PropertyDescriptors
    {
        get { return this.objectProperties().PropertyDescriptors; }
    }

    #endregion

    /////////////////////////////////////////////////////
    //
    // Methods derived from IPropertyProvider
    //
    #region ------------ Methods derived from IPropertyProvider ------------

    public virtual bool collectProperties()
    {
        // Values are collected only when collecting the descriptors succeeds.
        return this.collectPropertyDescriptors() && this.collectValues();
    }

    public virtual object objectAt(int index)
    {
        // The int slot is cast to ObjectIndex: 0 is the first target, 1 the second, and any other
        // value throws ArgumentException.
        switch((ObjectIndex)index)
        {
            case ObjectIndex.TargetObjectIndex1:
                return this.m_objProps1.TargetObject;

            case ObjectIndex.TargetObjectIndex2:
                return this.m_objProps2.TargetObject;

            default:
                throw new System.ArgumentException();
        }
    }

    public virtual int indexOf(object obj)
    {
        // Compares by reference against the two targets, returning 1 or 2, or -1 when neither
        // matches; the first target is checked first, so a target shared by both sides gives 1.
        if(obj == this.m_objProps1.TargetObject)
            return 1;
        else if(obj == this.m_objProps2.TargetObject)
            return 2;
        else
            return -1;
    }

    public virtual IObjectProperties objectPropertiesAt(int index)
    {
		// Same slot mapping as objectAt: 0 is the first side, 1 the second.
		ObjectIndex objIndex = (ObjectIndex)index;
	    return this.objectPropertiesAt(objIndex);
    }

    public virtual bool collectPropertyDescriptors()
    {
		// Descriptors are collected only once: when side 1 already has a list, that list is
		// reused.
		if (m_objProps1.PropertyDescriptors != null)
			return true;

        // Collects from the first side when its target exists, otherwise from the second. Either
        // way both sides then hold the same list instance, so a change made through one side shows
        // on the other.
        if(this.m_objProps1.TargetObject != null)
        {
			this.m_objProps1.collectPropertyDescriptors();
            this.m_objProps2.PropertyDescriptors = this.m_objProps1.PropertyDescriptors;
        }
        else
        {
            this.m_objProps2.collectPropertyDescriptors();
            this.m_objProps1.PropertyDescriptors = this.m_objProps2.PropertyDescriptors;
        }

        return true;
    }

    public virtual bool arePropertiesEquivalent()
    {
        return this.impArePropertiesEquivalent(this.m_objProps1.TargetObject, this.m_objProps2.TargetObject);
    }

    public virtual bool collectValues()
    {
        return this.collectValues(this.m_objProps1.TargetObject, this.m_objProps2.TargetObject);
    }

    public virtual bool isValidForCompare(IPropertyDescriptor propDesc)
    {
        // The membership test uses the descriptors' Equals, which for SimplePropertyDescriptor
        // matches by Name.
        return this.m_objProps1.PropertyDescriptors.Contains(propDesc);
    }
    #endregion

	/////////////////////////////////////////////////////
	//
	// Special methods not associated with the IPropertyProvider interface
	//
	#region ------------ Special methods ------------

	/// <summary>
	/// Returns the local name.
	/// </summary>
	/// <remarks>
	/// The LocalName returns the LocalizableString object that holds both the local name
	/// and a reference to the resource dll used to load the name.
	/// </remarks>
	public virtual LocalizableString LocalName
	{
		get { return this.m_localName; }
		set { this.m_localName = value; }
	}

	/// <summary>
	/// Returns the local description.
	/// </summary>
	/// <remarks>
	/// The LocalName returns the LocalizableString object that holds both the local description
	/// and a reference to the resource dll used to load the description.
	/// </remarks>
	public virtual LocalizableString LocalDescription
	{
		get { return m_localDescription; }
        set { m_localDescription = value; }
	}

	/// <summary>
	/// Returns null when nulls are not allowed and either target is null: then two null targets
	/// count as equivalent, and no values are collected.
	/// </summary>
	public virtual IObjectProperties objectProperties()
	{
		if (!AllowNullObjects && areObjectsNull())
			return null;

		// Side 1 is preferred whenever its target is set; otherwise side 2 is returned, even when
		// its target is also null.
		if (m_objProps1.TargetObject != null)
			return m_objProps1;

        return m_objProps2;
	}

	public virtual bool areObjectsNull()
	{
		// True when either target is null, not only when both are.
		return (this.m_objProps1.TargetObject == null || this.m_objProps2.TargetObject == null);
	}

	public virtual IObjectProperties objectPropertiesAt(SimplePropertyProvider.ObjectIndex objIndex)
    {
        // Any value outside the two enum members throws ArgumentException.
        switch(objIndex)
        {
            case ObjectIndex.TargetObjectIndex1:
                return this.m_objProps1;

            case ObjectIndex.TargetObjectIndex2:
                return this.m_objProps2;

            default:
                throw new System.ArgumentException();
        }
    }

	#endregion 
 }    
}
