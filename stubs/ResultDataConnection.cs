// Stand-in for the modeling application's domain framework (Syrofen.Domain): the result data
// connection base and the result record data broker bases. Only the members that the domain layer
// calls, and the file name and collection conventions that it relies on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Support;

namespace Syrofen.Domain
{
	public interface IResultDataConnection
	{
		void Open(int resultConnectionID);

		void Close(int resultConnectionID);

		/// <summary>
		/// Closes the connection and deletes its results.
		/// </summary>
		void Deactivate(int resultConnectionID);

		bool IsActive(int resultConnectionID);

		bool HasResults(int resultConnectionID);

		double[] TimeStepsInSeconds(int resultConnectionID);

		string[] ResultPathAndFileNamesFor(string databasePathAndFileName);

		IResultRecordDataBroker ResultRecordDataBroker(string resultRecordTypeName);

		IResultRecordDataBroker StandardResultRecordDataBroker();
	}

	public abstract class ResultDataConnectionBase : IResultDataConnection
	{
		#region Members

		private readonly IDomainDataSet m_domainDataSet;
		private readonly Dictionary<string, IResultRecordDataBroker> m_resultRecordDataBrokers = new Dictionary<string, IResultRecordDataBroker>();
		private IResultRecordDataBroker m_standardResultRecordDataBroker;

		#endregion

		protected ResultDataConnectionBase(IDomainDataSet domainDataSet, INumericalEngine numericalEngine)
		{
			this.m_domainDataSet = domainDataSet;
		}

		public IDomainDataSet DomainDataSet
		{
			get { return this.m_domainDataSet; }
		}

		#region IResultDataConnection Members

		public abstract void Open(int resultConnectionID);

		public abstract void Close(int resultConnectionID);

		public abstract void Deactivate(int resultConnectionID);

		public abstract bool IsActive(int resultConnectionID);

		public abstract bool HasResults(int resultConnectionID);

		public abstract double[] TimeStepsInSeconds(int resultConnectionID);

		public abstract string[] ResultPathAndFileNamesFor(string databasePathAndFileName);

		/// <summary>
		/// Each record type's broker is made once through NewResultRecordDataBroker and kept.
		/// </summary>
		public IResultRecordDataBroker ResultRecordDataBroker(string resultRecordTypeName)
		{
			IResultRecordDataBroker broker;
			if (!this.m_resultRecordDataBrokers.TryGetValue(resultRecordTypeName, out broker))
			{
				broker = this.NewResultRecordDataBroker(resultRecordTypeName);
				this.m_resultRecordDataBrokers.Add(resultRecordTypeName, broker);
			}
			return broker;
		}

		public IResultRecordDataBroker StandardResultRecordDataBroker()
		{
			if (null == this.m_standardResultRecordDataBroker)
			{
				this.m_standardResultRecordDataBroker = this.NewStandardResultRecordDataBroker();
			}
			return this.m_standardResultRecordDataBroker;
		}

		#endregion

		protected abstract IResultRecordDataBroker NewResultRecordDataBroker(string resultRecordTypeName);

		protected abstract IResultRecordDataBroker NewStandardResultRecordDataBroker();

		/// <summary>
		/// The result connections of the data set: one per calibrator run.
		/// </summary>
		protected HmIDCollection ResultConnectionIDs()
		{
			return this.m_domainDataSet.CalibratorRunIDs;
		}

		#region Static Methods

		/// <summary>
		/// Result files lie beside the project: "Net.mdb", data set 1, connection 2 and "xpt" give
		/// "Net.1.2.xpt", or "Net.1.2*.xpt" with the wildcard.
		/// </summary>
		public static string GetFileName(string databasePathAndFileName, ConnectionType connType, int domainDataSetID, int resultConnectionID, string extension, bool withWildCard)
		{
			string path = databasePathAndFileName;
			if (connType == ConnectionType.AccessDb)
			{
				path = ConnectionPropertyHelper.GetFileNameWithNoDatabaseExtension(databasePathAndFileName, connType);
			}
			return path + "." + domainDataSetID + "." + resultConnectionID + (withWildCard ? "*" : "") + "." + extension;
		}

		public static ConnectionType GetConnectionType(IDomainDataSet domainDataSet)
		{
			return domainDataSet.ConnectionType;
		}

		public static string GetProjectFileName(IDomainDataSet domainDataSet)
		{
			return domainDataSet.ProjectFileName;
		}

		#endregion
	}

	public interface IResultRecordDataBroker
	{
		object GetValue(int elementID, int resultConnectionID, string fieldTypeName, int timeStep);

		Array GetValuesOverTime(int elementID, int resultConnectionID, string fieldTypeName);

		IDictionary GetValues(HmIDCollection domainElementTypeIDs, int resultConnectionID, string fieldTypeName, int timeStep);
	}

	/// <summary>
	/// The base of the brokers that serve one result record type, field by field.
	/// </summary>
	public abstract class ResultRecordDataBrokerBase : IResultRecordDataBroker
	{
		private readonly IResultDataConnection m_resultDataConnection;

		protected ResultRecordDataBrokerBase(IResultDataConnection resultDataConnection, string resultRecordTypeName)
		{
			this.m_resultDataConnection = resultDataConnection;
		}

		protected IResultDataConnection ResultDataConnection
		{
			get { return this.m_resultDataConnection; }
		}

		public abstract object GetValue(int elementID, int resultConnectionID, string fieldTypeName, int timeStep);

		public abstract Array GetValuesOverTime(int elementID, int resultConnectionID, string fieldTypeName);

		/// <summary>
		/// Values of many elements at once are the standard broker's.
		/// </summary>
		public virtual IDictionary GetValues(HmIDCollection domainElementTypeIDs, int resultConnectionID, string fieldTypeName, int timeStep)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// A manager around a new empty table with one column, of any value type, per column of the
		/// field type.
		/// </summary>
		protected ICollectionFieldListManager NewEmptyCollectionFieldListManager(IResultFieldType resultFieldType, int filterID, out DataTable table)
		{
			table = new DataTable();
			foreach (string columnName in resultFieldType.ColumnNames)
			{
				table.Columns.Add(columnName, typeof(object));
			}
			return new CollectionFieldListManagerBase(table);
		}
	}

	/// <summary>
	/// The base of the broker that serves element results over time steps.
	/// </summary>
	public abstract class StandardResultRecordDataBrokerBase : IResultRecordDataBroker
	{
		private readonly IResultDataConnection m_resultDataConnection;

		protected StandardResultRecordDataBrokerBase(IResultDataConnection resultDataConnection)
		{
			this.m_resultDataConnection = resultDataConnection;
		}

		public virtual object GetValue(int elementID, int resultConnectionID, string fieldTypeName, int timeStep)
		{
			throw new NotSupportedException();
		}

		public virtual Array GetValuesOverTime(int elementID, int resultConnectionID, string fieldTypeName)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Maps each element ID to the field's value at the time step. A connection with no time
		/// steps has no values, so the map is empty; the stand-in reads no element results, so a
		/// time step that the connection has is not served.
		/// </summary>
		public virtual IDictionary GetValues(HmIDCollection domainElementTypeIDs, int resultConnectionID, string fieldTypeName, int timeStep)
		{
			if (timeStep >= 0 && timeStep < this.m_resultDataConnection.TimeStepsInSeconds(resultConnectionID).Length)
			{
				throw new NotSupportedException("The stand-in domain framework reads no element results.");
			}
			return new Hashtable();
		}
	}
}
