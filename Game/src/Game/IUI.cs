/*
 * Gives access to shared in-game UI parts through read-only properties. These are the scroll text,
 * hover panel, modal dialog, UI hider, the in-game root RectTransform, three SavedIndicator
 * instances for import, failed import and export, and the bottom bar, configuration, context,
 * info, menu and fullscreen panel controllers.
 */
using Game.Hud;
using Game.Hud.InGame.PanelControllers;
using Game.Board;
using UnityEngine;

namespace Game
{
  public interface IUI
  {
    ScrollText ScrollText { get;  }
    HoverPanel HoverPanel { get; }
    ModalDialogUiController ModalDialog { get; }
    UiHider UiHider { get; }
    RectTransform InGameUI { get; }
    SavedIndicator ImportedIndicator { get;  }
    SavedIndicator ImportFailedIndicator { get;  }
    SavedIndicator ExportedIndicator { get; }
    IBottomBarController BottomBarController { get;  }
    Hud.InGame.IConfigurationPanelController ConfigurationPanelController { get; }
    IContextPanelController ContextPanelController { get; }
    IInfoPanelsController InfoPanelsController { get; }
    IMenuButtonsController MenuButtonsController { get; }
    IFullscreenPanelController FullscreenPanelController { get; }
  }
}
