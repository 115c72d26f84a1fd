// Stand-in for the modeling application's domain framework (Syrofen.Domain.ModelingObjects): result
// field types and the collection field list manager that holds a collection field's table.
using System.Data;

namespace Syrofen.Domain.ModelingObjects
{
	public interface IResultFieldType
	{
		string[] ColumnNames { get; }
	}

	public class ResultFieldType : IResultFieldType
	{
		private readonly string[] m_columnNames;

		public ResultFieldType(string[] columnNames)
		{
			this.m_columnNames = columnNames;
		}

		public string[] ColumnNames
		{
			get { return this.m_columnNames; }
		}
	}

	public interface ICollectionFieldListManager
	{
		DataTable Table { get; }
	}

	public class CollectionFieldListManagerBase : ICollectionFieldListManager
	{
		/// <summary>
		/// The filter ID that selects every row.
		/// </summary>
		public const int NullFilterID = -1;

		private readonly DataTable m_table;

		public CollectionFieldListManagerBase(DataTable table)
		{
			this.m_table = table;
		}

		public DataTable Table
		{
			get { return this.m_table; }
		}
	}
}
