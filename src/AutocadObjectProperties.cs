/*
 * Wraps one drawing-database object id as the target of a property set. Descriptor types come from
 * a temporary instance of the object's runtime class. Values are read by opening the object inside
 * a transaction, which is committed after collection or aborted on an exception, and disposed
 * either way. An instance can adopt another instance's descriptor and value collections; the donor
 * then records the root target it stands in for, so lookups by id can resolve to it.
 */
using System;
using System.Collections;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using ObjectId = Autodesk.Aec.DatabaseServices.ObjectId;

namespace Autodesk.Aec.PropertyManagement
{
	/// <summary>
	/// Summary description for AutocadObjectProperties.
	/// </summary>
	public class AutocadObjectProperties : PropertiesBase
	{
		private ObjectId m_objId;
		/// <summary>
		/// Root targets of every instance that adopted this one's collections; a target already
		/// present is not added again, and hasCachedTargetObject matches against this list.
		/// </summary>
		private ArrayList m_cachedTargetObjects = new ArrayList();

		public AutocadObjectProperties ()
		{
		}

		public AutocadObjectProperties (ObjectId objId)
		{
			m_objId = objId;
		}

		public AutocadObjectProperties (ObjectId objId, IObjectProperties parent)
		: base (parent)
		{
			m_objId = objId;
		}

		/// <summary>
		/// Accepts the raw AutoCAD id and wraps it in the Aec id type that m_objId holds.
		/// </summary>
		protected AutocadObjectProperties (Autodesk.AutoCAD.DatabaseServices.ObjectId objId, IObjectProperties parent)
		: base (parent)
		{
			m_objId = PropertyUtilities.asAecObjectId (objId);
		}

		public ObjectId TargetObjectId
		{
			get { return m_objId; }
			set { m_objId = value; }
		}

		public override void getTypes()
		{
			if ( m_types == null )
			{
				if ( !m_objId.Id.IsNull )
				{
          // The class is instantiated only to learn its managed type, and that instance is
          // disposed right away; types are resolved once, and not at all for a null id.
          using ( Autodesk.AutoCAD.Runtime.RXObject obj = m_objId.Id.ObjectClass.Create() )
          {
            getTypes ( obj.GetType(), ref m_types );
          }
				}
			}
		}

		public override void collectPropertyDescriptors()
		{
			base.collectPropertyDescriptors();

			// Only an unnamed root takes the class name, so a name set by a parent or by
			// createProperties is kept.
			if ( ( Name == string.Empty ) && ( Parent == null ) )
			{
				Name = ClassTypeName;
				DisplayName = ClassTypeDisplayName;		
			}
		}

		public override bool collectValues()
		{
			// I disagree with the notion of collecting every value
			// an an error and not having a way to return a success etc.
			// Further, the 'ed' Line 1 is not properly formed with
			// Deleted Objects. I'm using a try block to wrap this.
			bool success = true;

			TransactionManager transMgr = PropertyUtilities.getTransactionManager ( m_objId.Id);
			Transaction trans = PropertyUtilities.startTransaction ( transMgr );
			try
			{
				DBObject obj = PropertyUtilities.getObject ( m_objId, transMgr );
				success = collectValues ( obj );

				PropertyUtilities.commit ( trans );
			}
			catch
			{
				PropertyUtilities.abort ( trans );
			}
			finally
			{
				PropertyUtilities.dispose ( trans );
			}

			return success;
		}

		protected override object getTargetObject()
		{
			return m_objId;
		}

		protected override void setTargetObject ( object obj )
		{
			if ( obj == null )
			{
				// A null target becomes an empty id rather than a null reference, while a non-null
				// object of any other type is rejected.
				m_objId = new ObjectId();
				return;
			}

			if ( obj is ObjectId )
			{
				m_objId = obj as ObjectId;
			}
			else
			{
				throw new ArgumentException();
			}
		}

		public override bool isObjectNull ()
		{
			return ( m_objId == null ) || ( m_objId.Id.IsNull );
		}
  
    internal void useCachedPropertiesFrom ( PropertiesBase cachedObjProps )
		{		
			if (!(cachedObjProps is AutocadObjectProperties))
				throw new ArgumentException("cachedObjProps");

			AutocadObjectProperties cachedAutocadProps = cachedObjProps as AutocadObjectProperties;

			this.m_properties = cachedObjProps.PropertyDescriptors;
			this.m_propValues = cachedObjProps.PropertyValues;
      
      // The donor records the outermost owner's target, so the chain of parents is climbed to the
      // root first.
      IObjectProperties parentProps = this;
      while ( parentProps.Parent != null )
      {
        parentProps = parentProps.Parent;
      }
			
      cachedAutocadProps.addCachedTargetObject ( parentProps.TargetObject );
		}

		internal void addCachedTargetObject ( object target )
		{
			if ( !m_cachedTargetObjects.Contains ( target ) )
				m_cachedTargetObjects.Add ( target );
		}

		internal bool hasCachedTargetObject ( ObjectId  objId )
		{
			return m_cachedTargetObjects.Contains ( objId );
		}

		internal static AutocadObjectProperties createProperties ( object   subObject, string  strName, PropertiesBase  parent  )
		{
			// Only an AutoCAD ObjectId struct qualifies and any other object returns null; a null
			// name becomes the empty string, and properties are collected before returning.
			if ( ( subObject != null ) && ( subObject is Autodesk.AutoCAD.DatabaseServices.ObjectId ) )
			{
				Autodesk.AutoCAD.DatabaseServices.ObjectId objId = (Autodesk.AutoCAD.DatabaseServices.ObjectId)subObject;
				AutocadObjectProperties subProperty = new AutocadObjectProperties ( objId, parent ) { Name = ((strName == null) ? string.Empty : strName) };
				subProperty.collectProperties ();
				return subProperty;
			}
			return null;
		}
	}
}
