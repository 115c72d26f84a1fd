/*
 * Answers the adjustment-group result record for one solution of a calibrator run, returning
 * either a count or a table of rows read from that run's output reader. GetValue fetches the
 * reader for the run ID and picks a branch by field name. Each collection method follows the same
 * pattern: look up its field type in the domain data set, get a new empty collection manager and
 * its table, find the columns by name, add one row per pipe, junction, link or group between
 * BeginLoadData and EndLoadData, and return the manager. Counts come straight from the reader's
 * header, or for the per-pipe and per-junction results from sums over the groups.
 */
using System;
using System.Data;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Calibrator.ResultReader;
using Syrofen.Water.Darwin.Calibrator.Engine;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
	/// <summary>
	/// One broker serves every solution and run. Each call fetches its reader again from the result
	/// data connection by run ID, and the class declares no fields of its own.
	/// </summary>
	public class CalibratorAdjustmentGroupSolutionResultsDataBroker : CalibratorResultRecordDataBrokerBase
	{
		/// <summary>
		/// The record type name given to the base is the same string each collection method below
		/// uses to look up its field type, so the two must stay identical.
		/// </summary>
		public CalibratorAdjustmentGroupSolutionResultsDataBroker(IResultDataConnection resultDataConnection)
			: base(resultDataConnection, "CalibAdjusmentGroupSolutionResults")
		{
		}

		#region IResultRecordDataBroker Members

		/// <summary>
		/// Picks a branch by exact, case-sensitive comparison on fieldTypeName; timeStep is never
		/// read in this method.
		/// </summary>
		public override object GetValue(int solutionID, int calibratorRunID, string fieldTypeName, int timeStep)
		{
			// The reader is looked up per call from the run ID, so every field read for a run goes
			// through whatever reader the connection hands back for that ID.
			CalibratorResultReader curReader = this.CalibratorResultDataConnection.OutputReader(calibratorRunID);
			// With a null reader every field, counts included, comes back as double.NaN instead of
			// throwing.
			if (null != curReader)
			{
				if (fieldTypeName == "AdjustGroupRoughnessResultsCollectionCount")
				{
					//need to sum up all calibrated roughnesses into this total
					int totalCount = 0;
					// Adds up the pipes of every pipe group for this solution. With two groups
					// holding 3 and 4 pipes the loop adds 0 + 3 + 4 and returns 7.
					for (int pipeAdjustmentGroupIdx = 0; pipeAdjustmentGroupIdx < curReader.Header.PipeAdjustmentGroupCount; pipeAdjustmentGroupIdx++)
					{
						totalCount = totalCount +
							curReader.SolutionExportDataBroker.PipeAdjustmentPipeCount(solutionID, pipeAdjustmentGroupIdx);
					}
					// The int total is returned boxed as object, like every other branch.
					return totalCount;
				}
				else if (fieldTypeName == "AdjustGroupRoughnessResultsCollection")
				{
					// The per-pipe roughness table is rebuilt from the reader on every call;
					// nothing is cached between calls.
					return GetAdjustGroupRoughnessResultsCollection(curReader, solutionID);
				}
				else if (fieldTypeName == "AdjustGroupDemandResultsCollectionCount")
				{
					//need to sum up all calibrated demands into this total
					int totalCount = 0;
					// Same sum over junction groups: groups with 5 and 2 junctions give 7.
					for (int demandAdjustmentGroupIdx = 0; demandAdjustmentGroupIdx < curReader.Header.JunctionAdjustmentGroupCount; demandAdjustmentGroupIdx++)
					{
						totalCount = totalCount +
							curReader.SolutionExportDataBroker.JunctionAdjustmentJunctionCount(solutionID, demandAdjustmentGroupIdx);
					}
					return totalCount;
				}
				else if (fieldTypeName == "AdjustGroupDemandResultsCollection")
				{
					// This branch also passes calibratorRunID, but the demand table's rows are
					// filled only from the reader and solutionID.
					return GetAdjustGroupDemandResultsCollection(curReader, solutionID, calibratorRunID);
				}
				else if (fieldTypeName == "AdjustGroupStatusResultsCollectionCount")
				{
					// Status adjustments are not summed over groups; the header count is also the
					// number of rows the status collection method adds.
					return curReader.Header.LinkStatusAdjustmentCount;
				}
				else if (fieldTypeName == "AdjustGroupStatusResultsCollection")
				{
					return GetAdjustGroupStatusResultsCollection(curReader, solutionID);
				}
				else if (fieldTypeName == "RoughnessAdjustmentGroupValuesCount")
				{
					// The roughness group values table has one row per pipe group, so the header
					// group count is its row count.
					return curReader.Header.PipeAdjustmentGroupCount;
				}
				else if (fieldTypeName == "RoughnessAdjustmentGroupValues")
				{
					return GetRoughnessAdjustmentGroupValuesCollection(curReader, solutionID);
				}
				else if (fieldTypeName == "DemandAdjustmentGroupValuesCount")
				{
					// Likewise, the demand group values table has one row per junction group.
					return curReader.Header.JunctionAdjustmentGroupCount;
				}
				else if (fieldTypeName == "DemandAdjustmentGroupValues")
				{
					return GetDemandAdjustmentGroupValuesCollection(curReader, solutionID, calibratorRunID);
				}
				else
				{
					// Any other name, including one that differs only in case, throws
					// IndexOutOfRangeException, but only when a reader exists; with no reader the
					// NaN branch returns first.
					throw new IndexOutOfRangeException();
				}
			}
			else
			{
				return double.NaN;
			}
		}

		public override Array GetValuesOverTime(int solutionID, int calibratorRunID, string fieldTypeName)
		{
			// This record has no values over time, so every such request throws
			// NotSupportedException.
			throw new NotSupportedException();
		}

		#endregion

		#region
		/// <summary>
		/// Builds one row per pipe in every pipe adjustment group of the solution. Each row carries
		/// the pipe's original and calibrated roughness, both also as Darcy-Weisbach E values, plus
		/// the ID of its group.
		/// </summary>
		private object GetAdjustGroupRoughnessResultsCollection(CalibratorResultReader reader, int solutionID)
		{
			// Starts as null and is assigned through the out parameter of
			// NewEmptyCollectionFieldListManager below.
			DataTable curTable = null;

			// The explicit cast throws InvalidCastException if the returned field type does not
			// implement IResultFieldType.
			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CalibAdjusmentGroupSolutionResults").
			FieldType("AdjustGroupRoughnessResultsCollection");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager = this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			// get field ordinals
			DataColumn linkIDCol = curTable.Columns["AdjustGroupRoughnessResultsCollection_SolnRoughnessLinkID"];
			// Columns are found by full name. DataColumnCollection returns null for a name it
			// lacks, and writing a row value through a null column then throws, so these strings
			// must match the field definitions exactly.
			DataColumn originalRoughnessCol = curTable.Columns["AdjustGroupRoughnessResultsCollection_SolnOriginalRoughness"];
			DataColumn adjustedRoughnessCol = curTable.Columns["AdjustGroupRoughnessResultsCollection_SolnAdjustedRoughness"];
			DataColumn originalDarcyWeisbachECol = curTable.Columns["AdjustGroupRoughnessResultsCollection_SolnOriginalDarcyWeisbachE"];
			DataColumn adjustedDarcyWeisbachECol = curTable.Columns["AdjustGroupRoughnessResultsCollection_SolnAdjustedDarcyWeisbachE"];
			DataColumn groupIDCol = curTable.Columns["AdjustGroupRoughnessResultsCollection_RoughnessAdjustmentGroupID"];
			
			// add all the records for faster performance
			curTable.BeginLoadData();

			// The header count bounds the group index passed to the reader. Indices are 0-based
			// positions, not the group IDs written into the rows.
			int adjustmentGroupCount = reader.Header.PipeAdjustmentGroupCount;
			for (int pipeAdjustmentGroupIdx = 0; pipeAdjustmentGroupIdx < adjustmentGroupCount; pipeAdjustmentGroupIdx++)
			{
				// The reader is asked once per group for that group's pipe array, and the inner
				// loop runs over its Length.
				PipeAdjustmentPipe[] curPipeArr = reader.SolutionExportDataBroker.PipeAdjustmentPipes(solutionID, pipeAdjustmentGroupIdx);
				// Read once per group and copied into every pipe row of that group.
				int curGroupID = reader.SolutionExportDataBroker.PipeAdjustmentGroupID(solutionID, pipeAdjustmentGroupIdx);
				for (int adjustmentPipeIdx = 0; adjustmentPipeIdx < curPipeArr.Length; adjustmentPipeIdx++)
				{
					PipeAdjustmentPipe curPipe = curPipeArr[adjustmentPipeIdx];
					DataRow newRow = curTable.NewRow();
					newRow[linkIDCol] = curPipe.PipeID;
					newRow[originalRoughnessCol] = curPipe.OriginalRoughness;
					// The calibrated roughness fills the adjusted column.
					newRow[adjustedRoughnessCol] = curPipe.CalibratedRoughness;
					// The E value is the roughness divided by 1000.0 and narrowed to float: a
					// roughness of 0.15 gives 0.00015, and a calibrated 0.3 gives 0.0003.
					newRow[originalDarcyWeisbachECol] = (float)(curPipe.OriginalRoughness / 1000.0);
					newRow[adjustedDarcyWeisbachECol] = (float)(curPipe.CalibratedRoughness / 1000.0);
					newRow[groupIDCol] = curGroupID;
					// While loading is switched on, added rows are not checked against
					// constraints; EndLoadData below re-enables the checks and throws
					// ConstraintException if the finished table breaks one.
					curTable.Rows.Add(newRow);
				}
			}

			// end load, done adding all the rows
			curTable.EndLoadData();
			// Returns the manager created with the table that was just filled through the out
			// parameter.
			return fieldListManager;
		}

		/// <summary>
		/// Builds one row per junction in every junction adjustment group. The original and
		/// calibrated values go either into the demand columns or into the emitter coefficient
		/// columns, depending on the group's demand type.
		/// </summary>
		private object GetAdjustGroupDemandResultsCollection(CalibratorResultReader reader, int solutionID, int calibratorRunID)
		{
			DataTable curTable = null;

			// Same lookup as the roughness table, under the demand collection's field name.
			IResultFieldType demandFieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CalibAdjusmentGroupSolutionResults").
			FieldType("AdjustGroupDemandResultsCollection");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager = this.NewEmptyCollectionFieldListManager(demandFieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);
			#region Outer TableColumn definitions
			// get field ordinals
			DataColumn junctionIDCol = curTable.Columns["AdjustGroupDemandResultsCollection_SolnDemandNodeID"];
			DataColumn initialDemandCol = curTable.Columns["AdjustGroupDemandResultsCollection_OriginalDemand"];
			DataColumn calibDemandCol = curTable.Columns["AdjustGroupDemandResultsCollection_AdjustedDemand"];
			DataColumn initialEmitterCoeffCol = curTable.Columns["AdjustGroupDemandResultsCollection_EmitterCoefficient"];
			DataColumn calibEmitterCoeffCol = curTable.Columns["AdjustGroupDemandResultsCollection_AdjustedEmitterCoefficient"];
			// A missing column name leaves its variable null, and the first row assignment through
			// it throws.
			DataColumn groupIDCol = curTable.Columns["AdjustGroupDemandResultsCollection_DemandAdjustmentGroupID"];
			#endregion

			// add all the records for faster performance
			curTable.BeginLoadData();

			// Junction groups are walked by 0-based index, from 0 to JunctionAdjustmentGroupCount
			// - 1.
			int adjustmentGroupCount = reader.Header.JunctionAdjustmentGroupCount;


			for (int demandAdjustmentGroupIdx = 0; demandAdjustmentGroupIdx < adjustmentGroupCount; demandAdjustmentGroupIdx++)
			{
				JunctionAdjustmentNode[] jAdNodeArr =
					reader.SolutionExportDataBroker.JunctionAdjustmentNodes(solutionID, demandAdjustmentGroupIdx);
				int curGroupID = reader.SolutionExportDataBroker.JunctionAdjustmentGroupID(solutionID, demandAdjustmentGroupIdx);
				// The demand type belongs to the group, so every junction row of a group fills the
				// same pair of columns.
				int curDemandType = reader.SolutionExportDataBroker.JunctionAdjustmentDemandType(solutionID, demandAdjustmentGroupIdx);
				for (int demandNodeIdx = 0; demandNodeIdx < jAdNodeArr.Length; demandNodeIdx++)
				{
					JunctionAdjustmentNode curNode = jAdNodeArr[demandNodeIdx];
					DataRow newRow = curTable.NewRow();
					newRow[junctionIDCol] = curNode.NodeID;
					// Type 0 fills the demand pair. Any nonzero type sends the same OriginalDemand
					// and CalibratedDemand fields to the emitter pair and sets the demand pair to
					// NaN. For example, a type-1 node with original 0.5 and calibrated 0.8 gets
					// NaN, NaN, 0.5, 0.8.
					if (curDemandType != 0)
					{
						newRow[initialDemandCol] = double.NaN;
						newRow[calibDemandCol] = double.NaN;
						newRow[initialEmitterCoeffCol] = curNode.OriginalDemand;
						newRow[calibEmitterCoeffCol] = curNode.CalibratedDemand;
					}
					else
					{
						newRow[initialDemandCol] = curNode.OriginalDemand;
						newRow[calibDemandCol] = curNode.CalibratedDemand;
						// The unused pair gets NaN rather than zero, so it cannot be confused with
						// a real zero value.
						newRow[initialEmitterCoeffCol] = double.NaN;
						newRow[calibEmitterCoeffCol] = double.NaN;
					}
					// The group ID is written in both branches and links each junction row to its
					// group's row in the demand group values table.
					newRow[groupIDCol] = curGroupID;
					curTable.Rows.Add(newRow);
				}
			}
			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}
		/// <summary>
		/// Builds one row per link status adjustment, turning the raw original and calibrated
		/// statuses into the open or closed enum values.
		/// </summary>
		private object GetAdjustGroupStatusResultsCollection(CalibratorResultReader reader, int solutionID)
		{
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CalibAdjusmentGroupSolutionResults").
			FieldType("AdjustGroupStatusResultsCollection");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager = this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			// get field ordinals
			DataColumn linkIDCol = curTable.Columns["AdjustGroupStatusResultsCollection_SolnStatusLinkID"];
			DataColumn elementTypeCol = curTable.Columns["AdjustGroupStatusResultsCollection_SolnStatusElementType"];
			// These two columns are found by names without the collection prefix the other columns
			// use, and must be looked up exactly as written.
			DataColumn originalStatusCol = curTable.Columns["SolnOriginalStatus"];
			DataColumn adjustedStatusCol = curTable.Columns["SolnAdjustedStatus"];
			DataColumn groupIDCol = curTable.Columns["AdjustGroupStatusResultsCollection_StatusAdjustmentGroupID"];
			// add all the records for faster performance
			curTable.BeginLoadData();

			// The header count is taken as the number of status adjustments for any solution; the
			// index is passed together with solutionID to each reader call.
			int statusAdjustmentCount = reader.Header.LinkStatusAdjustmentCount;
			for (int statusAdjustmentIdx = 0; statusAdjustmentIdx < statusAdjustmentCount; statusAdjustmentIdx++)
			{
				DataRow newRow = curTable.NewRow();
				newRow[linkIDCol] = reader.SolutionExportDataBroker.LinkStatusLinkID(solutionID, statusAdjustmentIdx);
				newRow[elementTypeCol] = reader.SolutionExportDataBroker.LinkStatusType(solutionID, statusAdjustmentIdx);
				// The raw status is converted to int, and only zero counts as closed; any other
				// value, negative ones included, maps to InitialOpen.
				int curOriginalStatus = Convert.ToInt32(reader.SolutionExportDataBroker.LinkStatusOriginalStatus(solutionID, statusAdjustmentIdx));
				if (curOriginalStatus == 0)
				{
					newRow[originalStatusCol] = SolnOriginalStatus.InitialClosed;
				}
				else
				{
					newRow[originalStatusCol] = SolnOriginalStatus.InitialOpen;
				}
				// The calibrated status follows the same rule: 0 gives CalibClosed and anything
				// else CalibOpen. A link read as 0 then 1 shows InitialClosed and CalibOpen.
				int curCalibratedStatus = Convert.ToInt32(reader.SolutionExportDataBroker.LinkStatusCalibratedStatus(solutionID, statusAdjustmentIdx));
				if (curCalibratedStatus == 0)
				{
					newRow[adjustedStatusCol] = SolnAdjustedStatus.CalibClosed;
				}
				else
				{
					newRow[adjustedStatusCol] = SolnAdjustedStatus.CalibOpen;
				}
				
				// Every status row gets group ID 0; the reader is never asked for a group for
				// status adjustments.
				newRow[groupIDCol] = 0;
				curTable.Rows.Add(newRow);
			}
			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}

		/// <summary>
		/// Builds one row per pipe adjustment group, holding the group ID and the group's single
		/// calibrated roughness value.
		/// </summary>
		private object GetRoughnessAdjustmentGroupValuesCollection(CalibratorResultReader reader, int solutionID)
		{
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CalibAdjusmentGroupSolutionResults").
			FieldType("RoughnessAdjustmentGroupValues");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager = 
				this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);
			#region GetTableColumn definitions
			// get field ordinals
			DataColumn groupIDCol = curTable.Columns["RoughnessAdjustmentGroupValues_RoughValAdjustmentGroupID"];
			DataColumn manningsNCol = curTable.Columns["RoughnessAdjustmentGroupValues_RoughValManningsN"];
			DataColumn hazenWilliamsCCol = curTable.Columns["RoughnessAdjustmentGroupValues_RoughValHazenWilliamsC"];
			DataColumn darcyWeisbachCol = curTable.Columns["RoughnessAdjustmentGroupValues_RoughValDarcyWeisbachE"];
			#endregion
			// add all the records for faster performance
			curTable.BeginLoadData();

			// Each iteration adds one row, so the table ends with exactly PipeAdjustmentGroupCount
			// rows.
			int adjustmentGroupCount = reader.Header.PipeAdjustmentGroupCount;
			for (int pipeAdjustmentGroupIdx = 0; pipeAdjustmentGroupIdx < adjustmentGroupCount; pipeAdjustmentGroupIdx++)
			{
				DataRow newRow = curTable.NewRow();
				int curGroupID = reader.SolutionExportDataBroker.PipeAdjustmentGroupID(solutionID, pipeAdjustmentGroupIdx);
				float curRoughness = reader.SolutionExportDataBroker.PipeAdjustmentRoughness(solutionID, pipeAdjustmentGroupIdx);
				newRow[groupIDCol] = curGroupID;
				// The same float is written unchanged to the Manning's n, Hazen-Williams C and
				// Darcy-Weisbach columns. Unlike the per-pipe table, the Darcy-Weisbach value here
				// is not divided by 1000.
				newRow[manningsNCol] = curRoughness;
				newRow[hazenWilliamsCCol] = curRoughness;
				newRow[darcyWeisbachCol] = curRoughness;
				curTable.Rows.Add(newRow);
			}

			// end load, done adding all the rows
			curTable.EndLoadData();
			return fieldListManager;
		}

		/// <summary>
		/// Builds one row per junction adjustment group, putting the group's multiplier into the
		/// column its demand type selects and NaN or 0 into the others.
		/// </summary>
		private object GetDemandAdjustmentGroupValuesCollection(CalibratorResultReader reader, int solutionID, int calibratorRunID)
		{
			DataTable curTable = null;

			IResultFieldType fieldType = (IResultFieldType)this.CalibratorResultDataConnection.DomainDataSet.DomainDataSetType().
			ResultRecordType("CalibAdjusmentGroupSolutionResults").
			FieldType("DemandAdjustmentGroupValues");

			// empty fieldList manager is retuned
			ICollectionFieldListManager fieldListManager =
				this.NewEmptyCollectionFieldListManager(fieldType, CollectionFieldListManagerBase.NullFilterID, out curTable);

			#region GetTableColumn definitions
			// get field ordinals
			DataColumn groupIDCol = curTable.Columns["DemandAdjustmentGroupValues_DemandValAdjustmentGroupID"];
			DataColumn demandAdjustmentValueCol = curTable.Columns["DemandAdjustmentGroupValues_DemandAdjustmentVal"];
			DataColumn demandEmitterCoefficientCol = curTable.Columns["DemandAdjustmentGroupValues_CalcDemandEmitterCoefficient"];
			DataColumn demandLeakageCountCol = curTable.Columns["DemandAdjustmentGroupValues_CalcDemandNumberOfLeakageNodes"];
			#endregion
			// add all the records for faster performance
			curTable.BeginLoadData();

			int adjustmentGroupCount = reader.Header.JunctionAdjustmentGroupCount;
			for (int demandAdjustmentGroupIdx = 0; demandAdjustmentGroupIdx < adjustmentGroupCount; demandAdjustmentGroupIdx++)
			{
				DataRow newRow = curTable.NewRow();
				int curGroupID = reader.SolutionExportDataBroker.JunctionAdjustmentGroupID(solutionID, demandAdjustmentGroupIdx);
				int curDemandType = reader.SolutionExportDataBroker.JunctionAdjustmentDemandType(solutionID, demandAdjustmentGroupIdx);
				
				// One float per group; the switch below decides whether it is read as a demand
				// multiplier, an emitter coefficient or a leakage node count.
				float curDemandAdjustmentMultiplierValue = reader.SolutionExportDataBroker.JunctionAdjustmentDemandMultiplier(solutionID, demandAdjustmentGroupIdx);
				newRow[groupIDCol] = curGroupID;
				// Types 0, 1 and 2 each set all three value columns. Any other type still adds the
				// row, with only the group ID set and the other columns left as NewRow created
				// them.
				switch (curDemandType)
				{
					case 0:// Junction
						newRow[demandAdjustmentValueCol] = curDemandAdjustmentMultiplierValue;
						newRow[demandEmitterCoefficientCol] = double.NaN;
						// Groups that are not leakage groups get a leakage node count of 0 rather
						// than NaN.
						newRow[demandLeakageCountCol] = 0;
						break;
					case 1://Emitter
						newRow[demandAdjustmentValueCol] = double.NaN;
						newRow[demandEmitterCoefficientCol] = curDemandAdjustmentMultiplierValue;
						newRow[demandLeakageCountCol] = 0;
						break;
					case 2://Leakage
						newRow[demandAdjustmentValueCol] = double.NaN;
						newRow[demandEmitterCoefficientCol] = double.NaN;
						// The float is rounded to the nearest int, with ties going to the even
						// number: 3.6 gives 4 and 2.5 gives 2. NaN, or a value outside the int
						// range, throws OverflowException.
						newRow[demandLeakageCountCol] = Convert.ToInt32(curDemandAdjustmentMultiplierValue);
						break;
				}
			
				curTable.Rows.Add(newRow);
			}

			// end load, done adding all the rows
			curTable.EndLoadData();
			// Returns the manager whose table now holds one row per junction group.
			return fieldListManager;
		}

		#endregion
	}
}
