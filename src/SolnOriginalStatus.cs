/*
 * Names six original statuses, 0 to 5; each value matches the same-numbered SolnAdjustedStatus
 * member.
 */
namespace Syrofen.Water.Darwin.Calibrator.Engine.Domain
{
    public enum SolnOriginalStatus {
        InitialOpen = 0,
        InitialClosed = 1,
        InitialActive = 2,
        InitialInactive = 3,
        InitialOn = 4,
        InitialOff = 5,
    }
}
