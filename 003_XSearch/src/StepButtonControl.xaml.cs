/*
 * Declares StepState with three values: Paste, Current and Future.
 */
namespace X_Search
{
    public enum StepState
    {
        Paste,
        Current,
        Future
    }
}
