/*
 * Names three operations on a demand group, each with a fixed integer value.
 */
namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
    public enum RunDemandGroupOperation
    {
        DemandGroupMultiply = 0,
        DemandGroupSet = 1,
        DemandGroupDetect = 2
    }
}
