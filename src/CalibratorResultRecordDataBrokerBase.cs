/*
 * Base for calibrator result brokers: gives subclasses their connection typed as
 * CalibratorResultDataConnection and a helper that builds an empty collection field list manager.
 */
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
	/// <summary>
	/// This is the base result data broker for calibrator results.
	/// </summary>
	public abstract class CalibratorResultRecordDataBrokerBase : ResultRecordDataBrokerBase
	{
		public CalibratorResultRecordDataBrokerBase(IResultDataConnection resultDataConnection, string resultBrokerName) : base(resultDataConnection, resultBrokerName)
		{}

		protected CalibratorResultDataConnection CalibratorResultDataConnection
		{
			// The cast throws if the broker was built with any other connection type.
			get { return (CalibratorResultDataConnection)ResultDataConnection; }
		}

		protected ICollectionFieldListManager NewEmptyCollection(IResultFieldType resultFieldType)
		{
			DataTable dataTable = null;
			// Uses the null filter, and the data table returned through the out parameter is
			// discarded.
			return base.NewEmptyCollectionFieldListManager(resultFieldType, CollectionFieldListManagerBase.NullFilterID, out dataTable);
		}
	}
}
