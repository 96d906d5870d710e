/*
 * Turns a pair of drawing object ids, of either the AutoCAD or the Aec kind, into a two-sided
 * AutocadPropertyProvider, wrapping AutoCAD ids first. It also exposes a static check of whether
 * the property environment is initialized.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement
{
	/// <summary>
	/// Summary description for PropertyManager.
	/// </summary>
	public class PropertyManager
	{
		public PropertyManager ()
		{
		}

		public AutocadPropertyProvider getProperties (Autodesk.AutoCAD.DatabaseServices.ObjectId objId1, Autodesk.AutoCAD.DatabaseServices.ObjectId objId2)
		{
      // Null ids are wrapped too, leaving that side null for the provider's equivalence checks.
      Autodesk.Aec.DatabaseServices.ObjectId aecObjId1 = new Autodesk.Aec.DatabaseServices.ObjectId (objId1);
      Autodesk.Aec.DatabaseServices.ObjectId aecObjId2 = new Autodesk.Aec.DatabaseServices.ObjectId (objId2);
			return new AutocadPropertyProvider (aecObjId1, aecObjId2);
		}

    public AutocadPropertyProvider getProperties (Autodesk.Aec.DatabaseServices.ObjectId objId1, Autodesk.Aec.DatabaseServices.ObjectId objId2)
    {
      return new AutocadPropertyProvider (objId1, objId2);
    }

    public static bool isEnvironmentInitialized ()
    {
      return PropertyUtilities.isEnvironmentInitialized ();
    }
  }
}
