/*
 * Manages result readers for calibrator runs, keyed by run ID, over output files whose paths come
 * from the data set and run ID. Open builds the output path and caches a reader only if that file
 * exists. IsActive, Close and HasResults then consult that cache. Deactivate closes the reader and
 * deletes the file. Input, report and output paths are built the same way and differ only in the
 * extension passed to GetFileName. Result record brokers are created by type name and each
 * receives this connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Library;
using Syrofen.Support.Support;
using CalibratorResultReader = Syrofen.Water.Darwin.Calibrator.ResultReader.CalibratorResultReader;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
	/// <summary>
	/// This class represents a pipe of results coming from a calibrator modeling engine.
	/// </summary>
	public sealed class CalibratorResultDataConnection : ResultDataConnectionBase
	{
		#region Members

		/// <summary>
		/// Maps run ID to its open reader. It is created lazily by Open or OutputReader, so it can
		/// be null before either runs, and Close removes entries.
		/// </summary>
		private IDictionary m_readers;

		#endregion

		#region Constructors

		public CalibratorResultDataConnection(IDomainDataSet domainDataSet, INumericalEngine numericalEngine) : base(domainDataSet, numericalEngine)
		{
		}

		#endregion
		
		#region IResultDataConnection Members

		/// <summary>
		/// Calibrator results report no time steps: an empty array for any run ID.
		/// </summary>
		public sealed override double[] TimeStepsInSeconds(int calibratorRunID)
		{
			return new double[0];
		}
		
		public sealed override void Close(int calibratorRunID)
		{
			// OutputReader returns null for a run with no cached reader, so closing a run that was
			// never opened does nothing.
			if (OutputReader(calibratorRunID) != null)
			{
				CalibratorResultReader calibratorResultReader = (CalibratorResultReader) m_readers[calibratorRunID];
				calibratorResultReader.Close();
				m_readers.Remove(calibratorRunID);
			}
		}
		
		public sealed override void Open(int calibratorRunID)
		{
			if (IsActive(calibratorRunID))
			{
				throw new Exception("This connection is already active! Use IsActive to check before calling Open.");
			}

			// Open the results from a file
			string outputFileName = OutputFileName(DomainDataSet, calibratorRunID);

			// With no output file nothing is cached and no error is raised, so IsActive stays
			// false after this call.
			if (File.Exists(outputFileName))
			{
				CalibratorResultReader calibratorResultReader = new CalibratorResultReader(outputFileName);

				if (m_readers == null)
				{
					m_readers = new Hashtable();
				}

				m_readers[calibratorRunID] = calibratorResultReader;
			}
		}

		public sealed override void Deactivate(int calibratorRunID)
		{
			// Close runs first so the reader releases the file before it is deleted; any exception
			// from either step is caught and ignored.
			try
			{
				Close(calibratorRunID);

				string outputFileName = OutputFileName(DomainDataSet, calibratorRunID);

				if (File.Exists(outputFileName))
				{
					File.Delete(outputFileName);
				}
			}
			catch (Exception)
			{
			}
		}

		public sealed override bool HasResults(int calibratorRunID)
		{
			// A cached reader counts as results without checking the file; otherwise the answer is
			// whether the output file exists.
			if (m_readers != null && m_readers.Contains(calibratorRunID))
			{
				return true;
			}

			string outputFileName = OutputFileName(DomainDataSet, calibratorRunID);

			return File.Exists(outputFileName);
		}

		public sealed override bool IsActive(int calibratorRunID)
		{
			return OutputReader(calibratorRunID) != null;
		}

		public sealed override string[] ResultPathAndFileNamesFor(string databasePathAndFileName)
		{
			HmIDCollection connectionIDs = ResultConnectionIDs();
			string[] results = new string[0];

			for (int i = 0; i < connectionIDs.Count; i++)
			{
				int connectionID = connectionIDs[i];
				// Passing true asks for a wildcard name, which Directory.GetFiles then matches
				// inside that file's directory.
				string fileName = GetFileName(databasePathAndFileName, GetConnectionType(DomainDataSet), DomainDataSet.Id, connectionID, "xpt", true);
				string[] fileNames = Directory.GetFiles(Path.GetDirectoryName(fileName), Path.GetFileName(fileName));
				results = ArrayLibrary.Combine(results, fileNames);
			}

			return results;
		}

		#endregion
		
		#region Reader Methods

		/// <summary>
		/// The Hashtable indexer yields null for a missing key, so null here means the run is not
		/// open.
		/// </summary>
		internal CalibratorResultReader OutputReader(int calibratorRunID)
		{
			if (m_readers == null)
			{
				m_readers = new Hashtable();
			}

			return (CalibratorResultReader) m_readers[calibratorRunID];
		}

		#endregion

		#region Connection File Name Accessor Methods

		public static string InputFileName(IDomainDataSet domainDataSet, int calibratorRunID)
		{
			// The path is built from the project file name, connection type, data set Id and run
			// ID, with the "cal" extension.
			return CalibratorResultDataConnection.GetFileName(GetProjectFileName(domainDataSet), GetConnectionType(domainDataSet), domainDataSet.Id, calibratorRunID, "cal", false);
		}

		public static string ReportFileName(IDomainDataSet domainDataSet, int calibratorRunID)
		{
			return CalibratorResultDataConnection.GetFileName(GetProjectFileName(domainDataSet), GetConnectionType(domainDataSet), domainDataSet.Id, calibratorRunID, "rpc", false);
		}

		private static string OutputFileName(IDomainDataSet domainDataSet, int calibratorRunID, bool withWildCard)
		{
			return CalibratorResultDataConnection.GetFileName(GetProjectFileName(domainDataSet), GetConnectionType(domainDataSet), domainDataSet.Id, calibratorRunID, "xpt", withWildCard);
		}

		public static string OutputFileName(IDomainDataSet domainDataSet, int calibratorRunID)
		{
			return CalibratorResultDataConnection.GetFileName(GetProjectFileName(domainDataSet), GetConnectionType(domainDataSet), domainDataSet.Id, calibratorRunID, "xpt", false);
		}

		private static string GetDatabasePathWithNoExtension(string databasePathAndFileName, ConnectionType connType)
		{
			// if this is a project based connection then strip off the extension.
			if (connType == ConnectionType.AccessDb)
			{
				return ConnectionPropertyHelper.GetFileNameWithNoDatabaseExtension(databasePathAndFileName, ConnectionType.AccessDb);
			}

			return databasePathAndFileName;
		}

		#endregion
		
		#region Protected Overrides

		protected sealed override IResultRecordDataBroker NewResultRecordDataBroker(string resultRecordTypeName)
		{
			// Names are matched exactly and case-sensitively; any other name throws.
			if (resultRecordTypeName.Equals("CalibAdjusmentGroupSolutionResults"))
			{
				return new CalibratorAdjustmentGroupSolutionResultsDataBroker(this);
			}
			else if (resultRecordTypeName.Equals("CalibOptimizedRunResults"))
			{
				return new CalibratorOptimizedRunResultsDataBroker(this);
			}
			else if (resultRecordTypeName.Equals("CallibSnapshotSolutionResults"))
			{
				return new CalibratorSnapshotSolutionResultsDataBroker(this);
			}
			else
			{
				throw new Exception("CalibratorResultDataConnection: Unknown ResultRecordDataBroker");
			}
		}

		protected sealed override IResultRecordDataBroker NewStandardResultRecordDataBroker()
		{
			return new CalibratorStandardResultRecordDataBroker(this);
		}

		#endregion
	}
}
