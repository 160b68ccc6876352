using System;
using System.Linq.Expressions;
using DG.Tweening;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.Level;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Schedule;
using Game.Tasks.Visuals;
using Game.Time;
using Game.Train;
using TMPro;
using Utils;

namespace Game.Hud.InGame.InfoPanel.Variants;

/// <summary>
/// Panel showing one station visit beside its timeline; it is never saved, so it does not come back
/// after a load.
/// </summary>
public class StationVisitWithTimelinePanelModel : InfoPanelModel
{
    private Placeables.Items.StationVisitIndicatorPlaceable stationVisitIndicatorPlaceable;
    public InfoPanelModel InfoPanelModel { get; private set; }
    public FocusViews.Placeables.StationVisitPlaceable VisitModel { get; private set; }

    public StationVisitWithTimelinePanelModel(FocusViews.Placeables.StationVisitPlaceable stationVisitPlaceable, StationInfoPanelModel stationInfoPanelModel, Placeables.Items.StationVisitIndicatorPlaceable stationVisitIndicatorPlaceable,
        PanelLocation panelLocation = PanelLocation.Left, PanelOwnership panelOwnership = PanelOwnership.FocusView) :
        base(panelLocation, panelOwnership)
    {
        this.stationVisitIndicatorPlaceable = stationVisitIndicatorPlaceable;
        InfoPanelModel = stationInfoPanelModel;
        // The visit placeable is forced to stay expanded while this panel holds it; nothing here
        // resets the flag.
        stationVisitPlaceable.AlwaysExpanded = true;
        VisitModel = stationVisitPlaceable;
    }

    public override Type ViewType => typeof(FocusViews.Placeables.StationVisitWithTimelineView);
    public override bool HasHint => false;
    public override bool HasSettings => false;

    public override bool CanExpand => false;

    public override string PanelIcon => "!";
    public override bool Draggable => false;
    public override PanelLocation PreferredInstantiateLocation => PanelLocation.Left;

    public override SavedInfoPanelModel GetSavedState()
    {
        // Null means this panel has no saved state and is rebuilt by its owner instead of being
        // restored.
        return null;
    }
    
    /// <summary>
    /// Highlight and ClearHighlightVisit only toggle the indicator passed in, so callers must pair
    /// them to avoid a stuck highlight.
    /// </summary>
    public void HighlightVisit()
    {
        stationVisitIndicatorPlaceable.Highlight = true;
    }
    
    public void ClearHighlightVisit()
    {
        stationVisitIndicatorPlaceable.Highlight = false;
    }

  
}
