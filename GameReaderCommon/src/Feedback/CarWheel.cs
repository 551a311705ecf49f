namespace GameReaderCommon.Feedback
{
    /// <summary>
    /// Index of a wheel in the per-wheel arrays of FeedbackData.
    /// </summary>
    public enum CarWheel
    {
        FrontLeft = FeedbackData.FRONT_LEFT_WHEEL,
        FrontRight = FeedbackData.FRONT_RIGHT_WHEEL,
        RearLeft = FeedbackData.REAR_LEFT_WHEEL,
        RearRight = FeedbackData.REAR_RIGHT_WHEEL
    }
}
