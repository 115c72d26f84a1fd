/*
 * Names six adjusted statuses with explicit values 0 to 5, in the same order as
 * SolnOriginalStatus.
 */
namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
    public enum SolnAdjustedStatus {
        CalibOpen = 0,
        CalibClosed = 1,
        CalibActive = 2,
        CalibInactive = 3,
        CalibOn = 4,
        CalibOff = 5,
    }
}
