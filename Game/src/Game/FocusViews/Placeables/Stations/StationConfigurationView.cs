/*
 * Unity view for a station's configuration panel, bound to a StationConfigurationPlaceable through
 * SetPlaceable. In game it shows the name, colour picker, automation toggles and office warnings.
 * In the editor it swaps in name editing, weight fields and editor toggles instead. Every edit is
 * passed to the placeable, and the view then reads values back from it, so the fields always show
 * what the station stored. It listens to colour and research events only while enabled.
 */
using System;
using System.Collections;
using Cinemachine;
using Game.Context;
using Game.Contract;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Game.Hud;

namespace Game.FocusViews.Placeables.Stations
{
    public class StationConfigurationView : MovableBoardPlaceable
    {
        /// <summary>
        /// Fields under this header are shown only in editor mode, except stationNameLabel, which
        /// is also recoloured in UpdateColors.
        /// </summary>
        [Header("In Editor")] [SerializeField] private TextMeshProUGUI stationNameLabel = default!;
        [SerializeField] private GameObject weightsTitle = default!;
        [SerializeField] private GameObject weightsHolder = default!;
        [SerializeField] private TMP_InputField freightValue = default!;
        [SerializeField] private TMP_InputField icValue = default!;
        [SerializeField] private TMP_InputField regValue = default!;
        [SerializeField] private TMP_InputField comValue = default!;

        [SerializeField, Space] private GameObject editNameSection = default!;
        [SerializeField] private TMP_InputField nameField = default!;
        [SerializeField] private CanvasGroup duplicateNamePopupGroup = default!;
        [SerializeField] private GameObject duplicateNamePopup = default!;

        [SerializeField] private GameObject editorToggles = default!;
        [SerializeField] private CustomCheckbox mayBeInitialToggle = default!;

        [Header("In Game")] [SerializeField] private TextMeshProUGUI stationName = default!;
        [SerializeField] private Image dashedLine = default!;
        [SerializeField] private Image headerBorder = default!;
        [SerializeField] private Image background = default!;
        [SerializeField] private ToggleButton autoAccept = default!;
        public ToggleButton AutoAccept => autoAccept;
        [SerializeField] private ToggleButton autoReverse = default!;
        [SerializeField] private StationColorSelector stationColorSelector = default!;

        [SerializeField] [Header("Served contracts icons")]
        private GameObject contractIconsHolder = default!;

        public GameObject ContractIconsHolder => contractIconsHolder;
        
        [SerializeField] private GameObject conductorOfficeRequiredWarning = default!;
        [SerializeField] private GameObject dispatcherOfficeRequiredWarning = default!;
        
        /// <summary>
        /// Assigned in SetPlaceable; nearly every method here reads it, so they depend on
        /// SetPlaceable having run first.
        /// </summary>
        private StationConfigurationPlaceable? stationConfigurationPlaceable;
        
        /// <summary>
        /// Reusable duplicate-name animation; OnKill clears it so later calls see null.
        /// </summary>
        private Sequence? nameErrorSequence;

        protected override void Awake()
        {
            base.Awake();
            
            // Shows the popup and flashes the name field in the critical colour while the popup
            // fades in over 0.5 s. It then holds for 3 s, fades out over 0.5 s and hides the
            // popup. Auto-kill is off so OnNameChanged can restart it any number of times.
            nameErrorSequence = DOTween.Sequence()
                .PrependCallback(() => { duplicateNamePopup.SetActive(true); })
                .Join(nameField.image.DOColor(Ctx.Deps.Colors.ContentCriticalColor, 0.2f).SetEase(Ease.Flash, 2f, 0f))
                .Join(duplicateNamePopupGroup.DOFade(1f, 0.5f))
                .AppendInterval(3)
                .Append(duplicateNamePopupGroup.DOFade(0, 0.5f))
                .AppendCallback(() => { duplicateNamePopup.SetActive(false); })
                .SetAutoKill(false)
                .OnKill(() => nameErrorSequence = null);

            // Starts fully transparent and inactive so the sequence's fade-in begins from nothing.
            duplicateNamePopupGroup.alpha = 0;
            duplicateNamePopup.SetActiveWithCheck(false);
        }

        private void OnEnable()
        {
            // Subscriptions are paired with OnDisable so a disabled panel stops reacting to colour
            // and research events.
            Ctx.Deps.EventManager.StationColorChanged += UpdateColors;
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;

        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.StationColorChanged -= UpdateColors;
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        /// <summary>
        /// The bound placeable must be stored before the refresh calls below, since each one reads
        /// from it.
        /// </summary>
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            stationConfigurationPlaceable = (StationConfigurationPlaceable) placeable;
            stationName.text = stationConfigurationPlaceable.StationName;
            RefreshTogglesState();
            stationColorSelector.SetupColorOptions(stationConfigurationPlaceable.StationColorIndex, StationColorSelected);
            RefreshWarningMessages();
            UpdateColors();
            weightsTitle.SetActiveWithCheck(stationConfigurationPlaceable.InEditor);
            weightsHolder.SetActiveWithCheck(stationConfigurationPlaceable.InEditor);
            
            
            if (stationConfigurationPlaceable.InEditor)
            {
                // Weight fields are filled one frame later through the coroutine, not here.
                StartCoroutine(UpdateWeights());
            }

            // Name
            nameField.text = stationConfigurationPlaceable.LocalizedName;
            editNameSection.SetActiveWithCheck(stationConfigurationPlaceable.InEditor);
            
            stationName.gameObject.SetActiveWithCheck(!stationConfigurationPlaceable.InEditor);
            mayBeInitialToggle.SetIsOnWithoutNotify(stationConfigurationPlaceable.MayBeInitial);
            // The may-be-initial toggle is set silently, and it is visible only on rush hour maps;
            // its parent group is editor-only.
            mayBeInitialToggle.gameObject.SetActive(stationConfigurationPlaceable.IsRushHourMap);
            editorToggles.SetActiveWithCheck(stationConfigurationPlaceable.InEditor);
        }

        /// <summary>
        /// Refreshed every frame so research unlocks and outside changes to the flags show up
        /// without an event; the silent setters avoid triggering the change handlers.
        /// </summary>
        private void Update()
        {
            RefreshTogglesState();
        }

        /// <summary>
        /// The sequence has auto-kill off, so it is killed here explicitly.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            nameErrorSequence?.Kill();
        }

        private void UpdateColors()
        {
            background.color = stationConfigurationPlaceable.StationSignColor;
            // Multiplying by 1.2 scales every channel, alpha included: (0.5, 0.4, 0.3, 1) becomes
            // (0.6, 0.48, 0.36, 1.2).
            dashedLine.color = headerBorder.color = stationConfigurationPlaceable.StationSignColor * 1.2f;
            stationName.color = stationNameLabel.color = stationConfigurationPlaceable.StationTextColor;
            stationColorSelector.SelectColor(stationConfigurationPlaceable.StationColorIndex);
        }

        public void AutoAcceptContractsChanged()
        {
            stationConfigurationPlaceable.SetAutoAccept(autoAccept.IsOn);
        }

        public void AutoReverseTrainsChanged()
        {
            stationConfigurationPlaceable.SetAutoReverse(autoReverse.IsOn);
        }

        private void RefreshTogglesState()
        {
            autoAccept.Interactable = stationConfigurationPlaceable.CanSetAutoAccept;
            autoAccept.SetIsOnWithoutNotify(stationConfigurationPlaceable.IsAutoAccept);

            autoReverse.Interactable = stationConfigurationPlaceable.CanSetAutoReverse;
            autoReverse.SetIsOnWithoutNotify(stationConfigurationPlaceable.IsAutoReverse);
        }

        private void StationColorSelected(int selectedStationColorIndex)
        {
            stationConfigurationPlaceable.SetStationColor(selectedStationColorIndex);
        }

        private void RefreshWarningMessages()
        {
            // Warnings appear only in game, when the station serves that contract colour and the
            // matching office is missing. The dispatcher warning also needs a red contract type
            // researched.
            conductorOfficeRequiredWarning.SetActiveWithCheck(!stationConfigurationPlaceable.InEditor &&
                                                  stationConfigurationPlaceable.ServesGreenContracts &&
                                                  !stationConfigurationPlaceable.ConductorOfficeBuilt);
            dispatcherOfficeRequiredWarning.SetActiveWithCheck(!stationConfigurationPlaceable.InEditor  &&
                                                    stationConfigurationPlaceable.ServesRedContracts &&
                                                   stationConfigurationPlaceable.AnyRedContractsUnlocked &&
                                                   !stationConfigurationPlaceable.DispatcherOfficeBuilt);
        }


        /// <summary>
        /// Unchanged text is ignored. On a rejected name, Complete then Restart replays the error
        /// animation from its start even if it was mid-play, and the field reverts to the stored
        /// name.
        /// </summary>
        public void OnNameChanged()
        {
            if (stationConfigurationPlaceable.StationName == nameField.text) return;
            
            if (stationConfigurationPlaceable.RenameStation(nameField.text) == false)
            {
                nameErrorSequence.Complete();
                nameErrorSequence.Restart();
                nameField.text = stationConfigurationPlaceable.LocalizedName;
            }
        }

        /// <summary>
        /// A failed parse leaves value at 0, so non-numeric input sets the weight to 0; the field
        /// is then rewritten with the stored weight. The other weight handlers follow the same
        /// pattern for their train types.
        /// </summary>
        public void OnFreightValueChanged()
        {
            Int32.TryParse(freightValue.text, out var value);
            stationConfigurationPlaceable.OnWeightChanged(TrainType.FREIGHT, value);
            StartCoroutine(UpdateWeights());
            freightValue.text = stationConfigurationPlaceable.GetWeight(TrainType.FREIGHT).ToString();
        }

        public void OnIcValueChanged()
        {
            Int32.TryParse(icValue.text, out var value);
            stationConfigurationPlaceable.OnWeightChanged(TrainType.IC, value);
            StartCoroutine(UpdateWeights());
            icValue.text = stationConfigurationPlaceable.GetWeight(TrainType.IC).ToString();
        }

        public void OnRegValueChanged()
        {
            Int32.TryParse(regValue.text, out var value);
            stationConfigurationPlaceable.OnWeightChanged(TrainType.REG, value);
            StartCoroutine(UpdateWeights());
            regValue.text = stationConfigurationPlaceable.GetWeight(TrainType.REG).ToString();
        }

        public void OnComValueChanged()
        {
            Int32.TryParse(comValue.text, out var value);
            stationConfigurationPlaceable.OnWeightChanged(TrainType.COMMUTER, value);
            StartCoroutine(UpdateWeights());
            comValue.text = stationConfigurationPlaceable.GetWeight(TrainType.COMMUTER).ToString();
        }

        public void OnMayBeInitialChanged()
        {
            stationConfigurationPlaceable.OnMayBeInitialChanged(mayBeInitialToggle.IsOn);
        }

        /// <summary>
        /// Waits until the end of the frame, then rewrites only the fields whose train type exists
        /// in the station's weights, and finally refreshes the office warnings.
        /// </summary>
        private IEnumerator UpdateWeights()
        {
            yield return new WaitForEndOfFrame();
            if (stationConfigurationPlaceable.ContainsWeight(TrainType.FREIGHT))
            {
                freightValue.text = stationConfigurationPlaceable.GetWeight(TrainType.FREIGHT).ToString();
            }

            if (stationConfigurationPlaceable.ContainsWeight(TrainType.REG))
            {
                regValue.text = stationConfigurationPlaceable.GetWeight(TrainType.REG).ToString();
            }

            if (stationConfigurationPlaceable.ContainsWeight(TrainType.COMMUTER))
            {
                comValue.text = stationConfigurationPlaceable.GetWeight(TrainType.COMMUTER).ToString();
            }

            if (stationConfigurationPlaceable.ContainsWeight(TrainType.IC))
            {
                icValue.text = stationConfigurationPlaceable.GetWeight(TrainType.IC).ToString();
            }
            
            RefreshWarningMessages();
            
            yield return null;
        }
        
        /// <summary>
        /// Passes research completion to the placeable so the contract icons are shown, hidden or
        /// refreshed to match.
        /// </summary>
        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            stationConfigurationPlaceable.UpdateContractIconsVisibility();
        }
    }
}
