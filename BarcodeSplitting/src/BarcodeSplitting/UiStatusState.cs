namespace BarcodeSplitting
{
    /// <summary>
    /// State object handed to the queue length timer.
    /// </summary>
    internal class UiStatusState
    {
        public int Counter { get; set; }
    }
}
