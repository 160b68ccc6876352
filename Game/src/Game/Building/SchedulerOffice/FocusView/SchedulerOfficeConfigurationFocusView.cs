/*
 * Configuration focus view for a scheduler office. Its only override creates the
 * scheduler-specific configuration placeable from the view's model.
 */
namespace Game.Building.SchedulerOffice.FocusView;

using Office.FocusView;

public class SchedulerOfficeConfigurationFocusView
    : OfficeConfigurationFocusView<SchedulerOffice> {
    protected override OfficeConfigurationPlaceable
        CreateConfigurationPlaceable() {
        return new SchedulerOfficeConfigurationPlaceable(Model);
    }
}
