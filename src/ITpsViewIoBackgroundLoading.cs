namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// A control whose slow loading TpsViewIO runs on a thread-pool thread.
    /// </summary>
    public interface ITpsViewIoBackgroundLoading
    {
        void BackgroundLoad();
    }
}
