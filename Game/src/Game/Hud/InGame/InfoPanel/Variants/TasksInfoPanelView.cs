using Game.Tasks;
using FMODUnity;
using TMPro;
using Game.Level;
using Utils;
using DG.Tweening;
using Game.FocusViews;
using Game.Tasks.Visuals;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants;

/// <summary>
/// Shows the current task, plays a one-shot completion effect and offers skip-task or skip-tutorial
/// actions.
/// </summary>
public class TasksInfoPanelView : InfoPanelView
{
    [Header("Ui Elements")]
    [SerializeField]
    private GameObject taskIcon;
    [SerializeField] private TextMeshProUGUI taskDescription;
    [SerializeField] private GameObject skipTaskButton;
    [SerializeField] private GameObject skipConfirmationButtons;
    [SerializeField] private StudioEventEmitter taskCompleteSound;
    [SerializeField] private ParticleSystem doneParticles;
    [SerializeField] private SubTaskPanel subTaskPanel;

    [Header("Localizations")]
    [SerializeField] private CachedLocalizedString lsSkipTutorialTitle;
    [SerializeField] private CachedLocalizedString lsSkipTutorialText;
    [SerializeField] private CachedLocalizedString lsYes;
    [SerializeField] private CachedLocalizedString lsNo;

    private TasksInfoPanelModel tasksInfoPanelModel;
    private InfoPanelWithTitlebarView titleBarView;

    private bool wasFinished;
    private bool isFinished;
    private bool recheckTaskSkippable;

    public override float DefaultWidth => 600f;

    public override float ExpandedWidth => 600f;

    protected override void Awake()
    {
        base.Awake();
        titleBarView = GetComponent<InfoPanelWithTitlebarView>();
    }

    public override void Init(InfoPanelModel model)
    {
        base.Init(model);
        
        tasksInfoPanelModel = model as TasksInfoPanelModel;
        // Reset so the completion effect can fire again when the view is reused for another task.
        wasFinished = false;
        taskDescription.text = tasksInfoPanelModel.ShownTask.Description;
        taskIcon.SetActive(false);

        subTaskPanel.Task = tasksInfoPanelModel.ShownTask;
        subTaskPanel.gameObject.SetActive(true);
        
        // With no active chapter yet, skippability is unknown, so the button stays hidden until
        // OnUiUpdate sees a chapter.
        if (Deps.StoryController.ActiveChapter == null)
        {
            recheckTaskSkippable = true;
            skipTaskButton.SetActive(false);
        }
        else
        {
            skipTaskButton.SetActive(tasksInfoPanelModel.ShownTask.SkipAble);
        }
        
        skipConfirmationButtons.SetActive(false);
    }

#region event handling

    protected override void OnUiUpdate()
    {
        base.OnUiUpdate();

        if (tasksInfoPanelModel == null)
        {
            return;
        }

        // Runs once: the flag is cleared after the first frame with an active chapter.
        if (recheckTaskSkippable && Deps.StoryController.ActiveChapter != null)
        {
            skipTaskButton.SetActive(tasksInfoPanelModel.ShownTask.SkipAble);
            recheckTaskSkippable = false;
        }

        isFinished = tasksInfoPanelModel.ShownTask.Fulfilled;
        // Edge detection: sound, shake and particles fire only on the frame the task first turns
        // fulfilled, not every frame.
        if (isFinished && !wasFinished)
        {
            taskCompleteSound.Play();
            taskIcon.SetActive(true);
            taskIcon.transform.DOShakeScale(.3f, 1, 10, 90).Play();
            doneParticles.Play();
            
            // Never set back to false here, so a task that becomes unfulfilled again will not
            // replay the effect.
            wasFinished = isFinished;
        }
    }

    public override void OnPanelRemoved()
    {
        // Removing the panel goes through the same path as the skip-tutorial button, including its
        // confirmation dialog.
        SkipTutorialClicked();
    }

    public override void OwnershipFilterChanged(InfoPanelModel.PanelOwnership? ownershipFilter)
    {
        // Ignores the filter so the task panel stays visible whatever ownership filter is chosen.
        gameObject.SetActiveWithCheck(true);
    }
    
    public void SkipTaskClicked()
    {
        skipTaskButton.SetActive(false);
        skipConfirmationButtons.SetActive(true);
    }
    
    public void SkipTaskConfirmClicked()
    {
        // The task is skipped before the panel is removed, so the model still points at the task
        // during SkipTask.
        tasksInfoPanelModel.SkipTask();
        Model.RemovePanel();
    }

    public void SkipTaskCancelClicked()
    {
        skipConfirmationButtons.SetActive(false);
        skipTaskButton.SetActive(true);
    }
    
    public void SkipTutorialClicked()
    {
        // In RushHour levels there is no level tutorial dialog; the inline skip-task confirmation
        // is shown instead.
        if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
        {
            SkipTaskClicked();
            return;
        }
        ModalDialogUiController.CreateStatic()
            .WithTitle(lsSkipTutorialTitle)
            .WithText(lsSkipTutorialText)
            .WithButton(lsYes, () =>
                                {
                                    tasksInfoPanelModel.SkipLevelTutorial();
                                })
            .WithButton(lsNo)
            .Show();
    }

    public void ShowMessageLogClicked()
    {
        tasksInfoPanelModel.ShowMessagesLog();
    }

    #endregion
}
