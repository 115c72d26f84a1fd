using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Calibrator.ResultReader;
using Syrofen.Calculations.Pressure.Domain;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
	/// <summary>
	/// The pressure comparison collection and the per-observation RMSE collections.
	/// </summary>
	public partial class CalibratorSnapshotSolutionResultsDataBroker
	{
		#region CollectionFieldType

		/// <summary>
		/// Simulated versus observed pressure for a given solution, one row per pressure point,
		/// walked as the hydraulic grade collection. Pressure is the hydraulic grade less the
		/// point's elevation, and the difference is simulated minus observed.
		/// </summary>
		private object GetSnapshotPressureResultsCollection(CalibratorResultReader reader, int solutionID, int calibratorRunID)
		{
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CallibSnapshotSolutionResults").
			FieldType("SnapshotPressureCollection");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager =
				this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			// get field ordinals
			DataColumn snapshotPressureJunctionIDCol = curTable.Columns["SnapshotPressureCollection_SnapshotPressureJunctionID"];
			DataColumn pressureSnapshotIDCol = curTable.Columns["SnapshotPressureCollection_PressureSnapshotID"];
			DataColumn simulatedPressureCol = curTable.Columns["SnapshotPressureCollection_SimulatedPressure"];
			DataColumn observedPressureCol = curTable.Columns["SnapshotPressureCollection_ObservedPressure"];
			DataColumn pressureDifferenceCol = curTable.Columns["SnapshotPressureCollection_PressureDifference"];

			// add all the records for faster performance
			curTable.BeginLoadData();

			int pressureObservationCount = reader.Header.PressureObservationCount;
			if (pressureObservationCount > 0)
			{
				int pressureObservationIdx = 0;
				do
				{
					int pressurePointCount = reader.SolutionExportDataBroker.PressureComparisonPressurePointCount(solutionID, pressureObservationIdx);
					int demandSetIDForPressureComparison = int.Parse(reader.SolutionExportDataBroker.PressureComparisonDemandSetID(solutionID, pressureObservationIdx));

					for (int pressurePointIdx = 0; pressurePointIdx < pressurePointCount; pressurePointIdx++)
					{
						DataRow newRow = curTable.NewRow();

						float elevation = reader.SolutionExportDataBroker.PressureComparisonPressurePointElevation(solutionID, pressureObservationIdx, pressurePointIdx);
						float simulatedPressure = reader.SolutionExportDataBroker.PressureComparisonPressurePointSimulatedHGL(solutionID, pressureObservationIdx, pressurePointIdx) - elevation;
						float observedPressure = reader.SolutionExportDataBroker.PressureComparisonPressurePointObservedHGL(solutionID, pressureObservationIdx, pressurePointIdx) - elevation;
						newRow[simulatedPressureCol] = simulatedPressure;
						newRow[observedPressureCol] = observedPressure;
						newRow[pressureDifferenceCol] = simulatedPressure - observedPressure;

						newRow[pressureSnapshotIDCol] = demandSetIDForPressureComparison;

						int curJunctionID = int.Parse(reader.SolutionExportDataBroker.PressureComparisonPressurePointNodeID(solutionID, pressureObservationIdx, pressurePointIdx));
						newRow[snapshotPressureJunctionIDCol] = ResultFakeIDMapper.GetRealElementIDForFakeIDUniversal(null, curJunctionID);

						curTable.Rows.Add(newRow);
					}

					pressureObservationIdx = pressureObservationIdx + 1;
					pressureObservationCount = pressureObservationCount - pressurePointCount;
				}
				while (pressureObservationCount > 0);
			}
			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}

		/// <summary>
		/// One row per pressure observation: its demand set ID and the RMSE of simulated minus
		/// observed hydraulic grade over its points.
		/// </summary>
		private object GetSnapshotHglRmseCollection(CalibratorResultReader reader, int solutionID)
		{
			SolutionExportDataBroker solutionData = reader.SolutionExportDataBroker;
			return this.NewRmseCollection("SnapshotHglRmseCollection", "SnapshotHglRmseCollection_HglRmseSnapshotID", "SnapshotHglRmseCollection_HglRmse",
				reader.Header.PressureObservationCount,
				observationIdx => solutionData.PressureComparisonPressurePointCount(solutionID, observationIdx),
				observationIdx => solutionData.PressureComparisonDemandSetID(solutionID, observationIdx),
				(observationIdx, pointIdx) => solutionData.PressureComparisonPressurePointSimulatedHGL(solutionID, observationIdx, pointIdx) -
					solutionData.PressureComparisonPressurePointObservedHGL(solutionID, observationIdx, pointIdx));
		}

		/// <summary>
		/// One row per flow observation: its demand set ID and the RMSE of simulated minus observed
		/// flow over its points, both flows taken as absolute values as in the flow collection.
		/// </summary>
		private object GetSnapshotFlowRmseCollection(CalibratorResultReader reader, int solutionID)
		{
			SolutionExportDataBroker solutionData = reader.SolutionExportDataBroker;
			return this.NewRmseCollection("SnapshotFlowRmseCollection", "SnapshotFlowRmseCollection_FlowRmseSnapshotID", "SnapshotFlowRmseCollection_FlowRmse",
				reader.Header.FlowObservationCount,
				observationIdx => solutionData.FlowComparisonFlowPointCount(solutionID, observationIdx),
				observationIdx => solutionData.FlowComparisonDemandSetID(solutionID, observationIdx),
				(observationIdx, pointIdx) => Math.Abs(solutionData.FlowComparisonFlowPointSimulatedFlow(solutionID, observationIdx, pointIdx)) -
					Math.Abs(solutionData.FlowComparisonFlowPointObservedFlow(solutionID, observationIdx, pointIdx)));
		}

		/// <summary>
		/// Walks the observations as the RMSE counts do, reducing the header's total point count by
		/// each observation's point count, so the rows match the count. Each row holds the
		/// observation's demand set ID and the root mean square of its points' differences.
		/// </summary>
		private object NewRmseCollection(string fieldTypeName, string snapshotIDColumnName, string rmseColumnName, int totalPointCount,
			Func<int, int> pointCount, Func<int, string> demandSetID, Func<int, int, float> difference)
		{
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CallibSnapshotSolutionResults").
			FieldType(fieldTypeName);

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager =
				this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			// get field ordinals
			DataColumn snapshotIDCol = curTable.Columns[snapshotIDColumnName];
			DataColumn rmseCol = curTable.Columns[rmseColumnName];

			// add all the records for faster performance
			curTable.BeginLoadData();

			int remainingPointCount = totalPointCount;
			if (remainingPointCount > 0)
			{
				int observationIdx = 0;
				do
				{
					int curPointCount = pointCount(observationIdx);
					double sumOfSquares = 0;
					for (int pointIdx = 0; pointIdx < curPointCount; pointIdx++)
					{
						double curDifference = difference(observationIdx, pointIdx);
						sumOfSquares = sumOfSquares + curDifference * curDifference;
					}

					DataRow newRow = curTable.NewRow();
					newRow[snapshotIDCol] = int.Parse(demandSetID(observationIdx));
					newRow[rmseCol] = Math.Sqrt(sumOfSquares / curPointCount);
					curTable.Rows.Add(newRow);

					observationIdx = observationIdx + 1;
					remainingPointCount = remainingPointCount - curPointCount;
				}
				while (remainingPointCount > 0);
			}
			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}

		#endregion
	}
}
