/*
 * Downloads a text file and collects the trimmed lines between a '=== Begin ===' marker line and
 * an '=== End ===' marker line. Each run ends in exactly one callback: onError for a failed
 * request, onNotFound when no begin marker was seen, and onSuccess otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Utils
{
    public static class NetworkingUtils
    {
        public static IEnumerator DownloadLiveConfig(string url, System.Action<IList<string>> onSuccess, System.Action<string> onError, System.Action onNotFound)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            IList<string> result = new List<string>();
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                onError("Error loading " + url + ": " + request.error);
                yield break;
            }
            string[] lines = request.downloadHandler.text.Split('\n');
            var beginFound = false;
            foreach (var line in lines)
            {
                // Markers match anywhere inside a line, and the marker lines themselves are
                // excluded from the result.
                if (line.Contains("=== Begin ==="))
                {
                    beginFound = true;
                    continue;
                }
                if (line.Contains("=== End ==="))
                {
                    // An End marker before any Begin stops the scan with beginFound still false,
                    // so onNotFound runs.
                    break;
                }
                if (beginFound)
                {
                    // Blank lines are kept as empty strings, and Trim also removes the '\r' left
                    // by CRLF files.
                    result.Add(line.Trim());
                }
            }
            if (!beginFound)
            {
                onNotFound();
                yield break;
            }
            onSuccess(result);
        }
    }
}
