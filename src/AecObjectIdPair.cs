/*
 * Pairs two AEC object ids into one value used as a dictionary key, with equality and hashing both
 * built from the two ids in order.
 */
using Autodesk.Aec.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement
{
	class AecObjectIdPair
	{
		public AecObjectIdPair(Autodesk.Aec.DatabaseServices.ObjectId obj1, Autodesk.Aec.DatabaseServices.ObjectId obj2)
		{
			m_obj1 = obj1;
			m_obj2 = obj2;
		}

		public Autodesk.Aec.DatabaseServices.ObjectId FirstId
		{
			get
			{
				return m_obj1;
			}
		}

		public Autodesk.Aec.DatabaseServices.ObjectId SecondId
		{
			get
			{
				return m_obj2;
			}
		}

		public override bool Equals(object other)
		{
			AecObjectIdPair pair = null;
			if (other is AecObjectIdPair)
			{
				pair = other as AecObjectIdPair;
			}
			else
			{
				return false;
			}
			// Order matters: a pair (a, b) does not equal the pair (b, a).
			return (FirstId == pair.FirstId) && (SecondId == pair.SecondId);
		}
		public override int GetHashCode()
		{
			// The hash comes from the string forms of the first and second id joined together.
			string str = FirstId.ToString() + SecondId.ToString();
			return str.GetHashCode();
		}


		protected Autodesk.Aec.DatabaseServices.ObjectId m_obj1;
		protected Autodesk.Aec.DatabaseServices.ObjectId m_obj2;
	}
}
