/*
 * Answers the snapshot comparison record for one solution of a calibrator run. It returns counts,
 * or tables that pair simulated and observed flow or hydraulic grade for each measured pipe or
 * junction, tagged with the demand set of the observation the point belongs to. GetValue fetches
 * the run's output reader and picks a branch by field name. The header gives a total number of
 * points, while the reader groups them into observations that each report their own point count.
 * The table and RMSE count methods walk the observations in order, subtracting each one's points
 * from the total until none remain.
 */
using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Calibrator.ResultReader;
using Syrofen.Water.Darwin.Calibrator.Engine;
using Syrofen.Calculations.Pressure.Domain;


namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
    public partial class CalibratorSnapshotSolutionResultsDataBroker : CalibratorResultRecordDataBrokerBase
    {
        public CalibratorSnapshotSolutionResultsDataBroker(IResultDataConnection resultDataConnection)
            : base(resultDataConnection, "CallibSnapshotSolutionResults")
        {
        }

        #region IResultRecordDataBroker Members

        public override object GetValue(int solutionID, int calibratorRunID, string fieldTypeName, int timeStep)
        {
            CalibratorResultReader curReader = this.CalibratorResultDataConnection.OutputReader(calibratorRunID);
            if (null != curReader)
            {
                if (fieldTypeName == "SnapshotFlowCollectionCount")
                {
                    return curReader.Header.FlowObservationCount;
                }
                else if (fieldTypeName == "SnapshotFlowCollection")
                {
                    return GetSnapshotFlowResultsCollection(curReader, solutionID);
                }
                else if (fieldTypeName == "SnapshotHydraulicGradeCollectionCount")
                {
                    return curReader.Header.PressureObservationCount;
                }
                else if (fieldTypeName == "SnapshotHydraulicGradeCollection")
                {
                    return GetSnapshotHydraulicGradeResultsCollection(curReader, solutionID);
                }
                else if (fieldTypeName == "SnapshotPressureCollectionCount")
                {
                    // The pressure count uses the same header total as the hydraulic grade count,
                    // so both return the same number.
                    return curReader.Header.PressureObservationCount;
                }
                else if (fieldTypeName == "SnapshotPressureCollection")
                {
                    return GetSnapshotPressureResultsCollection(curReader, solutionID, calibratorRunID);
                }
                else if (fieldTypeName == "SnapshotHglRmseCollectionCount")
                {
                    // RMSE counts are numbers of observations, not points: a header total of 5
                    // split into observations of 2 and 3 points gives 2.
                    return GetSnapshotHglRmseCollectionCount(curReader, solutionID);
                }
                else if (fieldTypeName == "SnapshotHglRmseCollection")
                {
                    return GetSnapshotHglRmseCollection(curReader, solutionID);
                }
                else if (fieldTypeName == "SnapshotFlowRmseCollectionCount")
                {
                    return GetSnapshotFlowRmseCollectionCount(curReader, solutionID);
                }
                else if (fieldTypeName == "SnapshotFlowRmseCollection")
                {
                    return GetSnapshotFlowRmseCollection(curReader, solutionID);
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
                // With no reader, every field, counts included, comes back as double.NaN.
                return double.NaN;
            }
        }

        public override Array GetValuesOverTime(int solutionID, int calibratorRunID, string fieldTypeName)
        {
            // This record has no values over time; every such request throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
        
        #endregion

        #region CollectionFieldType

        //Observed flow data for a given solution. Data are independent of demand type and demand sets
        private object GetSnapshotFlowResultsCollection(CalibratorResultReader reader, int solutionID)
		{
			// Adds one row per flow point of every observation, walking observations until the
			// header's point total is used up.
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CallibSnapshotSolutionResults").
			FieldType("SnapshotFlowCollection");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager =
			  this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			// get field ordinals
			DataColumn snapshotFlowPipeIDCol = curTable.Columns["SnapshotFlowCollection_SnapshotFlowPipeID"];
            DataColumn flowSnapshotIDCol = curTable.Columns["SnapshotFlowCollection_FlowSnapshotID"];
			DataColumn simulatedFlowCol = curTable.Columns["SnapshotFlowCollection_SimulatedFlow"];
			DataColumn observedFlowCol = curTable.Columns["SnapshotFlowCollection_ObservedFlow"];
			DataColumn flowDifferenceCol = curTable.Columns["SnapshotFlowCollection_FlowDifference"];
            
			// add all the records for faster performance
			curTable.BeginLoadData();

			// The header total works as a countdown of points still to read, not as a count of
			// observations.
			int flowObservationCount = reader.Header.FlowObservationCount;
            if (flowObservationCount > 0)
            {
                int flowObservationIdx = 0;
                do
                {
                    int flowPointCount = reader.SolutionExportDataBroker.FlowComparisonFlowPointCount(solutionID, flowObservationIdx);
                    // The demand set ID is read as a string and parsed once per observation;
                    // non-numeric text throws FormatException. Every point of the observation
                    // shares that ID.
                    int demandSetIDForFlowComparison = int.Parse(reader.SolutionExportDataBroker.FlowComparisonDemandSetID(solutionID, flowObservationIdx));


                    for (int flowPointIdx = 0; flowPointIdx < flowPointCount; flowPointIdx++)
                    {
                        DataRow newRow = curTable.NewRow();

                        // Both flows are taken as absolute values, so direction is dropped:
                        // simulated -12 and observed 10 become 12 and 10, giving a difference of
                        // 2.
                        float observedFlow = Math.Abs(reader.SolutionExportDataBroker.FlowComparisonFlowPointObservedFlow(solutionID, flowObservationIdx, flowPointIdx));
                        float simulatedFlow = Math.Abs(reader.SolutionExportDataBroker.FlowComparisonFlowPointSimulatedFlow(solutionID, flowObservationIdx, flowPointIdx));

                        newRow[simulatedFlowCol] = simulatedFlow;
                        newRow[observedFlowCol] = observedFlow;
                        // The difference is simulated minus observed, so it is positive when the
                        // model's flow magnitude is higher.
                        newRow[flowDifferenceCol] = simulatedFlow - observedFlow;
                        newRow[flowSnapshotIDCol] = demandSetIDForFlowComparison;

                        // The pipe ID also arrives as a string and is parsed with int.Parse.
                        int flowPipeID = int.Parse(reader.SolutionExportDataBroker.FlowComparisonFlowPointLinkID(solutionID, flowObservationIdx, flowPointIdx));
                        newRow[snapshotFlowPipeIDCol] = flowPipeID;

                        curTable.Rows.Add(newRow);
                    }

                    flowObservationIdx = flowObservationIdx + 1;
                    // Trace: with a total of 5 and observations of 2 and 3 points, the first pass
                    // leaves 3, the second leaves 0, and the loop stops after 5 rows.
                    flowObservationCount = flowObservationCount - flowPointCount;
                }
                while (flowObservationCount > 0);
            }
			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}

        // Observed hydraulic grade data for a given solution. Data are independent of demand type and demand sets.
		private object GetSnapshotHydraulicGradeResultsCollection(CalibratorResultReader reader, int solutionID)
		{
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CallibSnapshotSolutionResults").
			FieldType("SnapshotHydraulicGradeCollection");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager =
			  this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			// get field ordinals
			DataColumn snapShotHglJunctionIDCol = curTable.Columns["SnapshotHydraulicGradeCollection_SnapshotHglJunctionID"];
            DataColumn hglSnapshotIDCol = curTable.Columns["SnapshotHydraulicGradeCollection_HglSnapshotID"];
			DataColumn simulatedHglCol = curTable.Columns["SnapshotHydraulicGradeCollection_SimulatedHgl"];
			DataColumn observedHglCol = curTable.Columns["SnapshotHydraulicGradeCollection_ObservedHgl"];
			DataColumn hglDifferenceCol = curTable.Columns["SnapshotHydraulicGradeCollection_HglDifference"];
            
			// add all the records for faster performance
			curTable.BeginLoadData();

			// The hydraulic grade walk counts down PressureObservationCount, the same header total
			// the pressure count returns.
			int hglObservationCount = reader.Header.PressureObservationCount;
            if (hglObservationCount > 0)
            {                
                int hglObservationIdx = 0; 
                do 
                {
                    int hglPointCount = reader.SolutionExportDataBroker.PressureComparisonPressurePointCount(solutionID, hglObservationIdx);
                    int demandSetIDForHGLComparison = int.Parse(reader.SolutionExportDataBroker.PressureComparisonDemandSetID(solutionID, hglObservationIdx));

                    for (int hglPointIdx = 0; hglPointIdx < hglPointCount; hglPointIdx++)
					{
						DataRow newRow = curTable.NewRow();

                        // Unlike flow, hydraulic grades keep their sign: simulated 101.5 against
                        // observed 100 gives a difference of 1.5, and 98 against 100 gives -2.
                        float simulatedHGL = reader.SolutionExportDataBroker.PressureComparisonPressurePointSimulatedHGL(solutionID, hglObservationIdx, hglPointIdx);
                        float observedHGL = reader.SolutionExportDataBroker.PressureComparisonPressurePointObservedHGL(solutionID, hglObservationIdx, hglPointIdx);
                        newRow[simulatedHglCol] = simulatedHGL;
                        newRow[observedHglCol] = observedHGL;
                        newRow[hglDifferenceCol] = simulatedHGL - observedHGL;

                        newRow[hglSnapshotIDCol] = demandSetIDForHGLComparison; 

						// The node ID is parsed from a string and passed through
						// ResultFakeIDMapper before being stored.
						int curJunctionID = int.Parse(reader.SolutionExportDataBroker.PressureComparisonPressurePointNodeID(solutionID, hglObservationIdx, hglPointIdx));
						//it appears that the Calibrator handles fake ID's, but hopefully this call is not harmful
						curJunctionID = ResultFakeIDMapper.GetRealElementIDForFakeIDUniversal(null, curJunctionID);
						newRow[snapShotHglJunctionIDCol] = curJunctionID;

						curTable.Rows.Add(newRow);
                    }

                    hglObservationIdx = hglObservationIdx + 1;
                    // The walk ends once the subtracted point counts reach or pass the header
                    // total.
                    hglObservationCount = hglObservationCount - hglPointCount;                    
                }
                while (hglObservationCount > 0);
				
            }
			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}

        /// <summary>
        /// Repeats the hydraulic grade walk without building rows, and returns how many
        /// observations it took to use up the point total; a total of zero or less returns 0.
        /// </summary>
        private int GetSnapshotHglRmseCollectionCount(CalibratorResultReader reader, int solutionID)
        {
            int hglObservationIdx = 0; 
            int hglObservationCount = reader.Header.PressureObservationCount;
            if (hglObservationCount > 0)
            {  
                do 
                {
                    int hglPointCount = reader.SolutionExportDataBroker.PressureComparisonPressurePointCount(solutionID, hglObservationIdx);                    
                    hglObservationIdx = hglObservationIdx + 1;
                    hglObservationCount = hglObservationCount - hglPointCount;
                    
                }
                while (hglObservationCount > 0);                
            }
            // After the loop, the index equals the number of observations consumed.
            return hglObservationIdx;
        }

        /// <summary>
        /// Same walk over flow observations, with FlowObservationCount as the point total.
        /// </summary>
        private int GetSnapshotFlowRmseCollectionCount(CalibratorResultReader reader, int solutionID)
        {            
            int flowObservationIdx = 0;

            int flowObservationCount = reader.Header.FlowObservationCount;
            if (flowObservationCount > 0)
            {
                do 
                {
                    int flowPointCount = reader.SolutionExportDataBroker.FlowComparisonFlowPointCount(solutionID, flowObservationIdx);
                    flowObservationIdx = flowObservationIdx + 1;
                    flowObservationCount = flowObservationCount - flowPointCount;
                }
                while (flowObservationCount > 0);              
            }
            // Returns the number of flow observations walked, or 0 when the header total is not
            // positive.
            return flowObservationIdx;
        }

        #endregion
    }
}
