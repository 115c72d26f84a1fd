/*
 * Tests the calibrator's engine, result connection and record brokers against one sample run file
 * written into a fresh temporary folder per test instance. Each test builds a data set whose
 * project file lies in that folder, makes the engine for it, and reaches the connection through
 * the engine, so all reads in a test share one connection and its cached brokers. Most tests first
 * write the sample as the run's output file and open the connection, then read counts and tables
 * by record type and field name. The expected values are traced by hand from the sample's numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.LicensingFacade;
using Syrofen.Support.Support;
using Syrofen.Water.Darwin.Calibrator.Engine;
using Syrofen.Water.Darwin.Calibrator.Engine.Domain;
using Xunit;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain.Tests
{
	/// <summary>
	/// Runs and reads a calibration as the modeling application does: a data set for a project
	/// file in a new folder, the engine made for it, and the engine's connection and brokers.
	/// </summary>
	public class CalibratorResultsTests : IDisposable, IDarwinCalibratorEngineProgressCallbacks
	{
		/// <summary>
		/// The run read and written by every test; the data set also lists run 2, so two result
		/// connections exist.
		/// </summary>
		private const int RunID = 1;

		/// <summary>
		/// Solution 0 has pipe groups, junction groups of demand types 0, 1 and 2, statuses 0 and
		/// non-zero, two flow observations of 3 and 1 points (one reversed) and two pressure
		/// observations of 1 and 2 points. Solution 1 has only its fitness.
		/// </summary>
		private const string RunFile = @"# test run
solution 0.5
  pipegroup 10 110
    pipe 100 100 110
    pipe 101 120 110
  pipegroup 11 90
    pipe 102 80 90
  junctiongroup 20 0 1.5
    junction 200 2 3
  junctiongroup 21 1 0.25
    junction 201 0.5 0.75
  junctiongroup 22 2 3
    junction 202 0 0.125
  status 300 4 0 1
  status 301 4 2 0
  flowobservation 5
    flow 400 -10 13
    flow 401 5 4
    flow 402 3 3
  flowobservation 6
    flow 400 8 12
  pressureobservation 5
    pressure 500 110 112 100
  pressureobservation 6
    pressure 500 108 107 100
    pressure 501 95 98 90
solution 0.25
";

		private readonly string m_folder;
		private readonly DomainDataSet m_domainDataSet;
		private readonly CalibratorNumericalEngine m_engine;
		/// <summary>
		/// Filled through the progress callback that the engine is handed in the run test.
		/// </summary>
		private readonly List<string> m_messages = new List<string>();

		public CalibratorResultsTests()
		{
			// A new GUID per instance keeps the folders apart, since xUnit makes a new instance
			// for each test; Dispose removes the folder and every file written in it.
			this.m_folder = Path.Combine(Path.GetTempPath(), "calibrator-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.m_folder);
			HmIDCollection runIDs = new HmIDCollection { RunID, 2 };
			// Data set 7 with an Access project "Net.mdb" names result files as in GetFileName:
			// the ".mdb" is dropped, giving "Net.7.1.xpt" for run 1.
			this.m_domainDataSet = new DomainDataSet(7, Path.Combine(this.m_folder, "Net.mdb"), ConnectionType.AccessDb, runIDs,
				Path.Combine(AppContext.BaseDirectory, "CalibratorResultSchema.txt"));
			// The engine creates its result connection on first use and keeps it, so the
			// Connection property returns the same object throughout a test.
			this.m_engine = new CalibratorNumericalEngine(this.m_domainDataSet, "Calibrator");
		}

		public void Dispose()
		{
			Directory.Delete(this.m_folder, true);
		}

		void IDarwinCalibratorEngineProgressCallbacks.ProgressMessage(string message)
		{
			this.m_messages.Add(message);
		}

		private IResultDataConnection Connection
		{
			get { return this.m_engine.ResultDataConnection; }
		}

		private string OutputFile
		{
			get { return CalibratorResultDataConnection.OutputFileName(this.m_domainDataSet, RunID); }
		}

		private void OpenRun()
		{
			// The output must exist before Open, because opening with no output leaves the run
			// inactive and without results.
			File.WriteAllText(this.OutputFile, RunFile);
			this.Connection.Open(RunID);
		}

		private object Value(string recordTypeName, string fieldTypeName, int solutionID = 0)
		{
			// The solution ID goes in the element ID slot, and the time step is always 0.
			return this.Connection.ResultRecordDataBroker(recordTypeName).GetValue(solutionID, RunID, fieldTypeName, 0);
		}

		private DataTable Table(string recordTypeName, string fieldTypeName, int solutionID = 0)
		{
			// Collection fields answer with a list manager wrapping a table; count fields answer
			// with a plain number instead, so only collection fields may pass through here.
			return ((ICollectionFieldListManager)this.Value(recordTypeName, fieldTypeName, solutionID)).Table;
		}

		/// <summary>
		/// Values stay boxed, so the expected arrays must spell the exact types: 3 and 3f, or 0.5f
		/// and 0.5, do not compare equal.
		/// </summary>
		private static object[] Column(DataTable table, string columnName)
		{
			object[] values = new object[table.Rows.Count];
			for (int rowIdx = 0; rowIdx < values.Length; rowIdx++)
			{
				values[rowIdx] = table.Rows[rowIdx][columnName];
			}
			return values;
		}

		#region Jobs

		[Fact]
		public void RunRaisesTheEventsAroundTheEngineAndLeavesReadableOutput()
		{
			// The run is given the sample as its input; afterwards the output it leaves is
			// expected to report the sample's two solutions.
			File.WriteAllText(CalibratorResultDataConnection.InputFileName(this.m_domainDataSet, RunID), RunFile);
			List<string> events = new List<string>();
			// Each handler records whether the output file exists at that moment, which shows the
			// output is written between the two events.
			this.m_engine.EngineSimulationStarted += (sender, e) => events.Add("started " + File.Exists(this.OutputFile));
			this.m_engine.EngineSimulationFinished += (sender, e) => events.Add("finished " + File.Exists(this.OutputFile));
			this.m_engine.ProgressCallback = this;
			this.m_engine.SetCalibratorLicensingInfo(new License());
			this.m_engine.SetWaterLicensingInfo(new License());

			this.m_engine.Run(RunID);

			Assert.Equal(new[] { "started False", "finished True" }, events);
			// Exactly one progress message is expected from the run.
			Assert.Single(this.m_messages);
			Assert.True(File.Exists(CalibratorResultDataConnection.ReportFileName(this.m_domainDataSet, RunID)));
			// The connection is opened only now, after Run has written the output.
			this.Connection.Open(RunID);
			Assert.Equal(2, this.Value("CalibOptimizedRunResults", "SolutionCollectionCount"));
		}

		[Fact]
		public void ConnectionOpensAndClosesARun()
		{
			this.OpenRun();
			Assert.True(this.Connection.IsActive(RunID));
			Assert.True(this.Connection.HasResults(RunID));
			// A calibration run has no time steps.
			Assert.Empty(this.Connection.TimeStepsInSeconds(RunID));

			this.Connection.Close(RunID);
			Assert.False(this.Connection.IsActive(RunID));
			// Closing keeps the results; only Deactivate removes them.
			Assert.True(this.Connection.HasResults(RunID));
		}

		[Fact]
		public void FileNamesFollowTheProjectDataSetAndRun()
		{
			string stem = Path.Combine(this.m_folder, "Net.7.");
			Assert.Equal(stem + "1.cal", CalibratorResultDataConnection.InputFileName(this.m_domainDataSet, RunID));
			Assert.Equal(stem + "1.rpc", CalibratorResultDataConnection.ReportFileName(this.m_domainDataSet, RunID));
			Assert.Equal(stem + "1.xpt", this.OutputFile);

			File.WriteAllText(stem + "1.xpt", RunFile);
			File.WriteAllText(stem + "2.xpt", RunFile);
			File.WriteAllText(stem + "3.xpt", RunFile);
			// Only the data set's runs 1 and 2 are listed, so the file for run 3 is left out
			// although it matches the naming.
			string[] names = this.Connection.ResultPathAndFileNamesFor(Path.Combine(this.m_folder, "Net.mdb"));
			// Sorted so the comparison does not rest on the order of the returned names.
			Array.Sort(names);
			Assert.Equal(new[] { stem + "1.xpt", stem + "2.xpt" }, names);
		}

		[Fact]
		public void BrokersAreServedByRecordType()
		{
			Assert.IsType<CalibratorOptimizedRunResultsDataBroker>(this.Connection.ResultRecordDataBroker("CalibOptimizedRunResults"));
			// Record type names must match exactly as spelled here.
			Assert.IsType<CalibratorAdjustmentGroupSolutionResultsDataBroker>(this.Connection.ResultRecordDataBroker("CalibAdjusmentGroupSolutionResults"));
			Assert.IsType<CalibratorSnapshotSolutionResultsDataBroker>(this.Connection.ResultRecordDataBroker("CallibSnapshotSolutionResults"));
			Assert.IsType<CalibratorStandardResultRecordDataBroker>(this.Connection.StandardResultRecordDataBroker());
			// A differently spelled name for the adjustment group record type is not served and
			// throws.
			Assert.Throws<Exception>(() => this.Connection.ResultRecordDataBroker("CalibAdjustmentGroupSolutionResults"));
		}

		[Fact]
		public void OptimizedRunResultsListTheSolutionsWithTheirFitness()
		{
			this.OpenRun();
			Assert.Equal(2, this.Value("CalibOptimizedRunResults", "SolutionCollectionCount"));
			DataTable solutions = this.Table("CalibOptimizedRunResults", "SolutionCollection");
			Assert.Equal(new object[] { 0, 1 }, Column(solutions, "SolutionCollection_SolutionID"));
			// The fitness values 0.5 and 0.25 from the two solution lines come back as floats, in
			// file order.
			Assert.Equal(new object[] { 0.5f, 0.25f }, Column(solutions, "SolutionCollection_SolutionFitness"));
		}

		[Fact]
		public void AdjustmentGroupResultsHaveARowPerPipeNodeStatusAndGroup()
		{
			this.OpenRun();
			string recordType = "CalibAdjusmentGroupSolutionResults";
			// Counts of the sample's solution 0: three pipes, three junctions, two statuses, two
			// pipe groups and three junction groups.
			Assert.Equal(3, this.Value(recordType, "AdjustGroupRoughnessResultsCollectionCount"));
			Assert.Equal(3, this.Value(recordType, "AdjustGroupDemandResultsCollectionCount"));
			Assert.Equal(2, this.Value(recordType, "AdjustGroupStatusResultsCollectionCount"));
			Assert.Equal(2, this.Value(recordType, "RoughnessAdjustmentGroupValuesCount"));
			Assert.Equal(3, this.Value(recordType, "DemandAdjustmentGroupValuesCount"));

			DataTable pipes = this.Table(recordType, "AdjustGroupRoughnessResultsCollection");
			Assert.Equal(new object[] { 100, 101, 102 }, Column(pipes, "AdjustGroupRoughnessResultsCollection_SolnRoughnessLinkID"));
			Assert.Equal(new object[] { 10, 10, 11 }, Column(pipes, "AdjustGroupRoughnessResultsCollection_RoughnessAdjustmentGroupID"));
			// The second pipe line's 120 is expected as 0.12 in this column.
			Assert.Equal(0.12f, (float)pipes.Rows[1]["AdjustGroupRoughnessResultsCollection_SolnOriginalDarcyWeisbachE"]);
			Assert.Equal(3, this.Table(recordType, "AdjustGroupDemandResultsCollection").Rows.Count);
			Assert.Equal(2, this.Table(recordType, "AdjustGroupStatusResultsCollection").Rows.Count);
			DataTable roughnessGroups = this.Table(recordType, "RoughnessAdjustmentGroupValues");
			// Each pipe group's second number, 110 and 90, fills the Hazen-Williams column.
			Assert.Equal(new object[] { 110f, 90f }, Column(roughnessGroups, "RoughnessAdjustmentGroupValues_RoughValHazenWilliamsC"));
			Assert.Equal(new object[] { 20, 21, 22 }, Column(this.Table(recordType, "DemandAdjustmentGroupValues"), "DemandAdjustmentGroupValues_DemandValAdjustmentGroupID"));
		}

		[Fact]
		public void SnapshotResultsHaveARowPerPointAndPerObservation()
		{
			this.OpenRun();
			string recordType = "CallibSnapshotSolutionResults";
			// Three flow points plus one, one pressure point plus two, and one RMSE row per
			// observation for each kind.
			Assert.Equal(4, this.Value(recordType, "SnapshotFlowCollectionCount"));
			Assert.Equal(3, this.Value(recordType, "SnapshotHydraulicGradeCollectionCount"));
			Assert.Equal(3, this.Value(recordType, "SnapshotPressureCollectionCount"));
			Assert.Equal(2, this.Value(recordType, "SnapshotHglRmseCollectionCount"));
			Assert.Equal(2, this.Value(recordType, "SnapshotFlowRmseCollectionCount"));

			Assert.Equal(4, this.Table(recordType, "SnapshotFlowCollection").Rows.Count);
			Assert.Equal(3, this.Table(recordType, "SnapshotHydraulicGradeCollection").Rows.Count);
			Assert.Equal(3, this.Table(recordType, "SnapshotPressureCollection").Rows.Count);
			Assert.Equal(2, this.Table(recordType, "SnapshotHglRmseCollection").Rows.Count);
			Assert.Equal(2, this.Table(recordType, "SnapshotFlowRmseCollection").Rows.Count);
		}

		[Fact]
		public void StandardBrokerHasNoValuesWithoutTimeSteps()
		{
			this.OpenRun();
			// TimeStepsInSeconds is empty for this run, so no time step is in range and the map
			// comes back empty instead of throwing.
			IDictionary values = this.Connection.StandardResultRecordDataBroker().GetValues(new HmIDCollection { 55 }, RunID, "Pressure", 0);
			Assert.Empty(values);
		}

		#endregion

		#region Rules and error paths

		[Fact]
		public void OpenWithoutOutputStaysInactiveTwiceThrowsAndDeactivateDeletesTheOutput()
		{
			// Opening without an output file does not throw; the run simply stays inactive with no
			// results.
			this.Connection.Open(RunID);
			Assert.False(this.Connection.IsActive(RunID));
			Assert.False(this.Connection.HasResults(RunID));

			this.OpenRun();
			// A second Open of a run that is already active throws.
			Assert.Throws<Exception>(() => this.Connection.Open(RunID));

			// Deactivate both closes the run and deletes its output file.
			this.Connection.Deactivate(RunID);
			Assert.False(this.Connection.IsActive(RunID));
			Assert.False(File.Exists(this.OutputFile));
		}

		[Theory]
		[InlineData("CalibOptimizedRunResults", "SolutionCollectionCount")]
		[InlineData("CalibAdjusmentGroupSolutionResults", "AdjustGroupStatusResultsCollectionCount")]
		[InlineData("CallibSnapshotSolutionResults", "SnapshotFlowCollectionCount")]
		public void BrokersAnswerNaNWithNoReaderAndThrowForAnUnknownField(string recordTypeName, string fieldTypeName)
		{
			// Before any output is opened there is no reader, and every field answers NaN rather
			// than throwing.
			Assert.Equal(double.NaN, this.Value(recordTypeName, fieldTypeName));
			this.OpenRun();
			// Once open, a field name the record type does not have throws
			// IndexOutOfRangeException.
			Assert.Throws<IndexOutOfRangeException>(() => this.Value(recordTypeName, "Unknown"));
		}

		[Fact]
		public void DemandTypesAndStatusesFillTheirColumns()
		{
			this.OpenRun();
			string recordType = "CalibAdjusmentGroupSolutionResults";
			DataTable groups = this.Table(recordType, "DemandAdjustmentGroupValues");
			// Demand type 0 fills the adjustment value (1.5), type 1 the emitter coefficient
			// (0.25), type 2 the leakage node count (3); the other value columns hold NaN and the
			// count holds 0.
			Assert.Equal(new object[] { 1.5f, double.NaN, double.NaN }, Column(groups, "DemandAdjustmentGroupValues_DemandAdjustmentVal"));
			Assert.Equal(new object[] { double.NaN, 0.25f, double.NaN }, Column(groups, "DemandAdjustmentGroupValues_CalcDemandEmitterCoefficient"));
			Assert.Equal(new object[] { 0, 0, 3 }, Column(groups, "DemandAdjustmentGroupValues_CalcDemandNumberOfLeakageNodes"));

			DataTable nodes = this.Table(recordType, "AdjustGroupDemandResultsCollection");
			// Junction 200 in a type 0 group gives its adjusted demand 3; junctions 201 and 202
			// give emitter coefficients 0.75 and 0.125.
			Assert.Equal(new object[] { 3f, double.NaN, double.NaN }, Column(nodes, "AdjustGroupDemandResultsCollection_AdjustedDemand"));
			Assert.Equal(new object[] { double.NaN, 0.75f, 0.125f }, Column(nodes, "AdjustGroupDemandResultsCollection_AdjustedEmitterCoefficient"));

			DataTable statuses = this.Table(recordType, "AdjustGroupStatusResultsCollection");
			// Status 300 with original 0 and adjusted 1 maps to InitialClosed and CalibOpen;
			// status 301 with 2 and 0 maps to InitialOpen and CalibClosed.
			Assert.Equal(new object[] { SolnOriginalStatus.InitialClosed, SolnOriginalStatus.InitialOpen }, Column(statuses, "SolnOriginalStatus"));
			Assert.Equal(new object[] { SolnAdjustedStatus.CalibOpen, SolnAdjustedStatus.CalibClosed }, Column(statuses, "SolnAdjustedStatus"));
		}

		[Fact]
		public void SnapshotsWalkObservationsOfUnequalSizes()
		{
			this.OpenRun();
			string recordType = "CallibSnapshotSolutionResults";
			DataTable flows = this.Table(recordType, "SnapshotFlowCollection");
			Assert.Equal(new object[] { 5, 5, 5, 6 }, Column(flows, "SnapshotFlowCollection_FlowSnapshotID"));
			// Flow 400 with -10 and 13 gives 3, so the reversed sign is ignored; 401 gives 4 - 5 =
			// -1, 402 gives 0, and observation 6 gives 12 - 8 = 4.
			Assert.Equal(new object[] { 3f, -1f, 0f, 4f }, Column(flows, "SnapshotFlowCollection_FlowDifference"));

			DataTable pressures = this.Table(recordType, "SnapshotPressureCollection");
			Assert.Equal(new object[] { 500, 500, 501 }, Column(pressures, "SnapshotPressureCollection_SnapshotPressureJunctionID"));
			// Each pressure is taken relative to the last number: 112 - 100 = 12 simulated, 110 -
			// 100 = 10 observed, difference 12 - 10 = 2.
			Assert.Equal(new object[] { 12f, 7f, 8f }, Column(pressures, "SnapshotPressureCollection_SimulatedPressure"));
			Assert.Equal(new object[] { 10f, 8f, 5f }, Column(pressures, "SnapshotPressureCollection_ObservedPressure"));
			Assert.Equal(new object[] { 2f, -1f, 3f }, Column(pressures, "SnapshotPressureCollection_PressureDifference"));

			DataTable hglRmse = this.Table(recordType, "SnapshotHglRmseCollection");
			Assert.Equal(new object[] { 5, 6 }, Column(hglRmse, "SnapshotHglRmseCollection_HglRmseSnapshotID"));
			// Observation 5 has one difference of 2, so RMSE 2; observation 6 has -1 and 3, giving
			// sqrt((1 + 9) / 2) = sqrt(5).
			Assert.Equal(new object[] { 2.0, Math.Sqrt(5.0) }, Column(hglRmse, "SnapshotHglRmseCollection_HglRmse"));
			DataTable flowRmse = this.Table(recordType, "SnapshotFlowRmseCollection");
			Assert.Equal(new object[] { 5, 6 }, Column(flowRmse, "SnapshotFlowRmseCollection_FlowRmseSnapshotID"));
			// Observation 5's flow differences 3, -1 and 0 give sqrt((9 + 1 + 0) / 3); observation
			// 6's single 4 gives 4.
			Assert.Equal(new object[] { Math.Sqrt(10.0 / 3.0), 4.0 }, Column(flowRmse, "SnapshotFlowRmseCollection_FlowRmse"));
		}

		#endregion
	}
}
