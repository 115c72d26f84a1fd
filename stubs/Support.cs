// Stand-ins for the modeling application's support libraries: the ID collection, the array
// helper, the licence that the host hands in (it holds nothing here) and the fake ID mapper.
using System.Collections.Generic;
using System.Linq;

namespace Syrofen.Support.Support
{
	public class HmIDCollection : List<int>
	{
	}
}

namespace Syrofen.Support.Library
{
	public static class ArrayLibrary
	{
		public static T[] Combine<T>(T[] first, T[] second)
		{
			return first.Concat(second).ToArray();
		}
	}
}

namespace Syrofen.LicensingFacade
{
	public class License
	{
	}
}

namespace Syrofen.Calculations.Pressure.Domain
{
	public class ResultFakeIDMapper
	{
		/// <summary>
		/// The stand-in host keeps no fake element IDs, so the ID is returned as it is.
		/// </summary>
		public static int GetRealElementIDForFakeIDUniversal(ResultFakeIDMapper mapper, int elementID)
		{
			return elementID;
		}
	}
}
