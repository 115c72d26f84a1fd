using System.Collections.Generic;
using System.Collections;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Support;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
	/// <summary>
	/// Standard result record data broker for Darwin Calibrator.
	/// </summary>
	public class CalibratorStandardResultRecordDataBroker : StandardResultRecordDataBrokerBase
	{
		/// <summary>
		/// Adds no behaviour of its own and defers entirely to the standard base broker.
		/// </summary>
		public CalibratorStandardResultRecordDataBroker(IResultDataConnection resultDataConnection)
			: base(resultDataConnection)
		{
		}

		#region IResultRecordDataBroker Members

		/// <summary>
		/// Gets values for a give result record.
		/// </summary>
		/// <param name="domainElementTypeIDs">Element type IDs</param>
		/// <param name="scenarioID">Scenario ID</param>
		/// <param name="fieldTypeName">Result type name (i.e. Pressure)</param>
		/// <param name="timeStep">Time step</param>
		/// <returns></returns>
		public override IDictionary GetValues(HmIDCollection domainElementTypeIDs, int scenarioID, string fieldTypeName, int timeStep)
		{
			return base.GetValues(domainElementTypeIDs, scenarioID, fieldTypeName, timeStep);
		}

		#endregion

	}
}
