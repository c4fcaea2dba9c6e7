// Stand-in for the AutoUpdater.NET update service, written for this build: it contacts no update
// server and reports no update.
namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        /// <summary>Checks nothing: no request is sent and no update is reported.</summary>
        public static void Start(string appCast)
        {
        }
    }
}
