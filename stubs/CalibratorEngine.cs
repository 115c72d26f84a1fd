// Stand-in for the native calibration engine (Syrofen.Water.Darwin.Calibrator.Engine). It runs no
// optimisation: it writes the input file's solutions unchanged to the output file and one line to
// the report, so that the domain layer can run and read a calibration.
using System;
using System.IO;

namespace Syrofen.Water.Darwin.Calibrator.Engine
{
	public interface IDarwinCalibratorEngineProgressCallbacks
	{
		void ProgressMessage(string message);
	}

	public interface IDarwinCalibratorEngine
	{
		/// <summary>
		/// The callbacks may be null.
		/// </summary>
		void Execute(IDarwinCalibratorEngineProgressCallbacks progressCallbacks, string inputFileName, string reportFileName, string outputFileName);
	}

	public class StandInCalibratorEngine : IDarwinCalibratorEngine
	{
		public void Execute(IDarwinCalibratorEngineProgressCallbacks progressCallbacks, string inputFileName, string reportFileName, string outputFileName)
		{
			File.Copy(inputFileName, outputFileName, true);
			string message = "Stand-in engine, no optimisation: the solutions of " + inputFileName + " were written unchanged to " + outputFileName;
			File.WriteAllText(reportFileName, message + Environment.NewLine);
			if (null != progressCallbacks)
			{
				progressCallbacks.ProgressMessage(message);
			}
		}
	}
}
