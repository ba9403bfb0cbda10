// Stand-in for Unity's ad service (no ads here): every placement is ready and every ad ends at once,
// finished unless a test sets another result.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId) => true;

        /// <summary>The result that Show reports; only a test sets another.</summary>
        public static ShowResult Result { get; set; } = ShowResult.Finished;

        /// <summary>Reports Result to the callback at once.</summary>
        public static void Show(string placementId, ShowOptions options) => options?.resultCallback?.Invoke(Result);
    }
}
