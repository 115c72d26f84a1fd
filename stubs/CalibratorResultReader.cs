// Replacement for the calibration engine's result reader (Syrofen.Water.Darwin.Calibrator.ResultReader).
// It parses the plain text run file format that README.md describes: one record a line, fields
// split by white space, "#" starting a comment line, each record belonging to the last record of
// the level above it. Only the members that the domain layer calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Syrofen.Water.Darwin.Calibrator.ResultReader
{
	public class CalibratorResultReader
	{
		#region Members

		private readonly CalibratorResultHeader m_header;
		private readonly SolutionExportDataBroker m_solutionExportDataBroker;

		#endregion

		/// <summary>
		/// The whole file is read here, so nothing stays open. A record that the format does not
		/// name throws FormatException.
		/// </summary>
		public CalibratorResultReader(string fileName)
		{
			List<Solution> solutions = new List<Solution>();
			Solution solution = null;
			PipeGroup pipeGroup = null;
			JunctionGroup junctionGroup = null;
			Observation flowObservation = null;
			Observation pressureObservation = null;

			string[] lines = File.ReadAllLines(fileName);
			for (int lineIdx = 0; lineIdx < lines.Length; lineIdx++)
			{
				string[] fields = lines[lineIdx].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 0 || fields[0].StartsWith("#"))
				{
					continue;
				}

				switch (fields[0])
				{
					case "solution":
						solution = new Solution(Number(fields[1]));
						solutions.Add(solution);
						break;
					case "pipegroup":
						pipeGroup = new PipeGroup(int.Parse(fields[1]), Number(fields[2]));
						solution.PipeGroups.Add(pipeGroup);
						break;
					case "pipe":
						pipeGroup.Pipes.Add(new PipeAdjustmentPipe(int.Parse(fields[1]), Number(fields[2]), Number(fields[3])));
						break;
					case "junctiongroup":
						junctionGroup = new JunctionGroup(int.Parse(fields[1]), int.Parse(fields[2]), Number(fields[3]));
						solution.JunctionGroups.Add(junctionGroup);
						break;
					case "junction":
						junctionGroup.Nodes.Add(new JunctionAdjustmentNode(int.Parse(fields[1]), Number(fields[2]), Number(fields[3])));
						break;
					case "status":
						solution.LinkStatuses.Add(new int[] { int.Parse(fields[1]), int.Parse(fields[2]), int.Parse(fields[3]), int.Parse(fields[4]) });
						break;
					case "flowobservation":
						flowObservation = new Observation(fields[1]);
						solution.FlowObservations.Add(flowObservation);
						break;
					case "flow":
						flowObservation.Points.Add(new ComparisonPoint(fields[1], Number(fields[2]), Number(fields[3]), 0));
						break;
					case "pressureobservation":
						pressureObservation = new Observation(fields[1]);
						solution.PressureObservations.Add(pressureObservation);
						break;
					case "pressure":
						pressureObservation.Points.Add(new ComparisonPoint(fields[1], Number(fields[2]), Number(fields[3]), Number(fields[4])));
						break;
					default:
						throw new FormatException(fileName + " line " + (lineIdx + 1) + ": unknown record '" + fields[0] + "'");
				}
			}

			this.m_header = new CalibratorResultHeader(solutions);
			this.m_solutionExportDataBroker = new SolutionExportDataBroker(solutions);
		}

		public CalibratorResultHeader Header
		{
			get { return this.m_header; }
		}

		public SolutionExportDataBroker SolutionExportDataBroker
		{
			get { return this.m_solutionExportDataBroker; }
		}

		/// <summary>
		/// The file was read whole when the reader was made, so there is nothing left to release.
		/// </summary>
		public void Close()
		{
		}

		private static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The counts of the output. All but the solution count are those of solution 0; the flow and
	/// pressure counts are the points summed over all observations.
	/// </summary>
	public class CalibratorResultHeader
	{
		internal CalibratorResultHeader(List<Solution> solutions)
		{
			this.SolutionCount = solutions.Count;
			if (solutions.Count > 0)
			{
				Solution first = solutions[0];
				this.PipeAdjustmentGroupCount = first.PipeGroups.Count;
				this.JunctionAdjustmentGroupCount = first.JunctionGroups.Count;
				this.LinkStatusAdjustmentCount = first.LinkStatuses.Count;
				this.FlowObservationCount = Observation.PointTotal(first.FlowObservations);
				this.PressureObservationCount = Observation.PointTotal(first.PressureObservations);
			}
		}

		public int SolutionCount { get; private set; }

		public int PipeAdjustmentGroupCount { get; private set; }

		public int JunctionAdjustmentGroupCount { get; private set; }

		public int LinkStatusAdjustmentCount { get; private set; }

		public int FlowObservationCount { get; private set; }

		public int PressureObservationCount { get; private set; }
	}

	/// <summary>
	/// Answers for one solution at a time, by the solution's position in the file and the
	/// position of the group, status, observation or point within it.
	/// </summary>
	public class SolutionExportDataBroker
	{
		private readonly List<Solution> m_solutions;

		internal SolutionExportDataBroker(List<Solution> solutions)
		{
			this.m_solutions = solutions;
		}

		public float Fitness(int solutionIdx)
		{
			return this.m_solutions[solutionIdx].Fitness;
		}

		#region Pipe Adjustment Groups

		public int PipeAdjustmentGroupID(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].PipeGroups[groupIdx].GroupID;
		}

		public float PipeAdjustmentRoughness(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].PipeGroups[groupIdx].Roughness;
		}

		public int PipeAdjustmentPipeCount(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].PipeGroups[groupIdx].Pipes.Count;
		}

		public PipeAdjustmentPipe[] PipeAdjustmentPipes(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].PipeGroups[groupIdx].Pipes.ToArray();
		}

		#endregion

		#region Junction Adjustment Groups

		public int JunctionAdjustmentGroupID(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].JunctionGroups[groupIdx].GroupID;
		}

		/// <summary>
		/// 0 junction demand, 1 emitter, 2 leakage.
		/// </summary>
		public int JunctionAdjustmentDemandType(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].JunctionGroups[groupIdx].DemandType;
		}

		public float JunctionAdjustmentDemandMultiplier(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].JunctionGroups[groupIdx].Multiplier;
		}

		public int JunctionAdjustmentJunctionCount(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].JunctionGroups[groupIdx].Nodes.Count;
		}

		public JunctionAdjustmentNode[] JunctionAdjustmentNodes(int solutionIdx, int groupIdx)
		{
			return this.m_solutions[solutionIdx].JunctionGroups[groupIdx].Nodes.ToArray();
		}

		#endregion

		#region Link Statuses

		public int LinkStatusLinkID(int solutionIdx, int statusIdx)
		{
			return this.m_solutions[solutionIdx].LinkStatuses[statusIdx][0];
		}

		public int LinkStatusType(int solutionIdx, int statusIdx)
		{
			return this.m_solutions[solutionIdx].LinkStatuses[statusIdx][1];
		}

		public int LinkStatusOriginalStatus(int solutionIdx, int statusIdx)
		{
			return this.m_solutions[solutionIdx].LinkStatuses[statusIdx][2];
		}

		public int LinkStatusCalibratedStatus(int solutionIdx, int statusIdx)
		{
			return this.m_solutions[solutionIdx].LinkStatuses[statusIdx][3];
		}

		#endregion

		#region Flow Comparisons

		public string FlowComparisonDemandSetID(int solutionIdx, int observationIdx)
		{
			return this.m_solutions[solutionIdx].FlowObservations[observationIdx].DemandSetID;
		}

		public int FlowComparisonFlowPointCount(int solutionIdx, int observationIdx)
		{
			return this.m_solutions[solutionIdx].FlowObservations[observationIdx].Points.Count;
		}

		public string FlowComparisonFlowPointLinkID(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.FlowPoint(solutionIdx, observationIdx, pointIdx).ElementID;
		}

		public float FlowComparisonFlowPointObservedFlow(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.FlowPoint(solutionIdx, observationIdx, pointIdx).Observed;
		}

		public float FlowComparisonFlowPointSimulatedFlow(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.FlowPoint(solutionIdx, observationIdx, pointIdx).Simulated;
		}

		private ComparisonPoint FlowPoint(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.m_solutions[solutionIdx].FlowObservations[observationIdx].Points[pointIdx];
		}

		#endregion

		#region Pressure Comparisons

		public string PressureComparisonDemandSetID(int solutionIdx, int observationIdx)
		{
			return this.m_solutions[solutionIdx].PressureObservations[observationIdx].DemandSetID;
		}

		public int PressureComparisonPressurePointCount(int solutionIdx, int observationIdx)
		{
			return this.m_solutions[solutionIdx].PressureObservations[observationIdx].Points.Count;
		}

		public string PressureComparisonPressurePointNodeID(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.PressurePoint(solutionIdx, observationIdx, pointIdx).ElementID;
		}

		public float PressureComparisonPressurePointObservedHGL(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.PressurePoint(solutionIdx, observationIdx, pointIdx).Observed;
		}

		public float PressureComparisonPressurePointSimulatedHGL(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.PressurePoint(solutionIdx, observationIdx, pointIdx).Simulated;
		}

		public float PressureComparisonPressurePointElevation(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.PressurePoint(solutionIdx, observationIdx, pointIdx).Elevation;
		}

		private ComparisonPoint PressurePoint(int solutionIdx, int observationIdx, int pointIdx)
		{
			return this.m_solutions[solutionIdx].PressureObservations[observationIdx].Points[pointIdx];
		}

		#endregion
	}

	public class PipeAdjustmentPipe
	{
		internal PipeAdjustmentPipe(int pipeID, float originalRoughness, float calibratedRoughness)
		{
			this.PipeID = pipeID;
			this.OriginalRoughness = originalRoughness;
			this.CalibratedRoughness = calibratedRoughness;
		}

		public int PipeID { get; private set; }

		public float OriginalRoughness { get; private set; }

		public float CalibratedRoughness { get; private set; }
	}

	public class JunctionAdjustmentNode
	{
		internal JunctionAdjustmentNode(int nodeID, float originalDemand, float calibratedDemand)
		{
			this.NodeID = nodeID;
			this.OriginalDemand = originalDemand;
			this.CalibratedDemand = calibratedDemand;
		}

		public int NodeID { get; private set; }

		public float OriginalDemand { get; private set; }

		public float CalibratedDemand { get; private set; }
	}

	#region File Records

	internal class Solution
	{
		internal readonly float Fitness;
		internal readonly List<PipeGroup> PipeGroups = new List<PipeGroup>();
		internal readonly List<JunctionGroup> JunctionGroups = new List<JunctionGroup>();
		/// <summary>
		/// Link ID, element type, original status, calibrated status.
		/// </summary>
		internal readonly List<int[]> LinkStatuses = new List<int[]>();
		internal readonly List<Observation> FlowObservations = new List<Observation>();
		internal readonly List<Observation> PressureObservations = new List<Observation>();

		internal Solution(float fitness)
		{
			this.Fitness = fitness;
		}
	}

	internal class PipeGroup
	{
		internal readonly int GroupID;
		internal readonly float Roughness;
		internal readonly List<PipeAdjustmentPipe> Pipes = new List<PipeAdjustmentPipe>();

		internal PipeGroup(int groupID, float roughness)
		{
			this.GroupID = groupID;
			this.Roughness = roughness;
		}
	}

	internal class JunctionGroup
	{
		internal readonly int GroupID;
		internal readonly int DemandType;
		internal readonly float Multiplier;
		internal readonly List<JunctionAdjustmentNode> Nodes = new List<JunctionAdjustmentNode>();

		internal JunctionGroup(int groupID, int demandType, float multiplier)
		{
			this.GroupID = groupID;
			this.DemandType = demandType;
			this.Multiplier = multiplier;
		}
	}

	internal class Observation
	{
		internal readonly string DemandSetID;
		internal readonly List<ComparisonPoint> Points = new List<ComparisonPoint>();

		internal Observation(string demandSetID)
		{
			this.DemandSetID = demandSetID;
		}

		internal static int PointTotal(List<Observation> observations)
		{
			int total = 0;
			foreach (Observation observation in observations)
			{
				total = total + observation.Points.Count;
			}
			return total;
		}
	}

	/// <summary>
	/// A flow point (link ID, observed and simulated flow) or a pressure point (node ID, observed
	/// and simulated HGL, elevation).
	/// </summary>
	internal class ComparisonPoint
	{
		internal readonly string ElementID;
		internal readonly float Observed;
		internal readonly float Simulated;
		internal readonly float Elevation;

		internal ComparisonPoint(string elementID, float observed, float simulated, float elevation)
		{
			this.ElementID = elementID;
			this.Observed = observed;
			this.Simulated = simulated;
			this.Elevation = elevation;
		}
	}

	#endregion
}
