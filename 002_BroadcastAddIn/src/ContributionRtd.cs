namespace Broadcast.AddIn
{
    /// <summary>
    /// Function name under which BCH, BCS, XLINTERVAL and BCRAND register their observables; each
    /// call's parameters tell the observables apart.
    /// </summary>
    public static class ContributionRtd
    {
        public const string ProgId = "Broadcast.AddIn.ContributionRtd";
    }
}
