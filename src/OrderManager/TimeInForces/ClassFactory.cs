/*
 * Provides a singleton factory that maps each time-in-force type code to its CreateInstance
 * method. It also resolves an existing order to a time in force by calling each class's
 * IsTimeInForce in turn. Both tables are filled by reflection in the private constructor, which
 * runs once when the static _instance is initialised.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CALRIRIX.Business.OrderManager.TimeInForces
{
	public class ClassFactory : GenericClassFactory<string>
	{
		private ClassFactory()
		{
			// Each entry is keyed by the type's StaticType. GetMethod finds the public
			// CreateInstance by name, so renaming or overloading that method breaks the lookup.
			AddEntry(TimeInForce<TimeInForceTypeATC>.StaticType, typeof(TimeInForce_ATC).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeATO>.StaticType, typeof(TimeInForce_ATO).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeDay>.StaticType, typeof(TimeInForce_Day).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeDayPlus>.StaticType, typeof(TimeInForce_DayPlus).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeFOK>.StaticType, typeof(TimeInForce_FOK).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeGTC>.StaticType, typeof(TimeInForce_GTC).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeGTD>.StaticType, typeof(TimeInForce_GTD).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeGTX>.StaticType, typeof(TimeInForce_GTX).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeIntraDayAuction>.StaticType, typeof(TimeInForce_IntraDayAuction).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeIOC>.StaticType, typeof(TimeInForce_IOC).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeGFD>.StaticType, typeof(TimeInForce_GFD).GetMethod("CreateInstance"));
			AddEntry(TimeInForce<TimeInForceTypeGFA>.StaticType, typeof(TimeInForce_GFA).GetMethod("CreateInstance"));

			// List order is the probe order. GFD comes first, so its OTC check on time-in-force
			// string "0" runs before any of the generic matchers.
			_SpecialTypes.Add(typeof(TimeInForce_GFD).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_ATC).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_ATO).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_Day).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_DayPlus).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_FOK).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_GTC).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_GTD).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_IntraDayAuction).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_IOC).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_GTX).GetMethod("IsTimeInForce"));
			_SpecialTypes.Add(typeof(TimeInForce_GFA).GetMethod("IsTimeInForce"));
		} 

		/// <summary>
		/// This field must stay declared above _instance. Static initialisers run in textual order,
		/// and the constructor adds to this list, which would otherwise still be null.
		/// </summary>
		private static readonly List<MethodInfo> _SpecialTypes = new List<MethodInfo>();
		private static readonly ClassFactory _instance = new ClassFactory();

		/// <summary>
		/// Hides the base CreateInstance and always passes null as the extra argument.
		/// </summary>
		public new static object CreateInstance(string idType)
		{
			return _instance.internalCreateInstance(idType, null);
		}

		public static TimeInForce GetTimeInForceFromOrder(IOrder Order)
		{
			foreach (MethodInfo mInfo in _SpecialTypes)
			{
				// Each IsTimeInForce is static, so it is invoked with a null target. The first
				// non-null result wins, and null is returned when no class matches.
				TimeInForce tif = mInfo.Invoke(null, new object[] { Order }) as TimeInForce;
				if (tif != null)
					return tif;
			}
			return null;
		}
	}
}
