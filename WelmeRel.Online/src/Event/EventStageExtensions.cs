namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Helper extensions class to assist with handling <see cref="EventStage"/> flags.
    /// </summary>
    public static class EventStageExtensions
    {
        /// <summary>
        /// Determines whether given <c>flag</c> is set.
        /// </summary>
        /// <returns><c>true</c> if flag is set, otherwise <c>false</c>.</returns>
        /// <param name="actualStage">Current stage.</param>
        /// <param name="expectedFlag">Flag to verify.</param>
        public static bool IsFlagSet(this EventStage actualStage, EventStage expectedFlag)
        {
            // Requires every bit of expectedFlag, so a combined flag only matches when all of its
            // parts are set.
            return (actualStage & expectedFlag) == expectedFlag;
        }
    }
}
