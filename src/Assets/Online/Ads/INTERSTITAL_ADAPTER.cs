    /// <summary>
    /// Holds only an empty Destroy method, so calling it does nothing.
    /// </summary>
    internal class INTERSTITAL_ADAPTER
  {
    internal void Destroy()
    {
    }
  }
