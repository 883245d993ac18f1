/*
 * Names the scope's states; IDLE, being value zero, is what an unset ScopeState holds.
 */
namespace MCTools.Models.Scope.Enums
{
    public enum ScopeState
    {
        IDLE,
        Preparing,
        WaitingForTrigger,
        FillingEntries,
        CollectingData
    }
}
