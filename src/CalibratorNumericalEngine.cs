using System;
using Syrofen.Support.Support;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Water.Darwin.Calibrator.Engine;
using Syrofen.LicensingFacade;

namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
	/// <summary>
	/// Adds progress reporting, license setup and run start/finish events to the base engine
	/// contract.
	/// </summary>
	public interface ICalibratorNumericalEngine : INumericalEngine
	{
		/// <summary>
		/// Processing call back method for various results.
		/// </summary>
		IDarwinCalibratorEngineProgressCallbacks ProgressCallback { set; }

		/// <summary>
		/// Set the license for Darwin Calibrator
		/// </summary>
		/// <param name="license"></param>
		void SetCalibratorLicensingInfo(License license);

		/// <summary>
		/// Set the license for Darwin Water Analyzer (H2ONet)
		/// </summary>
		/// <param name="license"></param>
		void SetWaterLicensingInfo(License license);

		/// <summary>
		/// Event handler for EngineSimulationStarted
		/// </summary>
		event EventHandler EngineSimulationStarted;

		/// <summary>
		/// Event handler for EngineSimulationFinished
		/// </summary>
		event EventHandler EngineSimulationFinished;
	}

	/// <summary>
	/// The support class that calls into the low level engine handle various
	/// tasks relevant to the engine.
	/// </summary>
	public class CalibratorNumericalEngine : NumericalEngineBase, ICalibratorNumericalEngine
	{
		/// <summary>
		/// This may remain null if no callback is set, and it is passed to the engine unchanged.
		/// </summary>
		IDarwinCalibratorEngineProgressCallbacks m_progressCallbacks = null;

		License m_calibratorLicense = null;
		License m_waterLicense = null;
		
		public CalibratorNumericalEngine(IDomainDataSet domainDataSet,string numericalEngineTypeName)
			: base(domainDataSet, numericalEngineTypeName)
		{
		}

		#region ICalibratorNumericalEngine Members

		public IDarwinCalibratorEngineProgressCallbacks ProgressCallback
		{
			set { this.m_progressCallbacks = value; }
		}

		public void SetCalibratorLicensingInfo(License license)
		{
			this.m_calibratorLicense = license;
		}


		public void SetWaterLicensingInfo(License license)
		{
			this.m_waterLicense = license;
		}

		#endregion

		/// <summary>
		/// Results for this engine are read through calibrator-specific brokers over the
		/// calibration output.
		/// </summary>
		protected override IResultDataConnection NewResultDataConnection()
		{
			return new CalibratorResultDataConnection(this.DomainDataSet, this);
		}

		/// <summary>
		/// The handler is tested for null so that raising the event with no subscribers does
		/// nothing.
		/// </summary>
		private void OnEngineSimulationStarted()
		{
			if (null != this.EngineSimulationStarted)
			{
				this.EngineSimulationStarted(this, EventArgs.Empty);
			}
		}

		private void OnEngineSimulationFinished()
		{
			if (null != this.EngineSimulationFinished)
			{
				this.EngineSimulationFinished(this, EventArgs.Empty);
			}
		}
		public event EventHandler EngineSimulationStarted;
		public event EventHandler EngineSimulationFinished;

		/// <summary>
		/// Runs the calibration of the run's input file into its report and output files.
		/// </summary>
		public override void Run(int calibratorRunID)
		{
			this.RunBasicCalibration(new StandInCalibratorEngine(), CalibratorResultDataConnection.InputFileName(this.DomainDataSet, calibratorRunID),
				CalibratorResultDataConnection.ReportFileName(this.DomainDataSet, calibratorRunID), CalibratorResultDataConnection.OutputFileName(this.DomainDataSet, calibratorRunID));
		}

		/// <summary>
		/// The start and finish events bracket the engine call. If Execute throws, the finish event
		/// is not raised.
		/// </summary>
		private void RunBasicCalibration(IDarwinCalibratorEngine calibratorEngine, string inputFileName, string reportFileName, string outputFileName)
		{
			this.OnEngineSimulationStarted();
			calibratorEngine.Execute(this.m_progressCallbacks, inputFileName, reportFileName, outputFileName);
			this.OnEngineSimulationFinished();
		}
	}
}
