/*
 * Tracks progress values per service and which entry is currently running.
 */
using System.Collections.Generic;

namespace Asfalis.Model
{
    public class ProgressInfo
    {
        public string ServiceId { get; set; }
        public int Progress { get; set; }
    }

    public class ProgressInfoList
    {
        public List<ProgressInfo> List { get; set; }
        public int CurrentRunningIndex { get; set; }
        /// <summary>
        /// Null when List is null or the index falls outside it: with three entries, index 3 or -1
        /// gives null.
        /// </summary>
        public ProgressInfo CurrentProgressInfo
        {
            get
            {
                if (List != null &&
                    CurrentRunningIndex >= 0 &&
                    CurrentRunningIndex < List.Count)
                {
                    return List[CurrentRunningIndex];
                }
                return null;
            }
        }
    }
}
