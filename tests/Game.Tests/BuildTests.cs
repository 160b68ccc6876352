// Building through the build bar, configuring a built sensor through its focus view, making a custom contract at a built
// scheduler office and queueing a shunting command, each in prague as the new-game page starts it with infinite money
// and all upgrades (story off).
using System.Linq;
using Game.Building;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class BuildTests
    {
        private readonly GameFixture game;

        public BuildTests(GameFixture game)
        {
            this.game = game;
        }

        // An office chosen on the build bar by the pointer, then the manual signal, then the office again, is built on a
        // free cell, charged, and placed with its model.
        [Fact]
        public void OfficeIsBuiltFromTheBuildBar()
        {
            game.Run(() =>
            {
                StartWithAllUpgrades();
                int exceptions = game.Exceptions.Count;
                long money = Ctx.Deps.GameControllers.Wallet.MoneyAmount;
                int offices = Ctx.Deps.PlaceableController.GetPlaceablesOfType<Building.ConductorOffice.ConductorOfficePlaceable>().Count();

                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
                // Page down (the bar's next item) as the bar opens, before it marks an item, does nothing.
                GameFixture.Frames(() => Object.FindObjectOfType<UIElements.BuildingButtonsView>() != null, 10);
                Object.FindObjectOfType<UIElements.BuildingButtonsView>().SelectNextItem();
                Choose<Building.ConductorOffice.ConductorOfficeItem>();
                Choose<Building.Signal.ManualSignalItem>();
                IBuildingItem item = Choose<Building.ConductorOffice.ConductorOfficeItem>();
                Assert.True(BuildAt(new Vector2(29, 29)).Executable);
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                GameFixture.Frames(60);

                var built = Ctx.Deps.PlaceableController.GetPlaceablesOfType<Building.ConductorOffice.ConductorOfficePlaceable>().ToList();
                Assert.Equal(offices + 1, built.Count);
                Assert.Contains(built, p => p.Office.GridPoint == new Vector2(29, 29) && p.Office.Station != null);
                Assert.Equal(money - item.BuyPrice.Value, Ctx.Deps.GameControllers.Wallet.MoneyAmount);
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Restore();
            });
        }

        // A scheduler office built from the build bar and clicked on the board: its first slot's add button (its handler)
        // opens the contract editor on a contract from the office's station; a second stop (Bubny) added from the stop's
        // insert button and the station's sign (the accept button takes two stops), 42 and 80 typed in the number and max
        // speed fields (each field's end of edit calling its handler) and the accept button pressed, the contract in the
        // slot is number 42 at 80.
        [Fact]
        public void CustomContractKeepsItsNumberAndMaxSpeed()
        {
            game.Run(() =>
            {
                StartWithAllUpgrades();
                int exceptions = game.Exceptions.Count;
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
                Choose<Building.SchedulerOffice.SchedulerOfficeItem>();
                Assert.True(BuildAt(new Vector2(29, 29)).Executable);
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                GameFixture.Frames(60);
                var office = Ctx.Deps.PlaceableController.GetPlaceablesOfType<Building.SchedulerOffice.SchedulerOfficePlaceable>().Single();
                office.GetBoardObject<Building.SchedulerOffice.BoardSchedulerOffice>().OnPrimaryAction();
                GameFixture.Frames(30);
                Object.FindObjectOfType<Building.SchedulerOffice.FocusView.SchedulerOfficeConfigurationView>().AddContractClicked(0);
                GameFixture.Frames(30);
                Assert.True(Ctx.Deps.FocusViewController.IsFocusViewActive<FocusViews.EditorContractFocusView>());
                Object.FindObjectsOfType<TrainStop>().Single(s => s.gameObject.activeInHierarchy).OnInsertClicked();
                GameFixture.Frames(10);
                Ctx.Deps.StationRepository.GetStations().Single(s => s.Name == "Bubny").StationSign.OnPrimaryAction();
                GameFixture.Frames(30);

                var editor = Object.FindObjectOfType<Hud.InGame.InfoPanel.Variants.ContractEditorView>();
                MenuTests.Get<UIElements.CustomInputField>(editor, "contractNumberInputField").InputField.text = "42";
                editor.SetContractNumber();
                var maxSpeed = MenuTests.Get<UIElements.CustomInputField>(editor, "maxSpeedInputField").InputField;
                maxSpeed.text = "80";
                editor.SetMaxSpeed();
                // The field emptied and confirmed shows the contract's speed again, which it keeps.
                maxSpeed.text = "";
                editor.SetMaxSpeed();
                Assert.Equal("80", maxSpeed.text);
                MenuTests.Get<Hud.InGame.InfoPanel.Variants.ContractDetailView>(editor, "contractDetailView").AcceptButton.OnPointerClick(null);
                GameFixture.Frames(30);
                Assert.False(Ctx.Deps.FocusViewController.IsFocusViewActive<FocusViews.EditorContractFocusView>());
                Assert.Equal(("42", 80), (office.Office.Contracts[0]?.ContractNumber, office.Office.Contracts[0]?.MaxSpeed));
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Restore();
            });
        }

        // A relay sensor built before an automatic signal is clicked on the board: its focus view opens, the signal is
        // picked on the board (and kept when the picker is clicked again and then empty board), a route chosen in the view
        // is the sensor's, and the view's clear removes it.
        [Fact]
        public void RelaySensorIsConfiguredThroughItsFocusView()
        {
            game.Run(() =>
            {
                StartWithAllUpgrades();
                int exceptions = game.Exceptions.Count;
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
                Choose<Building.Signal.AutoSignalItem>();
                Assert.True(BuildAt(new Vector2(39, 32)).Executable);
                Choose<Building.RelaySensor.RelaySensorItem>();
                Assert.True(BuildAt(new Vector2(35, 32)).Executable);
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                GameFixture.Frames(30);
                Semaphore signal = Ctx.Deps.NodeRepository.GetSemaphores().Single(s => s.Type == Semaphore.SemaphoreType.Auto);
                var sensor = Ctx.Deps.NodeRepository.GetNodes().OfType<Building.RelaySensor.RelaySensor>().Single();

                ((BoardNode)sensor.BoardNode).OnPrimaryAction();
                GameFixture.Frames(30);
                Assert.True(Ctx.Deps.FocusViewController.IsFocusViewActive<Building.RelaySensor.FocusView.RelaySensorConfigurationFocusView>());
                var view = Object.FindObjectOfType<Building.RelaySensor.FocusView.RelaySensorConfigurationView>();
                // No signal is set yet: the view starts picking one, and the board's signal is clicked.
                Assert.True(view.SignalSelector.IsSelecting());
                ((BoardNode)signal.BoardNode).OnPrimaryAction();
                GameFixture.Frames(30);
                Assert.Equal(signal, sensor.Semaphore);
                // The picker clicked again, then empty board clicked (the input controller's primary click handler): the
                // picker stops selecting and the chosen signal stays the sensor's.
                view.SignalSelector.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
                Assert.True(view.SignalSelector.IsSelecting());
                var input = Object.FindObjectOfType<InputControl.InputController>();
                input.GetType().GetMethod("OnPrimaryClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(input, new object[] { default(UnityEngine.InputSystem.InputAction.CallbackContext) });
                GameFixture.Frames(30);
                Assert.False(view.SignalSelector.IsSelecting());
                Assert.Equal(signal, sensor.Semaphore);

                var route = Object.FindObjectsOfType<Building.RelaySensor.FocusView.ConfigurableRouteView>().First();
                Connection destination = ((Building.RelaySensor.ConfigurableRoutePlaceable)route.Placeable).Connection;
                route.GetComponentInChildren<UIElements.ToggleButton>(true).IsOn = true;
                route.SelectClicked();
                Assert.Equal(destination, sensor.RelayTo);
                Assert.True(sensor.IsConfigurationValid());

                view.GetComponentInChildren<FocusViews.Common.CopyPasteButtonsView>().ResetClicked();
                Assert.Null(sensor.RelayTo);
                Ctx.Deps.FocusViewController.AttemptHideView();
                GameFixture.Frames(30);
                Assert.False(Ctx.Deps.FocusViewController.IsFocusViewActive());
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Restore();
            });
        }

        // A relay sensor built at 34:32 on the main line's track 33:32-38:32, then the bulldoze tool clicked on the building
        // bottom bar and the section 36:32-37:32 of that track bulldozed (its section action, then the board's primary action
        // at its other end): the sensor stays on the board and the refund is the section's one cell of track, not the sensor.
        [Fact]
        public void BulldozedSectionRefundsOnlyItsOwnSensors()
        {
            game.Run(() =>
            {
                StartWithAllUpgrades();
                int exceptions = game.Exceptions.Count;
                var construction = (ConstructionController)Ctx.Deps.ConstructionController;
                Railroad.Track track = Ctx.Deps.GameBoard.GetObject<Board.BoardTrack>(new Vector2(35, 32)).Track;
                long trackPrice = Ctx.Deps.BuildingItemRepository.GetItem(track).BuyPrice.Value;
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
                Choose<Building.RelaySensor.RelaySensorItem>();
                Assert.True(BuildAt(new Vector2(34, 32)).Executable);
                Object.FindObjectOfType<Hud.InGame.BottomBar.Variants.BuildingBottomBarView>().BulldozeToolClicked();
                construction.OnPointerMovedTo(new Vector3(36 * 96f, 32 * 96f, 0f));
                GameFixture.Frames(5);
                Assert.True(construction.ConstructionTool.ConstructionActions.Single(a => a.ActionType == ConstructionAction.Type.SectionBulldoze).Execute().Executable);
                long money = Ctx.Deps.GameControllers.Wallet.MoneyAmount;
                Assert.True(BuildAt(new Vector2(37, 32)).Executable);
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;

                // The sensor outside the section is still on the board and was not refunded.
                Assert.NotNull(Ctx.Deps.GameBoard.GetObject<Building.RelaySensor.BoardRelaySensor>(new Vector2(34, 32)));
                Assert.Equal(money + trackPrice, Ctx.Deps.GameControllers.Wallet.MoneyAmount);
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Restore();
            });
        }

        // An arrival sensor built on the main line is clicked on the board: its focus view starts picking a signal, Dejvice's
        // signal is clicked, then its station picker starts and Dejvice's sign is clicked; both are the sensor's.
        [Fact]
        public void ArrivalSensorIsConfiguredThroughItsFocusView()
        {
            game.Run(() =>
            {
                StartWithAllUpgrades();
                int exceptions = game.Exceptions.Count;
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
                Choose<Building.Sensor.ArrivalSensorItem>();
                Assert.True(BuildAt(new Vector2(35, 32)).Executable);
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                GameFixture.Frames(30);
                var sensor = Ctx.Deps.GameBoard.GetObject<Board.Sensor.BoardArrivalSensor>(new Vector2(35, 32));

                sensor.OnPrimaryAction();
                GameFixture.Frames(30);
                var view = Object.FindObjectOfType<FocusViews.ArrivalSensor.ArrivalSensorConfigurationView>();
                Assert.True(view.SignalSelector.IsSelecting());
                Semaphore signal = Ctx.Deps.NodeRepository.GetSemaphores().Single(s => s.GridPoint == new Vector2(31, 32));
                ((BoardNode)signal.BoardNode).OnPrimaryAction();
                GameFixture.Frames(30);
                Assert.True(view.StationSelector.IsSelecting());
                Station dejvice = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
                dejvice.StationSign.OnPrimaryAction();
                GameFixture.Frames(30);
                Assert.Equal(signal, sensor.ArrivalSensor.Semaphore);
                Assert.Equal(dejvice, sensor.ArrivalSensor.Station);
                Ctx.Deps.FocusViewController.AttemptHideView();
                GameFixture.Frames(30);
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Restore();
            });
        }

        // Dejvice's signal turned automatic, with a shunting circuit: a train standing before it gets "detach
        // the loco" from its shunting queue view, and on closing the view the loco leaves the train as a train of its own.
        // The train is stopped from its bottom bar (its stop at the platform is over, and the loco's route back to it sets
        // Dejvice's signal, which would let it go). Then the loco is sent through its own view to 46:32 on the main line (an
        // eastward automatic signal), turned back there to 44:32 (a westward automatic signal with a circuit) and given
        // "attach" to the train: it runs back and couples on, one train again, with no crash.
        [Fact]
        public void DetachLocoQueuedThroughTheShuntingQueueSplitsTheTrain()
        {
            game.Run(() =>
            {
                StartWithAllUpgrades();
                int exceptions = game.Exceptions.Count;
                var spawn = Ctx.Deps.GameControllers.TrainSpawnController;
                var time = Ctx.Deps.GameControllers.TimeController;
                var construction = (ConstructionController)Ctx.Deps.ConstructionController;
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
                foreach (Vector2 point in new[] { new Vector2(31, 32), new Vector2(46, 32), new Vector2(44, 32) })
                {
                    Choose<Building.Signal.AutoSignalItem>();
                    construction.OnPointerMovedTo(new Vector3(point.x * 96f, point.y * 96f, 0f));
                    GameFixture.Frames(5);
                    if (point.x == 44)
                    {
                        construction.ConstructionTool.ConstructionActions.Single(a => a.ActionType == ConstructionAction.Type.Rotate).Execute();
                    }
                    // Dejvice's own signal is turned automatic in place (the held item's amendment); the others are built.
                    Assert.True(point.x == 31
                        ? construction.ConstructionTool.ConstructionActions.Single(a => a.ActionType == ConstructionAction.Type.NextType).Execute().Executable
                        : BuildAt(point).Executable);
                    if (point.x != 46)
                    {
                        Choose<Building.ShuntingCircuit.ShuntingCircuitItem>();
                        Assert.True(BuildAt(point).Executable);
                    }
                }
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                Semaphore signal = Ctx.Deps.NodeRepository.GetSemaphores().Single(s => s.GridPoint == new Vector2(31, 32));
                Semaphore back = Ctx.Deps.NodeRepository.GetSemaphores().Single(s => s.GridPoint == new Vector2(44, 32));
                Assert.Equal(Semaphore.SemaphoreType.Auto, signal.Type);
                Assert.NotNull(signal.ShuntingCircuit);
                Assert.Equal(Vector2.left, back.GridDirection.AsVector);

                // The first train due at Dejvice comes onto the platform before the signal (Dejvice accepts its trains
                // itself) and stops there.
                Track platform = (Track)signal.ActingFrom;
                time.Time25();
                Assert.True(GameFixture.Frames(() => platform.Trains.Any(t => t.HeadsTowards == signal && t.CurrentSpeed < 0.01f), 3000));
                Train.Train train = platform.Trains.Single();
                time.TimeNormal();
                int vehicles = train.Vehicles.Count;

                Shunt(train, p => p is Shunting.DetachLoco.DetachLocoShuntingCommandPlaceable d && d.ShuntingCommand.DetachTowards == signal);
                Assert.Equal(vehicles - 1, train.Vehicles.Count);
                Train.Train loco = spawn.TrainsOnBoard.Single(t => t.DetachmentOf == train);
                Assert.IsType<Train.Locomotive>(loco.Vehicles.Single());
                train.BoardTrain.OnPrimaryAction();
                GameFixture.Frames(5);
                Object.FindObjectOfType<Hud.InGame.BottomBar.Variants.TrainBottomBarView>().StopTrainClicked();
                Ctx.Deps.SelectionController.DeselectAllTrains();

                Shunt(loco, p => p is Shunting.GoToSignal.GoToSignalShuntingCommandPlaceable g && g.ShuntingCommand.SignalToGoTo.GridPoint == new Vector2(46, 32));
                time.Time25();
                Assert.True(GameFixture.Frames(() => loco.HeadsTowards.GridPoint == new Vector2(46, 32) && loco.CurrentSpeed < 0.01f, 3000));
                loco.BoardTrain.OnSecondaryAction();
                Assert.True(GameFixture.Frames(() => loco.HeadsTowards == back && loco.CurrentSpeed < 0.01f && train.CurrentSpeed == 0f && train.TargetSpeed == 0f, 3000));
                Assert.Equal(signal, train.HeadsTowards);
                Shunt(loco, p => p is Shunting.AttachLoco.AttachLocoShuntingCommandPlaceable a && a.ShuntingCommand.AttachTo == train);
                time.Time25();
                GameFixture.Frames(() => loco.Disposed || time.Stopped, 3000);
                time.TimeNormal();
                Assert.False(time.Stopped, "the trains crashed");
                Assert.True(loco.Disposed);
                Assert.Equal(vehicles, train.Vehicles.Count);
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Restore();
            });
        }

        // A track built from 34:27 to 38:27, one from its middle (a switch at 36:27) to 34:29 at 45 degrees to it, and the
        // track's part east of the switch bulldozed: the switch left has no setting, and a click on it (primary and
        // secondary) throws nothing.
        [Fact]
        public void SwitchWithNoSettingIsClickedWithoutFault()
        {
            game.Run(() =>
            {
                StartWithAllUpgrades();
                int exceptions = game.Exceptions.Count;
                var construction = (ConstructionController)Ctx.Deps.ConstructionController;
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
                Choose<Building.Track.TrackItem>(item => item.TrackSpeedIdx == 0);
                foreach (Vector2[] ends in new[] { new[] { new Vector2(34, 27), new Vector2(38, 27) }, new[] { new Vector2(36, 27), new Vector2(34, 29) } })
                {
                    Assert.True(BuildAt(ends[0]).Executable);
                    Assert.True(BuildAt(ends[1]).Executable);
                    // The builder goes on from the track's free end; cancelled, the next track starts afresh.
                    Assert.True(construction.ConstructionTool.ConstructionActions.Single(a => a.ActionType == ConstructionAction.Type.Cancel).Execute().Executable);
                }
                Object.FindObjectOfType<Hud.InGame.BottomBar.Variants.BuildingBottomBarView>().BulldozeToolClicked();
                Assert.True(BuildAt(new Vector2(37, 27)).Executable);
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                GameFixture.Frames(30);

                Switch junction = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:36:27");
                Assert.True(junction.Incomplete);
                junction.BoardSwitch.OnPrimaryAction();
                junction.BoardSwitch.OnSecondaryAction();
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Restore();
            });
        }

        // Dejvice's manual signal's preview route (as hovering it shows) ends at the last connection it reaches.
        [Fact]
        public void ManualSignalPreviewEndsAtItsLastConnection()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Semaphore signal = Ctx.Deps.NodeRepository.GetSemaphores().Single(s => s.GridPoint == new Vector2(31, 32));
                Path preview = Ctx.Deps.GameControllers.ManualRoutingController.GetPreviewRoute(signal);
                Assert.True(preview.Route.OfType<Connection>().Count() > 1);
                Assert.Equal(preview.Route.OfType<Connection>().Last(), preview.Destination);
            });
        }

        // The train clicked on the board, its shunting queue view opened from the train's bottom bar, the picked command
        // offered there clicked, and the view closed (which sets the queue going).
        private static void Shunt(Train.Train train, System.Func<Shunting.IShuntingCommandPlaceable, bool> pick)
        {
            train.BoardTrain.OnPrimaryAction();
            GameFixture.Frames(5);
            Object.FindObjectOfType<Hud.InGame.BottomBar.Variants.TrainBottomBarView>().TrainShuntingClicked();
            GameFixture.Frames(30);
            Assert.True(Ctx.Deps.FocusViewController.IsFocusViewActive<FocusViews.TrainShuntingQueueFocusView>());
            Object.FindObjectsOfType<Shunting.ShuntingCommandView>().Single(v => v.GetComponent<Placeables.Items.BoardPlaceable>().Placeable is
                Shunting.IShuntingCommandPlaceable p && p.Phase == Shunting.IShuntingCommandPlaceable.EPhase.Candidate && pick(p)).OnPrimaryAction();
            GameFixture.Frames(30);
            Ctx.Deps.FocusViewController.AttemptHideView();
            Ctx.Deps.SelectionController.DeselectAllTrains();
            GameFixture.Frames(30);
        }

        private static void StartWithAllUpgrades()
        {
            Assert.True(GameFixture.Frames(() => Ctx.Deps.GameController.Loaded && !Ctx.Deps.GameController.Saving, 3000));
            Level.IMapSettings settings = new Level.MapStartSettings.MapSettingsBuilder().EnableNarratedStory(false).InfiniteMoney(true).AllUpgradesUnlocked(true).Build();
            Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.StorageController.GetLevelDefinition(Level.Storage.Main, "prague"), settings);
            Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == settings && Ctx.Deps.GameController.Loaded, 3000));
            Ctx.Deps.SceneController.ResumeCurrentlyLoadedGame();
            GameFixture.Frames(120);
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = true;
            Ctx.Deps.GameControllers.HintsController.CloseHints();
            Ctx.Deps.GameControllers.TimeController.ResumeTime();
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }

        // The other tests' level: prague as GameFixture.StartLevel starts it (story off, no other setting).
        private static void Restore()
        {
            Level.IMapSettings settings = new Level.MapStartSettings.MapSettingsBuilder().EnableNarratedStory(false).Build();
            Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.StorageController.GetLevelDefinition(Level.Storage.Main, "prague"), settings);
            Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == settings && Ctx.Deps.GameController.Loaded, 3000));
        }

        // The build bar's button for the item (the one picked, where several are shown), clicked by the pointer.
        private static IBuildingItem Choose<TItem>(System.Func<TItem, bool> pick = null) where TItem : IBuildingItem
        {
            GameFixture.Frames(10);
            UIElements.BuildButton button = Object.FindObjectsOfType<UIElements.BuildButton>().Single(b => b.BuildingItem is TItem item && b.BeShown && (pick == null || pick(item)));
            button.OnPointerClick(null);
            Assert.True(GameFixture.Frames(() => Ctx.Deps.ConstructionController.BuildingItem is TItem, 60));
            return button.BuildingItem;
        }

        // The pointer over a grid point and the board's primary action there.
        private static ConstructionAction.ExecutionResult BuildAt(Vector2 gridPoint)
        {
            var construction = (ConstructionController)Ctx.Deps.ConstructionController;
            construction.OnPointerMovedTo(new Vector3(gridPoint.x * 96f, gridPoint.y * 96f, 0f));
            ConstructionAction.ExecutionResult result = construction.ConstructionTool.PrimaryAction.Execute();
            GameFixture.Frames(30);
            return result;
        }
    }
}
