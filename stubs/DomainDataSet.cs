// Stand-in for the modeling application's domain framework (Syrofen.Domain): the domain data set
// that the host hands an engine, and the result record types read from the schema file. It is not
// the framework itself and holds only the members that the domain layer calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Support;

namespace Syrofen.Domain
{
	/// <summary>
	/// The kinds of project storage. Only project based (AccessDb) storage is stood in for.
	/// </summary>
	public enum ConnectionType
	{
		AccessDb
	}

	public interface IDomainDataSet
	{
		int Id { get; }

		string ProjectFileName { get; }

		ConnectionType ConnectionType { get; }

		/// <summary>
		/// The IDs of the data set's calibrator runs, which are the result connection IDs.
		/// </summary>
		HmIDCollection CalibratorRunIDs { get; }

		DomainDataSetType DomainDataSetType();
	}

	public class DomainDataSet : IDomainDataSet
	{
		#region Members

		private readonly int m_id;
		private readonly string m_projectFileName;
		private readonly ConnectionType m_connectionType;
		private readonly HmIDCollection m_calibratorRunIDs;
		private readonly string m_schemaFileName;
		private DomainDataSetType m_domainDataSetType;

		#endregion

		public DomainDataSet(int id, string projectFileName, ConnectionType connectionType, HmIDCollection calibratorRunIDs, string schemaFileName)
		{
			this.m_id = id;
			this.m_projectFileName = projectFileName;
			this.m_connectionType = connectionType;
			this.m_calibratorRunIDs = calibratorRunIDs;
			this.m_schemaFileName = schemaFileName;
		}

		public int Id
		{
			get { return this.m_id; }
		}

		public string ProjectFileName
		{
			get { return this.m_projectFileName; }
		}

		public ConnectionType ConnectionType
		{
			get { return this.m_connectionType; }
		}

		public HmIDCollection CalibratorRunIDs
		{
			get { return this.m_calibratorRunIDs; }
		}

		/// <summary>
		/// The schema file is read on first use and kept.
		/// </summary>
		public DomainDataSetType DomainDataSetType()
		{
			if (null == this.m_domainDataSetType)
			{
				this.m_domainDataSetType = new DomainDataSetType(this.m_schemaFileName);
			}
			return this.m_domainDataSetType;
		}
	}

	/// <summary>
	/// The result record types of a data set. The schema file has one line per collection field:
	/// the record type name, the field type name, then the field's column names, split by white
	/// space.
	/// </summary>
	public class DomainDataSetType
	{
		private readonly Dictionary<string, ResultRecordType> m_resultRecordTypes = new Dictionary<string, ResultRecordType>();

		public DomainDataSetType(string schemaFileName)
		{
			foreach (string line in File.ReadAllLines(schemaFileName))
			{
				string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 0)
				{
					continue;
				}

				ResultRecordType recordType;
				if (!this.m_resultRecordTypes.TryGetValue(fields[0], out recordType))
				{
					recordType = new ResultRecordType();
					this.m_resultRecordTypes.Add(fields[0], recordType);
				}
				recordType.m_fieldTypes.Add(fields[1], new ResultFieldType(fields.Skip(2).ToArray()));
			}
		}

		/// <summary>
		/// An unknown record type name throws KeyNotFoundException.
		/// </summary>
		public ResultRecordType ResultRecordType(string resultRecordTypeName)
		{
			return this.m_resultRecordTypes[resultRecordTypeName];
		}
	}

	public class ResultRecordType
	{
		internal readonly Dictionary<string, IResultFieldType> m_fieldTypes = new Dictionary<string, IResultFieldType>();

		/// <summary>
		/// An unknown field type name throws KeyNotFoundException.
		/// </summary>
		public IResultFieldType FieldType(string fieldTypeName)
		{
			return this.m_fieldTypes[fieldTypeName];
		}
	}

	public static class ConnectionPropertyHelper
	{
		/// <summary>
		/// Strips the project database's extension: "Network.mdb" becomes "Network".
		/// </summary>
		public static string GetFileNameWithNoDatabaseExtension(string databasePathAndFileName, ConnectionType connectionType)
		{
			return Path.ChangeExtension(databasePathAndFileName, null);
		}
	}
}
