// The start: does the modeling application's part for one calibrator run of a project file, and
// no more. dotnet run --project example -- <project file> <run id>
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.LicensingFacade;
using Syrofen.Support.Support;
using Syrofen.Water.Darwin.Calibrator.Engine;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain.Example
{
	/// <summary>
	/// Main creates an instance only so the engine has an object to call ProgressMessage on.
	/// </summary>
	internal class Program : IDarwinCalibratorEngineProgressCallbacks
	{
		private static void Main(string[] args)
		{
			// The project path is made absolute against the current directory; fewer than two
			// arguments throw IndexOutOfRangeException, and a non-integer run ID throws
			// FormatException.
			string projectFileName = Path.GetFullPath(args[0]);
			int runID = int.Parse(args[1]);
			// The run ID is the data set's only calibrator run, and the schema file is taken from
			// beside the executable, not from the current directory.
			DomainDataSet domainDataSet = new DomainDataSet(1, projectFileName, ConnectionType.AccessDb, new HmIDCollection { runID },
				Path.Combine(AppContext.BaseDirectory, "CalibratorResultSchema.txt"));

			CalibratorNumericalEngine engine = new CalibratorNumericalEngine(domainDataSet, "Calibrator");
			// The handlers and the callback are attached before Run, so this run's start, finish
			// and progress messages reach the console.
			engine.EngineSimulationStarted += (sender, e) => Console.WriteLine("Calibration started");
			engine.EngineSimulationFinished += (sender, e) => Console.WriteLine("Calibration finished");
			engine.ProgressCallback = new Program();
			engine.SetCalibratorLicensingInfo(new License());
			engine.SetWaterLicensingInfo(new License());
			engine.Run(runID);

			Console.WriteLine("Input file: " + CalibratorResultDataConnection.InputFileName(domainDataSet, runID));
			Console.WriteLine("Report file: " + CalibratorResultDataConnection.ReportFileName(domainDataSet, runID));
			Console.WriteLine("Output file: " + CalibratorResultDataConnection.OutputFileName(domainDataSet, runID));
			IResultDataConnection connection = engine.ResultDataConnection;
			foreach (string fileName in connection.ResultPathAndFileNamesFor(projectFileName))
			{
				Console.WriteLine("Result file of the project: " + fileName);
			}

			// Every broker read below happens between this Open and the final Close, for the same
			// run ID.
			connection.Open(runID);
			PrintFields(connection, runID, 0, "CalibOptimizedRunResults", "SolutionCollection");
			// The solution count bounds the loop: 3 prints solutions 0, 1 and 2, and 0 prints
			// none; a value that is not a boxed int throws InvalidCastException.
			int solutionCount = (int)connection.ResultRecordDataBroker("CalibOptimizedRunResults").GetValue(0, runID, "SolutionCollectionCount", 0);
			for (int solutionID = 0; solutionID < solutionCount; solutionID++)
			{
				PrintFields(connection, runID, solutionID, "CalibAdjusmentGroupSolutionResults", "AdjustGroupRoughnessResultsCollection",
					"AdjustGroupDemandResultsCollection", "AdjustGroupStatusResultsCollection", "RoughnessAdjustmentGroupValues", "DemandAdjustmentGroupValues");
				PrintFields(connection, runID, solutionID, "CallibSnapshotSolutionResults", "SnapshotFlowCollection", "SnapshotHydraulicGradeCollection",
					"SnapshotPressureCollection", "SnapshotHglRmseCollection", "SnapshotFlowRmseCollection");
			}
			IDictionary values = connection.StandardResultRecordDataBroker().GetValues(new HmIDCollection(), runID, "Pressure", 0);
			Console.WriteLine("Standard results, Pressure at time step 0: " + values.Count + " values");
			connection.Close(runID);
		}

		/// <summary>
		/// Prints each field's count, then its collection's rows, column by column.
		/// </summary>
		private static void PrintFields(IResultDataConnection connection, int runID, int solutionID, string recordTypeName, params string[] fieldTypeNames)
		{
			IResultRecordDataBroker broker = connection.ResultRecordDataBroker(recordTypeName);
			foreach (string fieldTypeName in fieldTypeNames)
			{
				// The count field is the field type name plus Count, so SnapshotFlowCollection is
				// counted by SnapshotFlowCollectionCount.
				Console.WriteLine(recordTypeName + ", solution " + solutionID + ", " + fieldTypeName + "Count: " + broker.GetValue(solutionID, runID, fieldTypeName + "Count", 0));
				// A field whose value is not a collection field list manager throws
				// InvalidCastException.
				DataTable table = ((ICollectionFieldListManager)broker.GetValue(solutionID, runID, fieldTypeName, 0)).Table;
				foreach (DataRow row in table.Rows)
				{
					string line = " ";
					foreach (DataColumn column in table.Columns)
					{
						// Values print with the invariant culture, so 2.5 stays 2.5 in any locale;
						// columns A and B holding 1 and 2.5 print as '  A=1 B=2.5'.
						line = line + " " + column.ColumnName + "=" + Convert.ToString(row[column], CultureInfo.InvariantCulture);
					}
					Console.WriteLine(line);
				}
			}
		}

		public void ProgressMessage(string message)
		{
			Console.WriteLine("Progress: " + message);
		}
	}
}
