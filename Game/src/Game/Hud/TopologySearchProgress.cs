/*
 * Replaces the texts of progressDisplays with a localized percentage from
 * TopologyRepository.TopologyConstructionProgress while a caller-supplied process runs, then
 * restores the original texts. Init starts a single coroutine and ignores calls while it runs. The
 * coroutine waits 0.5 s, snapshots the texts, and then polls every 0.1 s. OnDisable stops it early
 * and also restores the snapshot, which leaves the object ready for the next Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Controller;
using Game.Context;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud
{
    public class TopologySearchProgress : AbstractController
    {
        [SerializeField] private List<TextMeshProUGUI> progressDisplays;
        [SerializeField] private CachedLocalizedString lsTopologySearchProgress;

        private Func<bool> masterProcessInProgress;
        private Coroutine activeCoroutine;
        private List<string> progressDisplaysOriginalTexts;

        public void Init(Func<bool> masterProcessInProgress)
        {
            // A second Init during a run keeps the first callback and coroutine.
            if (activeCoroutine != null)
            {
                return;
            }

            this.masterProcessInProgress = masterProcessInProgress;
            activeCoroutine = StartCoroutine(UpdateProgress());
        }

        private void OnDisable()
        {
            if (activeCoroutine != null)
            {
                StopCoroutine(activeCoroutine);
            }

            // The snapshot is null when the object is disabled within the first 0.5 s, and then
            // there is nothing to restore.
            if (progressDisplaysOriginalTexts != null)
            {
                for (var i = 0; i < progressDisplaysOriginalTexts.Count; i++)
                {
                    progressDisplays[i].text = progressDisplaysOriginalTexts[i];
                }

                progressDisplaysOriginalTexts = null;
            }

            activeCoroutine = null;
        }
        
        private IEnumerator UpdateProgress()
        {
            // The first 0.5 s pass without changing any display.
            yield return new WaitForSeconds(.5f);
            // The texts are captured after the delay and restored when the loop ends or the object is disabled.
            progressDisplaysOriginalTexts = progressDisplays.Select(o => o.text).ToList();
            bool inProgress;
            do
            {
                yield return new WaitForSeconds(.1f);
                var progress = Ctx.Deps.TopologyRepository.TopologyConstructionProgress;
                if (progress != null)
                {
                    foreach (var progressDisplay  in progressDisplays)
                    {
                        // Done and Total are passed to StringUtils.Percent, and its result fills
                        // the localized string. All displays show the same text.
                        progressDisplay.text = lsTopologySearchProgress.GetLocalizedString(
                            StringUtils.Percent(progress.Value.Done, progress.Value.Total)
                        );
                    }
                }

                // The loop continues only while the callback returns true and progress is either
                // missing or not completed. So it ends when the process stops, even without
                // progress, or when the reported progress completes.
                inProgress = masterProcessInProgress() && (progress == null || !progress.Value.IsCompleted);
            } while (inProgress);
            for (var i = 0; i < progressDisplaysOriginalTexts.Count; i++)
            {
                progressDisplays[i].text = progressDisplaysOriginalTexts[i];
            }

            progressDisplaysOriginalTexts = null;

            // Clearing this lets a later Init start a new run.
            activeCoroutine = null;
        }
    }
}
