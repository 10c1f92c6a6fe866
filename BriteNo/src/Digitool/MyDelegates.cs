namespace BriteNo.Digitool
{
  public static class MyDelegates
  {
    /// <summary>
    /// One decimal place, e.g. -3.25 gives "-3.3dB" or "-3.2dB" according to .NET rounding.
    /// </summary>
    public static string dbStringDelegate(double val)
    {
      return string.Format("{0:0.0}", val) + "dB";
    }
  }
}
