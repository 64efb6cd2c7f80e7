/*
 * Two trigger kinds: HARD is 0 and SOFT is 1.
 */
namespace MobileAppExercise
{
    public enum TriggerType
    {
        HARD,
        SOFT
    }
}
