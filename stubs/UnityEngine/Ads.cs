// Stand-in for the ads SDK (UnityEngine.Advertisements): an ad is ready unless a test sets ready
// false; showing one only reports it and then answers that it finished. Nothing is shown and no
// server is reached.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool ready = true;

        public static bool IsReady(string placementId) => ready;

        public static void Show(string placementId, ShowOptions options)
        {
            EngineLoop.Report("ad shown");
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
