namespace BriteNo.Digitool
{
    /// <summary>
    /// Ascending dB tables for the level faders (lut_ControlPoint): finer steps near 0 dB.
    /// </summary>
    public static class Tables
    {
        public static double[] LevelToFromMatrix = new double[] { -60, -50, -40, -30, -24, -18, -12, -9, -6, -3, 0, 3, 6, 10 };

        public static double[] MatrixLevel15 = new double[] { -60, -50, -40, -30, -24, -18, -12, -9, -6, -3, 0, 3, 6, 9, 12, 15 };
    }
}
