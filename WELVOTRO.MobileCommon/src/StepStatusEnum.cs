namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Values of PathwayStep.StepStatus; 2 (ongoing) and 3 (done) are used as plain numbers.
    /// </summary>
    public static class StepStatusEnum
    {
        public const int NotStarted = 1;
    }
}
