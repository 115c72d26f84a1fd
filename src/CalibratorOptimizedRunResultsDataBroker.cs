/*
 * Answers the optimized-run record of a calibrator run, returning either the number of solutions
 * or a table with one row per solution that holds its index and fitness. GetValue fetches the
 * run's output reader and picks a branch by field name. The table is built like the other result
 * collections, through an empty collection manager, its out table and a bulk load.
 */
using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Calibrator.ResultReader;
using Syrofen.Water.Darwin.Calibrator.Engine;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
	public class CalibratorOptimizedRunResultsDataBroker : CalibratorResultRecordDataBrokerBase
	{
		public CalibratorOptimizedRunResultsDataBroker(IResultDataConnection resultDataConnection)
			: base(resultDataConnection, "CalibOptimizedRunResults")
		{
		}

		#region IResultRecordDataBroker Members

		public override object GetValue(int solutionID, int calibratorRunID, string fieldTypeName, int timeStep)
		{
			CalibratorResultReader curReader = this.CalibratorResultDataConnection.OutputReader(calibratorRunID);
			if (null != curReader)
			{
				// solutionID and timeStep are never read here; both fields describe the run as a
				// whole.
				if (fieldTypeName == "SolutionCollectionCount")
				{
					return curReader.Header.SolutionCount;
				}
				else if (fieldTypeName == "SolutionCollection")
				{
					return GetSolutionCollectionResultsCollection(curReader);
				}
				else
				{
					// Unknown names throw only when a reader exists; a null reader returns NaN
					// first.
					throw new IndexOutOfRangeException();
				}
			}
			else
			{
				// With no reader, both fields, including the count, come back as double.NaN.
				return double.NaN;
			}
		}

		public override Array GetValuesOverTime(int solutionID, int calibratorRunID, string fieldTypeName)
		{
			throw new NotSupportedException();
		}

		#endregion

		private object GetSolutionCollectionResultsCollection(CalibratorResultReader reader)
		{
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CalibOptimizedRunResults").
			FieldType("SolutionCollection");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager = this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			// get field ordinals
			DataColumn solutionIDCol = curTable.Columns["SolutionCollection_SolutionID"];
			DataColumn solutionFitnessCol = curTable.Columns["SolutionCollection_SolutionFitness"];

			// add all the records for faster performance
			curTable.BeginLoadData();

			int solutionCount = reader.Header.SolutionCount;
			for (int solutionIdx = 0; solutionIdx < solutionCount; solutionIdx++)
			{
				DataRow newRow = curTable.NewRow();
				// The solution ID written is the 0-based position itself, so a run with three
				// solutions lists 0, 1 and 2.
				newRow[solutionIDCol] = solutionIdx;
				// Fitness is fetched by that same index, so each row pairs a position with its own
				// fitness.
				newRow[solutionFitnessCol] = reader.SolutionExportDataBroker.Fitness(solutionIdx);
				curTable.Rows.Add(newRow);
			}

			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}
	}
}
