// The game's input actions wrapper, in the form the Input System's code generator gives for an .inputactions asset:
// the asset's JSON (the maps and actions the game names, each action's default bindings for the keyboard and gamepad
// control schemes, the two second-touch actions' for touch, each binding with its id and group; plain keys where the
// code names none), read in the constructor. Saved overrides match these ids.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace InputControl
{
    /// <summary>
    /// Implements IInputActionCollection2 by passing every collection call straight to the asset
    /// built in the constructor. One struct per action map exposes the actions cached in readonly
    /// fields, so callers write GameControls.PrimaryAction instead of looking actions up by string.
    /// </summary>
    public class InputActions : IInputActionCollection2, IDisposable
    {
        /// <summary>
        /// Each instance creates its own asset. Two InputActions objects therefore hold separate
        /// action objects, each with its own enabled state, masks and overrides.
        /// </summary>
        public InputActionAsset asset { get; }

        /// <summary>
        /// Builds the asset, then resolves every map and action once. All cached fields are
        /// readonly, so this is the only place they are set, and they point at the same objects for
        /// the life of the instance.
        /// </summary>
        public InputActions()
        {
            // A fresh asset is parsed on every construction. Its actions start disabled, so
            // nothing reports input until Enable is called on the wrapper or on a map struct.
            asset = InputActionAsset.FromJson(
                """
                {
                    "name": "InputActions",
                    "maps": [
                        {
                            "name": "GameControls", "id": "f84ca0ee-ab72-4105-a7b7-1131d1975dfb",
                            "actions": [
                                {"name": "PrimaryAction", "type": "Button", "id": "b1678dfc-f555-4fa5-8938-9b64fe03edde"},
                                {"name": "SecondaryAction", "type": "Button", "id": "e0bacb84-2ba1-4fdd-a4ca-3d0a4a862ad6"},
                                {"name": "Configure", "type": "Button", "id": "b6d68ee7-727b-4368-8c09-2ec79c6dfebb"},
                                {"name": "ConfigureAlternative", "type": "Button", "id": "059bf9c7-379e-49e8-a998-0b7acec6d5c3"},
                                {"name": "PrecisionTool", "type": "Button", "id": "edab72aa-541e-411d-a625-c3238907fa8b"},
                                {"name": "CyclePaths", "type": "Button", "id": "f87272ba-5dd8-4ccf-8ae2-29607b55e9e6"},
                                {"name": "ChangeAdvance", "type": "Button", "id": "9337dee4-05d4-47ca-8956-c0de9f24856c"},
                                {"name": "ContractsPanel", "type": "Button", "id": "10326fdd-d3d4-4942-9b5b-c05add1f82ba"},
                                {"name": "EditContract", "type": "Button", "id": "929ea3fd-20a8-4128-be3d-b4227c27dedd"},
                                {"name": "SystemUpgrades", "type": "Button", "id": "17f6e627-b549-492c-8f05-f267cadd752f"},
                                {"name": "InstallSystemUpgrade", "type": "Button", "id": "37353f5b-b512-4642-93fb-13ef60c81dd4"},
                                {"name": "PlayUpgradeTutorial", "type": "Button", "id": "77b26bb1-dd89-4d9b-8dc7-668e869db5d1"},
                                {"name": "BuildButtonShortcuts", "type": "Button", "id": "c1266460-f3e9-4b1f-bb53-798d07fa2653"},
                                {"name": "GeneralBottomBarSelectFirstUpcomingTrain", "type": "Button", "id": "9b7514d2-9e4b-4c58-bc6b-050e7ff255d1"},
                                {"name": "TrainBottomBarShowContract", "type": "Button", "id": "4a0de173-fbd5-4077-8bc1-1e71abb9952d"},
                                {"name": "TrainBottomBarShunting", "type": "Button", "id": "fa02fec0-c60d-488a-a526-b9e81d4b0718"},
                                {"name": "SecondaryInteractionPosition", "type": "Value", "id": "0b6dcaad-6b85-4007-b2dd-e985086b6a61", "expectedControlType": "Vector2"},
                                {"name": "SecondaryTouchContact", "type": "Button", "id": "153b33dd-1bca-4476-9c2d-c5ea004a426d"}
                            ],
                            "bindings": [
                                {"id": "cadebdea-da8a-4cb6-bdd0-675dc97cc38d", "path": "<Mouse>/leftButton", "groups": "Keyboard", "action": "PrimaryAction"},
                                {"id": "7238021c-e0d8-4e1d-9a00-146dd9fcc12b", "path": "<Gamepad>/buttonSouth", "groups": "Gamepad", "action": "PrimaryAction"},
                                {"id": "c0a756aa-68b6-4223-ac04-af78112ed96a", "path": "<Mouse>/rightButton", "groups": "Keyboard", "action": "SecondaryAction"},
                                {"id": "46472d2c-52a5-4f51-8946-4a319de9b52b", "path": "<Gamepad>/buttonEast", "groups": "Gamepad", "action": "SecondaryAction"},
                                {"id": "032dd070-93a8-4e04-8dc4-f0491b78666d", "path": "<Mouse>/middleButton", "groups": "Keyboard", "action": "Configure"},
                                {"id": "cb9b22ac-9179-4757-93cb-183c6cbfd766", "path": "<Gamepad>/buttonNorth", "groups": "Gamepad", "action": "Configure"},
                                {"id": "c13c66af-5959-4093-9191-90edd4781568", "path": "<Keyboard>/c", "groups": "Keyboard", "action": "ConfigureAlternative"},
                                {"id": "5905bb00-110f-4eef-99c0-8f7371459d9f", "path": "<Gamepad>/rightStickPress", "groups": "Gamepad", "action": "ConfigureAlternative"},
                                {"id": "cff83224-6aa6-495b-980a-5fd7535c75eb", "path": "<Keyboard>/leftAlt", "groups": "Keyboard", "action": "PrecisionTool"},
                                {"id": "eb717f0a-8749-406d-9b69-9490716fc16e", "path": "<Gamepad>/leftTrigger", "groups": "Gamepad", "action": "PrecisionTool"},
                                {"id": "491c854d-f229-4afe-955e-f9fe449fff0d", "path": "<Keyboard>/tab", "groups": "Keyboard", "action": "CyclePaths"},
                                {"id": "c88b2828-4c99-437d-9da4-58ab0bf6c194", "path": "<Gamepad>/rightShoulder", "groups": "Gamepad", "action": "CyclePaths"},
                                {"id": "a14e8569-018c-481d-b400-fdae8ab34348", "path": "<Keyboard>/v", "groups": "Keyboard", "action": "ChangeAdvance"},
                                {"id": "9c7aee0f-68f0-4dfe-ae25-7226720c3727", "path": "<Gamepad>/leftShoulder", "groups": "Gamepad", "action": "ChangeAdvance"},
                                {"id": "94ae83e4-eebe-46e4-b88d-49aaf96fb6bd", "path": "<Keyboard>/k", "groups": "Keyboard", "action": "ContractsPanel"},
                                {"id": "4ea40044-91c9-48fc-8a95-3db181adeb2a", "path": "<Gamepad>/dpad/left", "groups": "Gamepad", "action": "ContractsPanel"},
                                {"id": "062d5440-f533-46d7-8e37-0fa0243e81c7", "path": "<Keyboard>/e", "groups": "Keyboard", "action": "EditContract"},
                                {"id": "2acb811b-3b3d-4a40-ac9c-5cd05b538c8b", "path": "<Gamepad>/buttonWest", "groups": "Gamepad", "action": "EditContract"},
                                {"id": "1703f1e8-be59-48d4-8de3-f8409d0fd51d", "path": "<Keyboard>/u", "groups": "Keyboard", "action": "SystemUpgrades"},
                                {"id": "359bb67f-d7f1-43b2-afcb-211f1cdb4b45", "path": "<Gamepad>/dpad/right", "groups": "Gamepad", "action": "SystemUpgrades"},
                                {"id": "b4e6614b-cfc8-4cf2-8936-c6df8454a0bb", "path": "<Keyboard>/i", "groups": "Keyboard", "action": "InstallSystemUpgrade"},
                                {"id": "65495692-b2ee-4720-988f-028a6f3ed0ea", "path": "<Gamepad>/buttonWest", "groups": "Gamepad", "action": "InstallSystemUpgrade"},
                                {"id": "229bcfbf-023f-486f-9baa-c60d9bcef4c7", "path": "<Keyboard>/p", "groups": "Keyboard", "action": "PlayUpgradeTutorial"},
                                {"id": "44b01f6a-4a55-4b1b-97cb-1f379837a9c4", "path": "<Gamepad>/buttonNorth", "groups": "Gamepad", "action": "PlayUpgradeTutorial"},
                                {"id": "9085706b-4288-4b25-8e30-cce48a967a32", "path": "<Keyboard>/1", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "fb92990c-07c1-4e07-b2de-3bfde19c6149", "path": "<Keyboard>/2", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "33240d7c-db8a-4528-a1e7-5258eb01bee4", "path": "<Keyboard>/3", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "69f94b62-b6e8-4d77-a18d-5a2511bc0fb2", "path": "<Keyboard>/4", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "52a393fe-4497-4e7f-aeae-79dc66eb034f", "path": "<Keyboard>/5", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "79fdfa23-dd37-4d4e-9283-65ba111824db", "path": "<Keyboard>/6", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "928311ad-99fa-4091-b3bb-ed76754ea436", "path": "<Keyboard>/7", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "6b496112-d43a-42a7-bada-c31f78a6a46a", "path": "<Keyboard>/8", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "719a56cf-d0dd-48a2-9e21-d6a19b48dd83", "path": "<Keyboard>/9", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "e587b25f-8e4a-4ade-8437-1cd57861a0ab", "path": "<Keyboard>/0", "groups": "Keyboard", "action": "BuildButtonShortcuts"},
                                {"id": "b49327b1-688b-41d3-a597-155d6ec2f096", "path": "<Keyboard>/n", "groups": "Keyboard", "action": "GeneralBottomBarSelectFirstUpcomingTrain"},
                                {"id": "5b47950d-6b38-467b-ad3f-84b4ffa459bb", "path": "<Gamepad>/dpad/up", "groups": "Gamepad", "action": "GeneralBottomBarSelectFirstUpcomingTrain"},
                                {"id": "3c7b7b92-38d5-4468-9b0f-1cfb9da7f7d2", "path": "<Keyboard>/j", "groups": "Keyboard", "action": "TrainBottomBarShowContract"},
                                {"id": "022e4f3e-2db6-44c1-8431-7c630f29c230", "path": "<Gamepad>/dpad/left", "groups": "Gamepad", "action": "TrainBottomBarShowContract"},
                                {"id": "2d1751d8-53cd-4cc1-95e8-47d5df885727", "path": "<Keyboard>/h", "groups": "Keyboard", "action": "TrainBottomBarShunting"},
                                {"id": "a326aa95-a1ca-4168-a834-adfcea1b7dfc", "path": "<Gamepad>/dpad/down", "groups": "Gamepad", "action": "TrainBottomBarShunting"},
                                {"id": "543edcd6-ca7b-4f62-b45c-b1cb7831f577", "path": "<Touchscreen>/touch1/position", "groups": "Touch", "action": "SecondaryInteractionPosition"},
                                {"id": "5e6723be-daf0-4b2f-829a-3e759cacd610", "path": "<Touchscreen>/touch1/press", "groups": "Touch", "action": "SecondaryTouchContact"}
                            ]
                        },
                        {
                            "name": "Modifiers", "id": "d19eaa9a-3c3d-44a7-90e3-47996e54497b",
                            "actions": [
                                {"name": "ActionModifier", "type": "Button", "id": "f00030dc-c5f9-4458-9811-f4ccb8b216c6"},
                                {"name": "PerpetualCircuitModifier", "type": "Button", "id": "e77f2e66-5936-4b8c-83eb-ac7ff9fab3d5"}
                            ],
                            "bindings": [
                                {"id": "fa86e41e-1ec2-4c3e-b69e-6cb4b57a6887", "path": "<Keyboard>/leftShift", "groups": "Keyboard", "action": "ActionModifier"},
                                {"id": "9079bd0b-f602-4c58-b591-de9bbaec8765", "path": "<Keyboard>/leftCtrl", "groups": "Keyboard", "action": "PerpetualCircuitModifier"},
                                {"id": "99aa1923-543c-463a-a389-03ff86b4acd0", "path": "<Gamepad>/leftStickPress", "groups": "Gamepad", "action": "PerpetualCircuitModifier"}
                            ]
                        },
                        {
                            "name": "ConstructionControls", "id": "6f059fa5-84bc-48bb-96b7-51f0db52d66f",
                            "actions": [
                                {"name": "Build", "type": "Button", "id": "a189fff1-d95e-4b61-89dc-be4dd34aa5c7"},
                                {"name": "BuildingBottomBarBulldozeTool", "type": "Button", "id": "2ef5626f-b398-4acc-83fe-f38cb4f1fdd0"},
                                {"name": "ConstructionActionWheelToggle", "type": "Button", "id": "6671e8c3-e5ca-4ee1-a2df-e46d39f678c8"},
                                {"name": "ConstructionBulldoze", "type": "Button", "id": "c2f24b2d-b75e-4161-b14b-5d9fd8a3527c"},
                                {"name": "ConstructionBulldozeSection", "type": "Button", "id": "bb186ad0-5f3f-4221-bcef-1d6f7f213a9d"},
                                {"name": "ConstructionRotate", "type": "Button", "id": "32047482-696d-4b7e-833e-e6b75a8fdcd2"},
                                {"name": "ConstructionUpgradeSpeed", "type": "Button", "id": "21b30e55-6593-406a-8d6e-48495d5b4642"},
                                {"name": "ConstructionDowngradeSpeed", "type": "Button", "id": "81c38374-7f6d-40b5-8bd4-a49d4f5dad8b"}
                            ],
                            "bindings": [
                                {"id": "1263ba02-7ab9-4875-8b93-3970aba8f122", "path": "<Mouse>/leftButton", "groups": "Keyboard", "action": "Build"},
                                {"id": "5c48dce6-adc2-4478-84a9-1f2869e34743", "path": "<Gamepad>/buttonSouth", "groups": "Gamepad", "action": "Build"},
                                {"id": "2a91dd2f-edc8-4f9f-816a-f3ff4b976830", "path": "<Keyboard>/b", "groups": "Keyboard", "action": "BuildingBottomBarBulldozeTool"},
                                {"id": "24710cfb-f495-4160-afd0-21dd6ecf53b8", "path": "<Gamepad>/dpad/down", "groups": "Gamepad", "action": "BuildingBottomBarBulldozeTool"},
                                {"id": "53d5843e-6c7f-4db3-92de-9bc6f3904697", "path": "<Keyboard>/q", "groups": "Keyboard", "action": "ConstructionActionWheelToggle"},
                                {"id": "618fc69e-73b3-4229-84c0-336f88fb1823", "path": "<Gamepad>/leftShoulder", "groups": "Gamepad", "action": "ConstructionActionWheelToggle"},
                                {"id": "137ded8d-47ac-4017-8312-fbfb0085617c", "path": "<Mouse>/rightButton", "groups": "Keyboard", "action": "ConstructionBulldoze"},
                                {"id": "d83ad174-58b4-4305-bb46-5134172dbd53", "path": "<Gamepad>/buttonEast", "groups": "Gamepad", "action": "ConstructionBulldoze"},
                                {"id": "4c1fadd1-2632-4fa4-9748-4426bff5fd58", "path": "<Keyboard>/x", "groups": "Keyboard", "action": "ConstructionBulldozeSection"},
                                {"id": "f742e33a-4876-48cc-8565-cc187cd8e53d", "path": "<Gamepad>/buttonWest", "groups": "Gamepad", "action": "ConstructionBulldozeSection"},
                                {"id": "b08ab29e-ea03-4371-b711-a8a0ca21dd69", "path": "<Keyboard>/r", "groups": "Keyboard", "action": "ConstructionRotate"},
                                {"id": "1bb74605-ca6c-418f-a657-423e27b695de", "path": "<Gamepad>/buttonNorth", "groups": "Gamepad", "action": "ConstructionRotate"},
                                {"id": "c24e0865-de13-4007-8528-1c3782d8fce2", "path": "<Keyboard>/equals", "groups": "Keyboard", "action": "ConstructionUpgradeSpeed"},
                                {"id": "df4ff852-e564-40bb-ad6d-bba23d9e34d0", "path": "<Gamepad>/dpad/up", "groups": "Gamepad", "action": "ConstructionUpgradeSpeed"},
                                {"id": "ed64c45e-9965-445d-9e75-a4b3436bdd6c", "path": "<Keyboard>/minus", "groups": "Keyboard", "action": "ConstructionDowngradeSpeed"},
                                {"id": "3f914c2e-3ed8-4012-a245-e9028644ff81", "path": "<Gamepad>/dpad/down", "groups": "Gamepad", "action": "ConstructionDowngradeSpeed"}
                            ]
                        },
                        {
                            "name": "TimeControls", "id": "f2a0de2e-1252-47f5-8546-6a19116cc3b2",
                            "actions": [
                                {"name": "TimeZeroToggle", "type": "Button", "id": "44e9160a-7786-4ed6-97fd-f259a914cc87"},
                                {"name": "TimeNormal", "type": "Button", "id": "8e499e5a-daf3-4b2d-8576-ce8eb5ad77cc"},
                                {"name": "Time5", "type": "Button", "id": "a93b6f62-ce30-4a92-9be3-f3e1c79fbd2f"},
                                {"name": "Time15", "type": "Button", "id": "6a8fa0ab-d2d7-4845-9eb2-14bb9c3aedf1"},
                                {"name": "Time25", "type": "Button", "id": "99fceb28-20de-4585-9e21-fea049ebb54f"},
                                {"name": "CycleTimeSpeedForwards", "type": "Button", "id": "21fbf760-7491-4cce-9871-b66435c229b9"},
                                {"name": "CycleTimeSpeedBackwards", "type": "Button", "id": "5f4656af-baf2-4a24-9568-bef5217dc50f"}
                            ],
                            "bindings": [
                                {"id": "ff1a45a8-0b20-4fe4-b58c-be6b3e5f23bf", "path": "<Keyboard>/space", "groups": "Keyboard", "action": "TimeZeroToggle"},
                                {"id": "3cafaebe-ad59-423a-887d-14678859135f", "path": "<Gamepad>/start", "groups": "Gamepad", "action": "TimeZeroToggle"},
                                {"id": "0ae2c0fa-5261-4fc4-950b-82f290a70c5d", "path": "<Keyboard>/1", "groups": "Keyboard", "action": "TimeNormal"},
                                {"id": "ba19634c-a748-4f36-8270-9c0eaf567ad9", "path": "<Gamepad>/dpad/down", "groups": "Gamepad", "action": "TimeNormal"},
                                {"id": "11c3eead-7956-4461-b90c-22e5a25b6218", "path": "<Keyboard>/2", "groups": "Keyboard", "action": "Time5"},
                                {"id": "9027fca0-dc43-4145-9826-f30bb5b83871", "path": "<Gamepad>/dpad/left", "groups": "Gamepad", "action": "Time5"},
                                {"id": "2d219e78-901e-4eac-9cfa-502a209673f1", "path": "<Keyboard>/3", "groups": "Keyboard", "action": "Time15"},
                                {"id": "1c0abbad-629d-4ca0-8741-a986ee9c30e4", "path": "<Gamepad>/dpad/up", "groups": "Gamepad", "action": "Time15"},
                                {"id": "d198a51a-596b-4822-8246-38eb60d00e0a", "path": "<Keyboard>/4", "groups": "Keyboard", "action": "Time25"},
                                {"id": "6397274a-eaad-4a39-bdd3-caa99872f1b4", "path": "<Gamepad>/dpad/right", "groups": "Gamepad", "action": "Time25"},
                                {"id": "0a114bf0-f5bf-4bbb-b850-e99a8ea8401c", "path": "<Keyboard>/period", "groups": "Keyboard", "action": "CycleTimeSpeedForwards"},
                                {"id": "ec42daaa-b559-4106-bc3a-c0c1d94bc473", "path": "<Gamepad>/rightTrigger", "groups": "Gamepad", "action": "CycleTimeSpeedForwards"},
                                {"id": "be24261a-78b6-483e-95a4-275e8cca933b", "path": "<Keyboard>/comma", "groups": "Keyboard", "action": "CycleTimeSpeedBackwards"},
                                {"id": "0129850b-07e7-4a73-8f03-8e2d9192e963", "path": "<Gamepad>/leftTrigger", "groups": "Gamepad", "action": "CycleTimeSpeedBackwards"}
                            ]
                        },
                        {
                            "name": "CameraControls", "id": "79483e8e-669f-4e3b-bbb7-74bd1531fb3b",
                            "actions": [
                                {"name": "CameraMove", "type": "Value", "id": "b45d3503-5944-4927-a3d7-4b2270b0d2f2", "expectedControlType": "Vector2"},
                                {"name": "CameraZoom", "type": "Value", "id": "c42af189-692e-47ea-bed9-ee39f1469046", "expectedControlType": "Axis"}
                            ],
                            "bindings": [
                                {"name": "WASD", "id": "1c2e6477-6b1c-4faa-b402-d49b608a8bd4", "path": "2DVector", "action": "CameraMove", "isComposite": true},
                                {"name": "up", "id": "a3441b15-4f84-41bc-a081-8e11156bfdaa", "path": "<Keyboard>/w", "groups": "Keyboard", "action": "CameraMove", "isPartOfComposite": true},
                                {"name": "down", "id": "ee5a5b82-fb85-4a7d-87b9-55098e268211", "path": "<Keyboard>/s", "groups": "Keyboard", "action": "CameraMove", "isPartOfComposite": true},
                                {"name": "left", "id": "0e268822-74d6-4348-9fc4-84cbaf0af6e3", "path": "<Keyboard>/a", "groups": "Keyboard", "action": "CameraMove", "isPartOfComposite": true},
                                {"name": "right", "id": "d2819987-8deb-4583-87e3-773ee009f7d1", "path": "<Keyboard>/d", "groups": "Keyboard", "action": "CameraMove", "isPartOfComposite": true},
                                {"id": "134bd1f1-f4df-4e50-ab4b-35d1f2236c3e", "path": "<Gamepad>/leftStick", "groups": "Gamepad", "action": "CameraMove"},
                                {"id": "8a0bc534-2755-4cfc-959b-71de2771832f", "path": "<Mouse>/scroll/y", "groups": "Keyboard", "action": "CameraZoom"},
                                {"id": "08256617-8d3e-4a57-87c0-29a20efbdb5f", "path": "<Gamepad>/rightStick/y", "groups": "Gamepad", "action": "CameraZoom"}
                            ]
                        },
                        {
                            "name": "UiControls", "id": "6e86c8f6-139f-4e24-8dda-1ab1bb65bdc5",
                            "actions": [
                                {"name": "ClosePanel", "type": "Button", "id": "e3128b99-b409-4e12-a4ac-e7dcef1b6d3e"},
                                {"name": "ResetUIScale", "type": "Button", "id": "0e4e8ea8-ca24-4167-9105-07ed80d93805"},
                                {"name": "OpenSteamPage", "type": "Button", "id": "1ec208e6-34e0-451e-96b3-6cd01a58acee"},
                                {"name": "SwitchLanguage", "type": "Button", "id": "ee4e2677-ea29-4bde-a4dc-56e30e967255"},
                                {"name": "ToggleBindingsShown", "type": "Button", "id": "375f6cd0-e91c-43c5-88d0-98674fc5314d"},
                                {"name": "HideUi", "type": "Button", "id": "90f87490-bff4-4686-bf08-4e53ca6a5fa6"},
                                {"name": "HideBottomUi", "type": "Button", "id": "e89cfbfe-fe88-4d5e-8457-756a31896419"},
                                {"name": "NextTab", "type": "Button", "id": "e477ec35-74b7-47e3-ba8a-4aa6251796bd"},
                                {"name": "PreviousTab", "type": "Button", "id": "d1f3b7df-b9c5-4683-8cc7-2b5da0281fa2"},
                                {"name": "ShowDebugPanel", "type": "Button", "id": "39fda79d-1523-45c0-a356-b17836d3e8e7"},
                                {"name": "Skip", "type": "Button", "id": "eb09056f-79f2-46f6-86e7-bf8e50d553de"}
                            ],
                            "bindings": [
                                {"id": "ba0fdbc1-419f-444a-8e0e-da5a939ef0d2", "path": "<Keyboard>/escape", "groups": "Keyboard", "action": "ClosePanel"},
                                {"id": "b44f15a0-44d0-400c-aff3-821fa4d01681", "path": "<Gamepad>/buttonEast", "groups": "Gamepad", "action": "ClosePanel"},
                                {"id": "4c59e0d3-cfcf-4dc8-9271-4ba7bbe9376d", "path": "<Keyboard>/f9", "groups": "Keyboard", "action": "ResetUIScale"},
                                {"id": "cc5e0ad1-d64d-4f78-9f9a-47cb3c03146f", "path": "<Gamepad>/rightStickPress", "groups": "Gamepad", "action": "ResetUIScale"},
                                {"id": "e87abf92-a5e7-4d0e-b222-ce625b5eb8c0", "path": "<Keyboard>/f11", "groups": "Keyboard", "action": "OpenSteamPage"},
                                {"id": "21b82e37-edcd-4eba-a032-ec70c080f11c", "path": "<Gamepad>/select", "groups": "Gamepad", "action": "OpenSteamPage"},
                                {"id": "91cca8a3-e912-4704-923a-414a48b9028d", "path": "<Keyboard>/f10", "groups": "Keyboard", "action": "SwitchLanguage"},
                                {"id": "0caa0169-73e0-40e5-be6d-5d401d750545", "path": "<Gamepad>/leftStickPress", "groups": "Gamepad", "action": "SwitchLanguage"},
                                {"id": "e3396309-d5f3-4b27-a2b4-efd97d275335", "path": "<Keyboard>/f1", "groups": "Keyboard", "action": "ToggleBindingsShown"},
                                {"id": "3920cb4f-d6ed-4902-aa75-93c58a98ca25", "path": "<Gamepad>/select", "groups": "Gamepad", "action": "ToggleBindingsShown"},
                                {"id": "18aa310c-117f-461d-9184-299568d5bf47", "path": "<Keyboard>/f5", "groups": "Keyboard", "action": "HideUi"},
                                {"id": "f797e2ed-63ef-43d6-b82e-9c8b61dc61e7", "path": "<Gamepad>/rightStickPress", "groups": "Gamepad", "action": "HideUi"},
                                {"id": "29f64387-7e2b-4ee9-9a5c-e511e4233d51", "path": "<Keyboard>/f6", "groups": "Keyboard", "action": "HideBottomUi"},
                                {"id": "aa0742a3-0677-43c0-8e3a-eb92379572dd", "path": "<Gamepad>/leftStickPress", "groups": "Gamepad", "action": "HideBottomUi"},
                                {"id": "99f0bf08-6be3-4b98-8d53-85cfb3961eed", "path": "<Keyboard>/pageDown", "groups": "Keyboard", "action": "NextTab"},
                                {"id": "635c6aa3-125c-4c41-84f9-62ad7ccc893a", "path": "<Gamepad>/rightShoulder", "groups": "Gamepad", "action": "NextTab"},
                                {"id": "e002f7dd-7917-4956-b1b0-191c09198e84", "path": "<Keyboard>/pageUp", "groups": "Keyboard", "action": "PreviousTab"},
                                {"id": "9b231641-0386-4095-a435-c8a5b1befaa8", "path": "<Gamepad>/leftShoulder", "groups": "Gamepad", "action": "PreviousTab"},
                                {"id": "4e830198-9812-4454-b925-37a42b56c7cd", "path": "<Keyboard>/f3", "groups": "Keyboard", "action": "ShowDebugPanel"},
                                {"id": "04f638a9-8580-49ed-99ed-8f94f0114548", "path": "<Gamepad>/rightTrigger", "groups": "Gamepad", "action": "ShowDebugPanel"},
                                {"id": "5fdc5288-4cda-4618-8f8b-07e59de0e993", "path": "<Keyboard>/backspace", "groups": "Keyboard", "action": "Skip"},
                                {"id": "837433d0-993f-4b4c-9f75-a1f314600c6d", "path": "<Gamepad>/buttonWest", "groups": "Gamepad", "action": "Skip"}
                            ]
                        },
                        {
                            "name": "UIEvents", "id": "7f9a7bc8-8240-4e4b-b12d-55fcfd184cb6",
                            "actions": [
                                {"name": "Navigate", "type": "Value", "id": "d9acf88b-dc37-417e-9eaa-990f36501864", "expectedControlType": "Vector2"},
                                {"name": "Submit", "type": "Button", "id": "51ca78f4-13d7-4e25-8565-55945f566f37"},
                                {"name": "Cancel", "type": "Button", "id": "ac27648e-9bd0-404a-93af-0d4d253bcc96"},
                                {"name": "Click", "type": "Button", "id": "306cb78a-fe49-4a23-85f4-5362cb0bc7b8"},
                                {"name": "RightClick", "type": "Button", "id": "63dc7eb5-3e04-4675-83d7-f9c0f3deeabb"},
                                {"name": "Point", "type": "Value", "id": "ba83549a-72dc-4c38-811e-082cdd1d5372", "expectedControlType": "Vector2"},
                                {"name": "CurrentInteractionPosition", "type": "Value", "id": "18b388c7-aba7-4ed3-8b53-6573a40fbf22", "expectedControlType": "Vector2"}
                            ],
                            "bindings": [
                                {"name": "Arrows", "id": "f155a1a3-83b2-4a7a-b6a0-c42e7f5d3713", "path": "2DVector", "action": "Navigate", "isComposite": true},
                                {"name": "up", "id": "ea48c41b-05e5-48a1-a82c-c1026ccb0895", "path": "<Keyboard>/upArrow", "groups": "Keyboard", "action": "Navigate", "isPartOfComposite": true},
                                {"name": "down", "id": "c44ddc8a-5603-41b2-9097-552322becc86", "path": "<Keyboard>/downArrow", "groups": "Keyboard", "action": "Navigate", "isPartOfComposite": true},
                                {"name": "left", "id": "754e6de7-79bc-471a-bd18-a794f9520787", "path": "<Keyboard>/leftArrow", "groups": "Keyboard", "action": "Navigate", "isPartOfComposite": true},
                                {"name": "right", "id": "435706cf-4c20-43ba-b7b2-093e9f994464", "path": "<Keyboard>/rightArrow", "groups": "Keyboard", "action": "Navigate", "isPartOfComposite": true},
                                {"id": "f1a4465a-df1a-4efe-9f35-7393d63dd0fd", "path": "<Gamepad>/dpad", "groups": "Gamepad", "action": "Navigate"},
                                {"id": "721af5dc-bd21-471a-a50a-00d004b1ae64", "path": "<Keyboard>/enter", "groups": "Keyboard", "action": "Submit"},
                                {"id": "39c5f9b6-f4e0-41ce-81fe-5576ec02f1f5", "path": "<Gamepad>/buttonSouth", "groups": "Gamepad", "action": "Submit"},
                                {"id": "d680386a-06b8-4a1b-a2bb-df74c6536b93", "path": "<Keyboard>/escape", "groups": "Keyboard", "action": "Cancel"},
                                {"id": "1b1c5af1-591f-4599-9968-c9346e5c521c", "path": "<Gamepad>/buttonEast", "groups": "Gamepad", "action": "Cancel"},
                                {"id": "edbf5a79-bab6-4d15-89e7-e82f60a619f7", "path": "<Mouse>/leftButton", "groups": "Keyboard", "action": "Click"},
                                {"id": "23b1e90e-c9e5-4a96-84b7-ec4bc4d09f77", "path": "<VirtualMouse>/leftButton", "groups": "Gamepad", "action": "Click"},
                                {"id": "ed33ee48-c47f-40c3-8585-c70ae61989e1", "path": "<Mouse>/rightButton", "groups": "Keyboard", "action": "RightClick"},
                                {"id": "51ddb08a-7548-423e-a055-2343cd277ee9", "path": "<VirtualMouse>/rightButton", "groups": "Gamepad", "action": "RightClick"},
                                {"id": "93c1ff89-3ed3-43cd-b8ed-674a6d874074", "path": "<Mouse>/position", "groups": "Keyboard", "action": "Point"},
                                {"id": "fcb1524f-4f23-45f6-9935-a4f5c29bf1ea", "path": "<VirtualMouse>/position", "groups": "Gamepad", "action": "Point"},
                                {"id": "234e0dc0-ef9d-4d51-9792-b8c816e0634c", "path": "<Mouse>/position", "groups": "Keyboard", "action": "CurrentInteractionPosition"},
                                {"id": "33c738ba-00e5-4601-a6ed-37f5740c51ca", "path": "<VirtualMouse>/position", "groups": "Gamepad", "action": "CurrentInteractionPosition"}
                            ]
                        },
                        {
                            "name": "ScreenshotControls", "id": "f74e0e3e-cbd5-45f4-8d42-3bd64ad2d40d",
                            "actions": [
                                {"name": "TakeScreenshot", "type": "Button", "id": "3c8141a8-a707-4cea-8817-b37d12b2d32e"}
                            ],
                            "bindings": [
                                {"id": "0883680a-907c-40c9-9f59-eb22b22cb0f0", "path": "<Keyboard>/f12", "groups": "Keyboard", "action": "TakeScreenshot"},
                                {"id": "a33000c8-ae01-4265-b0ab-4a6f2f4204f4", "path": "<Gamepad>/leftTrigger", "groups": "Gamepad", "action": "TakeScreenshot"}
                            ]
                        }
                    ]
                }
                """);

            // Every lookup passes throwIfNotFound: true. If a map or action is renamed in the JSON
            // but not here, construction fails at once instead of leaving a null field that fails
            // later at first use.
            m_GameControls = asset.FindActionMap("GameControls", throwIfNotFound: true);
            // Left mouse button under the Keyboard group, south face button under Gamepad. Build
            // uses the same pair, so both actions see a press whenever both of their maps are
            // enabled.
            m_GameControls_PrimaryAction = m_GameControls.FindAction("PrimaryAction", throwIfNotFound: true);
            // Right mouse button or east face button, the same pair ConstructionBulldoze uses. The
            // east button also drives ClosePanel and Cancel on the gamepad.
            m_GameControls_SecondaryAction = m_GameControls.FindAction("SecondaryAction", throwIfNotFound: true);
            // Middle mouse button or north face button. PlayUpgradeTutorial and ConstructionRotate
            // use the north button too.
            m_GameControls_Configure = m_GameControls.FindAction("Configure", throwIfNotFound: true);
            // The C key or a right-stick press. ResetUIScale and HideUi also use the right-stick
            // press.
            m_GameControls_ConfigureAlternative = m_GameControls.FindAction("ConfigureAlternative", throwIfNotFound: true);
            // Left Alt or the left trigger. As a Button on an analog trigger, it counts as pressed
            // only once the trigger passes the press threshold, not at first movement.
            m_GameControls_PrecisionTool = m_GameControls.FindAction("PrecisionTool", throwIfNotFound: true);
            // Tab, or the right shoulder, which NextTab also uses.
            m_GameControls_CyclePaths = m_GameControls.FindAction("CyclePaths", throwIfNotFound: true);
            // V, or the left shoulder, which ConstructionActionWheelToggle and PreviousTab also
            // use.
            m_GameControls_ChangeAdvance = m_GameControls.FindAction("ChangeAdvance", throwIfNotFound: true);
            // K or d-pad left. TrainBottomBarShowContract and Time5 use the same d-pad direction.
            m_GameControls_ContractsPanel = m_GameControls.FindAction("ContractsPanel", throwIfNotFound: true);
            // E, or the west face button, which InstallSystemUpgrade, ConstructionBulldozeSection
            // and Skip also use.
            m_GameControls_EditContract = m_GameControls.FindAction("EditContract", throwIfNotFound: true);
            // U or d-pad right.
            m_GameControls_SystemUpgrades = m_GameControls.FindAction("SystemUpgrades", throwIfNotFound: true);
            m_GameControls_InstallSystemUpgrade = m_GameControls.FindAction("InstallSystemUpgrade", throwIfNotFound: true);
            // P or the north face button.
            m_GameControls_PlayUpgradeTutorial = m_GameControls.FindAction("PlayUpgradeTutorial", throwIfNotFound: true);
            // One action with ten keyboard bindings, digits 1 through 9 and then 0, and no gamepad
            // binding. A handler tells them apart by the control in its callback context, for
            // example by the control's name. Digits 1 to 4 are also the defaults of the four fixed
            // time speeds.
            m_GameControls_BuildButtonShortcuts = m_GameControls.FindAction("BuildButtonShortcuts", throwIfNotFound: true);
            // N or d-pad up.
            m_GameControls_GeneralBottomBarSelectFirstUpcomingTrain = m_GameControls.FindAction("GeneralBottomBarSelectFirstUpcomingTrain", throwIfNotFound: true);
            // J or d-pad left.
            m_GameControls_TrainBottomBarShowContract = m_GameControls.FindAction("TrainBottomBarShowContract", throwIfNotFound: true);
            // H or d-pad down.
            m_GameControls_TrainBottomBarShunting = m_GameControls.FindAction("TrainBottomBarShunting", throwIfNotFound: true);
            // A Vector2 value bound only to the position of the second touch (touch1, counting
            // from touch0) in the Touch group. Under a Keyboard or Gamepad mask it has no active
            // binding and stays at zero.
            m_GameControls_SecondaryInteractionPosition = m_GameControls.FindAction("SecondaryInteractionPosition", throwIfNotFound: true);
            // Press of that same second touch. Read together with the position above, it shows
            // whether a second finger is down and where.
            m_GameControls_SecondaryTouchContact = m_GameControls.FindAction("SecondaryTouchContact", throwIfNotFound: true);

            // Two Button actions in their own map, so they can be enabled or disabled apart from
            // the gameplay maps. Being held rather than tapped, they are read with IsPressed.
            m_Modifiers = asset.FindActionMap("Modifiers", throwIfNotFound: true);
            // Left Shift only. With no gamepad binding, it never reports pressed under a Gamepad
            // mask.
            m_Modifiers_ActionModifier = m_Modifiers.FindAction("ActionModifier", throwIfNotFound: true);
            // Left Ctrl or a left-stick press.
            m_Modifiers_PerpetualCircuitModifier = m_Modifiers.FindAction("PerpetualCircuitModifier", throwIfNotFound: true);

            // A separate map, so enabling it while GameControls is disabled keeps shared controls,
            // such as the left mouse button, from driving both Build and PrimaryAction.
            m_ConstructionControls = asset.FindActionMap("ConstructionControls", throwIfNotFound: true);
            // Left mouse button or south face button.
            m_ConstructionControls_Build = m_ConstructionControls.FindAction("Build", throwIfNotFound: true);
            // B or d-pad down.
            m_ConstructionControls_BuildingBottomBarBulldozeTool = m_ConstructionControls.FindAction("BuildingBottomBarBulldozeTool", throwIfNotFound: true);
            // Q or left shoulder.
            m_ConstructionControls_ConstructionActionWheelToggle = m_ConstructionControls.FindAction("ConstructionActionWheelToggle", throwIfNotFound: true);
            // Right mouse button or east face button.
            m_ConstructionControls_ConstructionBulldoze = m_ConstructionControls.FindAction("ConstructionBulldoze", throwIfNotFound: true);
            // X or the west face button.
            m_ConstructionControls_ConstructionBulldozeSection = m_ConstructionControls.FindAction("ConstructionBulldozeSection", throwIfNotFound: true);
            // R or the north face button.
            m_ConstructionControls_ConstructionRotate = m_ConstructionControls.FindAction("ConstructionRotate", throwIfNotFound: true);
            // The equals key or d-pad up. Keyboard paths name keys by physical position, so the
            // same physical key is used on any layout.
            m_ConstructionControls_ConstructionUpgradeSpeed = m_ConstructionControls.FindAction("ConstructionUpgradeSpeed", throwIfNotFound: true);
            // The minus key or d-pad down.
            m_ConstructionControls_ConstructionDowngradeSpeed = m_ConstructionControls.FindAction("ConstructionDowngradeSpeed", throwIfNotFound: true);

            // Time keys. Digits 1 to 4 here share their keys with BuildButtonShortcuts in
            // GameControls.
            m_TimeControls = asset.FindActionMap("TimeControls", throwIfNotFound: true);
            // Space or the gamepad Start button.
            m_TimeControls_TimeZeroToggle = m_TimeControls.FindAction("TimeZeroToggle", throwIfNotFound: true);
            // Key 1 or d-pad down.
            m_TimeControls_TimeNormal = m_TimeControls.FindAction("TimeNormal", throwIfNotFound: true);
            // Key 2 or d-pad left.
            m_TimeControls_Time5 = m_TimeControls.FindAction("Time5", throwIfNotFound: true);
            // Key 3 or d-pad up.
            m_TimeControls_Time15 = m_TimeControls.FindAction("Time15", throwIfNotFound: true);
            // Key 4 or d-pad right.
            m_TimeControls_Time25 = m_TimeControls.FindAction("Time25", throwIfNotFound: true);
            // Period or the right trigger, which ShowDebugPanel also uses.
            m_TimeControls_CycleTimeSpeedForwards = m_TimeControls.FindAction("CycleTimeSpeedForwards", throwIfNotFound: true);
            // Comma or the left trigger, which PrecisionTool and TakeScreenshot also use.
            m_TimeControls_CycleTimeSpeedBackwards = m_TimeControls.FindAction("CycleTimeSpeedBackwards", throwIfNotFound: true);

            // Camera input as continuous values, not button presses.
            m_CameraControls = asset.FindActionMap("CameraControls", throwIfNotFound: true);
            // A Vector2 value from a WASD 2DVector composite or the gamepad left stick. The
            // composite normalizes by default, so W plus D gives about (0.71, 0.71) instead of (1,
            // 1). The composite head has no group but its four parts are in Keyboard, so a
            // Keyboard mask keeps them.
            m_CameraControls_CameraMove = m_CameraControls.FindAction("CameraMove", throwIfNotFound: true);
            // An axis from the mouse wheel's vertical scroll or the right stick's vertical axis.
            // The stick stays within -1 to 1, while the wheel reports raw scroll amounts, so the
            // two ranges differ.
            m_CameraControls_CameraZoom = m_CameraControls.FindAction("CameraZoom", throwIfNotFound: true);

            // Panel and screen shortcuts, apart from the UI navigation events.
            m_UiControls = asset.FindActionMap("UiControls", throwIfNotFound: true);
            // Escape or east face button, the same pair Cancel in UIEvents uses.
            m_UiControls_ClosePanel = m_UiControls.FindAction("ClosePanel", throwIfNotFound: true);
            // F9 or a right-stick press.
            m_UiControls_ResetUIScale = m_UiControls.FindAction("ResetUIScale", throwIfNotFound: true);
            // F11 or the gamepad Select button.
            m_UiControls_OpenSteamPage = m_UiControls.FindAction("OpenSteamPage", throwIfNotFound: true);
            // F10 or a left-stick press.
            m_UiControls_SwitchLanguage = m_UiControls.FindAction("SwitchLanguage", throwIfNotFound: true);
            // F1 or Select, so on a gamepad it shares its button with OpenSteamPage.
            m_UiControls_ToggleBindingsShown = m_UiControls.FindAction("ToggleBindingsShown", throwIfNotFound: true);
            // F5 or a right-stick press.
            m_UiControls_HideUi = m_UiControls.FindAction("HideUi", throwIfNotFound: true);
            // F6 or a left-stick press.
            m_UiControls_HideBottomUi = m_UiControls.FindAction("HideBottomUi", throwIfNotFound: true);
            // Page Down or right shoulder.
            m_UiControls_NextTab = m_UiControls.FindAction("NextTab", throwIfNotFound: true);
            // Page Up or left shoulder.
            m_UiControls_PreviousTab = m_UiControls.FindAction("PreviousTab", throwIfNotFound: true);
            // F3 or right trigger.
            m_UiControls_ShowDebugPanel = m_UiControls.FindAction("ShowDebugPanel", throwIfNotFound: true);
            // Backspace or the west face button.
            m_UiControls_Skip = m_UiControls.FindAction("Skip", throwIfNotFound: true);

            // The actions a UI input module reads. Gamepad click and pointer bindings target a
            // VirtualMouse device, so they resolve only while such a device exists.
            m_UIEvents = asset.FindActionMap("UIEvents", throwIfNotFound: true);
            // A Vector2 from an arrow-key composite or the whole d-pad.
            m_UIEvents_Navigate = m_UIEvents.FindAction("Navigate", throwIfNotFound: true);
            // Enter or south face button.
            m_UIEvents_Submit = m_UIEvents.FindAction("Submit", throwIfNotFound: true);
            // Escape or east face button.
            m_UIEvents_Cancel = m_UIEvents.FindAction("Cancel", throwIfNotFound: true);
            // Left button of the real mouse under Keyboard, or of the virtual mouse under Gamepad.
            m_UIEvents_Click = m_UIEvents.FindAction("Click", throwIfNotFound: true);
            // Right button of the real or virtual mouse.
            m_UIEvents_RightClick = m_UIEvents.FindAction("RightClick", throwIfNotFound: true);
            // Pointer position in screen pixels from the real or virtual mouse.
            m_UIEvents_Point = m_UIEvents.FindAction("Point", throwIfNotFound: true);
            // Bound to the same two positions as Point but kept as its own action, so it can be
            // read or enabled independently of Point.
            m_UIEvents_CurrentInteractionPosition = m_UIEvents.FindAction("CurrentInteractionPosition", throwIfNotFound: true);

            m_ScreenshotControls = asset.FindActionMap("ScreenshotControls", throwIfNotFound: true);
            // F12 or the left trigger.
            m_ScreenshotControls_TakeScreenshot = m_ScreenshotControls.FindAction("TakeScreenshot", throwIfNotFound: true);
        }

        public void Dispose()
        {
            // Object.Destroy takes effect at the end of the frame. After that, the cached actions
            // and every map struct point into a destroyed asset and must not be used.
            UnityEngine.Object.Destroy(asset);
        }

        public InputBinding? bindingMask
        {
            // A mask set here applies to every map. For example,
            // InputBinding.MaskByGroup("Gamepad") leaves only Gamepad-group bindings active, so
            // PrimaryAction reacts to the south button but not to the left mouse button. Null
            // removes the mask.
            get => asset.bindingMask;
            set => asset.bindingMask = value;
        }

        public ReadOnlyArray<InputDevice>? devices
        {
            // Restricts binding resolution to the listed devices. Null lets every connected device
            // take part.
            get => asset.devices;
            set => asset.devices = value;
        }

        /// <summary>
        /// The JSON declares no control schemes, only group names on bindings, so this array is
        /// empty. Masks by group still work because they match the groups strings directly.
        /// </summary>
        public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

        public bool Contains(InputAction action)
        {
            // True only for action objects of this asset. A same-named action from another
            // InputActions instance returns false.
            return asset.Contains(action);
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            // Walks every action of every map in the asset.
            return asset.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Non-generic form required by IEnumerable; it returns the same enumerator.
            return GetEnumerator();
        }

        public void Enable()
        {
            // Enables every map at once, including UIEvents and ScreenshotControls. To run only
            // some maps, use the map structs instead.
            asset.Enable();
        }

        public void Disable()
        {
            // Disables every map. Actions in progress are cancelled.
            asset.Disable();
        }

        /// <summary>
        /// Every binding of every map as one sequence. A composite head and each of its parts
        /// appear as separate entries.
        /// </summary>
        public IEnumerable<InputBinding> bindings => asset.bindings;

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Accepts an action name, an id, or "Map/Action". Names are unique across the maps
            // here, so a bare name finds a single action. Returns null when nothing matches unless
            // throwIfNotFound is set.
            return asset.FindAction(actionNameOrId, throwIfNotFound);
        }

        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            // Returns the index, within the bindings of the action passed out, of the first
            // binding matching the mask. Returns -1 when none matches.
            return asset.FindBinding(bindingMask, out action);
        }

        // GameControls
        private readonly InputActionMap m_GameControls;
        /// <summary>
        /// Readonly references into the asset, set in the constructor. The struct below returns
        /// them without any lookup.
        /// </summary>
        private readonly InputAction m_GameControls_PrimaryAction;
        private readonly InputAction m_GameControls_SecondaryAction;
        private readonly InputAction m_GameControls_Configure;
        private readonly InputAction m_GameControls_ConfigureAlternative;
        private readonly InputAction m_GameControls_PrecisionTool;
        private readonly InputAction m_GameControls_CyclePaths;
        private readonly InputAction m_GameControls_ChangeAdvance;
        private readonly InputAction m_GameControls_ContractsPanel;
        private readonly InputAction m_GameControls_EditContract;
        private readonly InputAction m_GameControls_SystemUpgrades;
        private readonly InputAction m_GameControls_InstallSystemUpgrade;
        private readonly InputAction m_GameControls_PlayUpgradeTutorial;
        private readonly InputAction m_GameControls_BuildButtonShortcuts;
        private readonly InputAction m_GameControls_GeneralBottomBarSelectFirstUpcomingTrain;
        private readonly InputAction m_GameControls_TrainBottomBarShowContract;
        private readonly InputAction m_GameControls_TrainBottomBarShunting;
        private readonly InputAction m_GameControls_SecondaryInteractionPosition;
        private readonly InputAction m_GameControls_SecondaryTouchContact;

        /// <summary>
        /// A value type holding only the wrapper reference, so creating one per access allocates
        /// nothing. A default instance has a null wrapper and throws on any member.
        /// </summary>
        public struct GameControlsActions
        {
            private InputActions m_Wrapper;

            /// <summary>
            /// Every view built on the same wrapper reads the same cached actions, so any number of
            /// copies behave alike.
            /// </summary>
            public GameControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// Returns the same action object on every read, so handlers added to its events stay
            /// attached across reads.
            /// </summary>
            public InputAction @PrimaryAction => m_Wrapper.m_GameControls_PrimaryAction;
            public InputAction @SecondaryAction => m_Wrapper.m_GameControls_SecondaryAction;
            public InputAction @Configure => m_Wrapper.m_GameControls_Configure;
            public InputAction @ConfigureAlternative => m_Wrapper.m_GameControls_ConfigureAlternative;
            public InputAction @PrecisionTool => m_Wrapper.m_GameControls_PrecisionTool;
            public InputAction @CyclePaths => m_Wrapper.m_GameControls_CyclePaths;
            public InputAction @ChangeAdvance => m_Wrapper.m_GameControls_ChangeAdvance;
            public InputAction @ContractsPanel => m_Wrapper.m_GameControls_ContractsPanel;
            public InputAction @EditContract => m_Wrapper.m_GameControls_EditContract;
            public InputAction @SystemUpgrades => m_Wrapper.m_GameControls_SystemUpgrades;
            public InputAction @InstallSystemUpgrade => m_Wrapper.m_GameControls_InstallSystemUpgrade;
            public InputAction @PlayUpgradeTutorial => m_Wrapper.m_GameControls_PlayUpgradeTutorial;
            public InputAction @BuildButtonShortcuts => m_Wrapper.m_GameControls_BuildButtonShortcuts;
            public InputAction @GeneralBottomBarSelectFirstUpcomingTrain => m_Wrapper.m_GameControls_GeneralBottomBarSelectFirstUpcomingTrain;
            public InputAction @TrainBottomBarShowContract => m_Wrapper.m_GameControls_TrainBottomBarShowContract;
            public InputAction @TrainBottomBarShunting => m_Wrapper.m_GameControls_TrainBottomBarShunting;
            public InputAction @SecondaryInteractionPosition => m_Wrapper.m_GameControls_SecondaryInteractionPosition;
            public InputAction @SecondaryTouchContact => m_Wrapper.m_GameControls_SecondaryTouchContact;

            public InputActionMap Get()
            {
                // Always the same map object, the one cached in the constructor.
                return m_Wrapper.m_GameControls;
            }

            public void Enable()
            {
                // Enables only this map's actions and leaves other maps as they are.
                Get().Enable();
            }

            public void Disable()
            {
                // Disabling the map cancels any of its actions in progress. Other maps are
                // untouched.
                Get().Disable();
            }

            /// <summary>
            /// True while the map is enabled, whether it was enabled through this struct or through
            /// the whole asset.
            /// </summary>
            public bool enabled => Get().enabled;

            /// <summary>
            /// Lets the struct be passed wherever an InputActionMap is expected, with no explicit
            /// Get call.
            /// </summary>
            public static implicit operator InputActionMap(GameControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// Builds a new view on every read. It is cheap, and every view returns the same actions.
        /// </summary>
        public GameControlsActions @GameControls => new GameControlsActions(this);

        // Modifiers
        private readonly InputActionMap m_Modifiers;
        /// <summary>
        /// Cached in the constructor like the GameControls actions above.
        /// </summary>
        private readonly InputAction m_Modifiers_ActionModifier;
        private readonly InputAction m_Modifiers_PerpetualCircuitModifier;

        /// <summary>
        /// Same value-type view as GameControlsActions, limited to the two modifier actions.
        /// </summary>
        public struct ModifiersActions
        {
            private InputActions m_Wrapper;

            public ModifiersActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @ActionModifier => m_Wrapper.m_Modifiers_ActionModifier;
            public InputAction @PerpetualCircuitModifier => m_Wrapper.m_Modifiers_PerpetualCircuitModifier;

            /// <summary>
            /// Returns the Modifiers map object cached in the constructor.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_Modifiers;
            }

            /// <summary>
            /// Enabling this map alone lets modifiers be read while other maps stay off.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Reflects the map's own enabled state.
            /// </summary>
            public bool enabled => Get().enabled;

            /// <summary>
            /// Converts the view to its map, as for the other map structs.
            /// </summary>
            public static implicit operator InputActionMap(ModifiersActions set)
            {
                return set.Get();
            }
        }

        public ModifiersActions @Modifiers => new ModifiersActions(this);

        // ConstructionControls
        private readonly InputActionMap m_ConstructionControls;
        /// <summary>
        /// Set once in the constructor; the construction view below reads them directly.
        /// </summary>
        private readonly InputAction m_ConstructionControls_Build;
        private readonly InputAction m_ConstructionControls_BuildingBottomBarBulldozeTool;
        private readonly InputAction m_ConstructionControls_ConstructionActionWheelToggle;
        private readonly InputAction m_ConstructionControls_ConstructionBulldoze;
        private readonly InputAction m_ConstructionControls_ConstructionBulldozeSection;
        private readonly InputAction m_ConstructionControls_ConstructionRotate;
        private readonly InputAction m_ConstructionControls_ConstructionUpgradeSpeed;
        private readonly InputAction m_ConstructionControls_ConstructionDowngradeSpeed;

        /// <summary>
        /// View over ConstructionControls. Enabling it leaves GameControls as it was, so the caller
        /// decides whether shared controls drive both maps.
        /// </summary>
        public struct ConstructionControlsActions
        {
            private InputActions m_Wrapper;

            public ConstructionControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @Build => m_Wrapper.m_ConstructionControls_Build;
            public InputAction @BuildingBottomBarBulldozeTool => m_Wrapper.m_ConstructionControls_BuildingBottomBarBulldozeTool;
            public InputAction @ConstructionActionWheelToggle => m_Wrapper.m_ConstructionControls_ConstructionActionWheelToggle;
            public InputAction @ConstructionBulldoze => m_Wrapper.m_ConstructionControls_ConstructionBulldoze;
            public InputAction @ConstructionBulldozeSection => m_Wrapper.m_ConstructionControls_ConstructionBulldozeSection;
            public InputAction @ConstructionRotate => m_Wrapper.m_ConstructionControls_ConstructionRotate;
            public InputAction @ConstructionUpgradeSpeed => m_Wrapper.m_ConstructionControls_ConstructionUpgradeSpeed;
            public InputAction @ConstructionDowngradeSpeed => m_Wrapper.m_ConstructionControls_ConstructionDowngradeSpeed;

            /// <summary>
            /// Returns the ConstructionControls map cached in the constructor.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_ConstructionControls;
            }

            /// <summary>
            /// Enables just the construction actions.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            /// <summary>
            /// Disables just the construction actions and cancels any in progress.
            /// </summary>
            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(ConstructionControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// New view on each read over the same cached actions.
        /// </summary>
        public ConstructionControlsActions @ConstructionControls => new ConstructionControlsActions(this);

        // TimeControls
        private readonly InputActionMap m_TimeControls;
        /// <summary>
        /// Time actions cached at construction.
        /// </summary>
        private readonly InputAction m_TimeControls_TimeZeroToggle;
        private readonly InputAction m_TimeControls_TimeNormal;
        private readonly InputAction m_TimeControls_Time5;
        private readonly InputAction m_TimeControls_Time15;
        private readonly InputAction m_TimeControls_Time25;
        private readonly InputAction m_TimeControls_CycleTimeSpeedForwards;
        private readonly InputAction m_TimeControls_CycleTimeSpeedBackwards;

        /// <summary>
        /// View over TimeControls. Enabling or disabling it changes only the time keys, so digits 1
        /// to 4 can be left to BuildButtonShortcuts when this map is off.
        /// </summary>
        public struct TimeControlsActions
        {
            private InputActions m_Wrapper;

            public TimeControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @TimeZeroToggle => m_Wrapper.m_TimeControls_TimeZeroToggle;
            public InputAction @TimeNormal => m_Wrapper.m_TimeControls_TimeNormal;
            public InputAction @Time5 => m_Wrapper.m_TimeControls_Time5;
            public InputAction @Time15 => m_Wrapper.m_TimeControls_Time15;
            public InputAction @Time25 => m_Wrapper.m_TimeControls_Time25;
            public InputAction @CycleTimeSpeedForwards => m_Wrapper.m_TimeControls_CycleTimeSpeedForwards;
            public InputAction @CycleTimeSpeedBackwards => m_Wrapper.m_TimeControls_CycleTimeSpeedBackwards;

            /// <summary>
            /// Returns the TimeControls map cached in the constructor.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_TimeControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Follows the map's enabled state however it was set.
            /// </summary>
            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(TimeControlsActions set)
            {
                return set.Get();
            }
        }

        public TimeControlsActions @TimeControls => new TimeControlsActions(this);

        // CameraControls
        private readonly InputActionMap m_CameraControls;
        /// <summary>
        /// Camera actions cached at construction.
        /// </summary>
        private readonly InputAction m_CameraControls_CameraMove;
        private readonly InputAction m_CameraControls_CameraZoom;

        /// <summary>
        /// View over CameraControls. Value actions here report their current value each frame
        /// through ReadValue rather than only on press.
        /// </summary>
        public struct CameraControlsActions
        {
            private InputActions m_Wrapper;

            public CameraControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// Read with ReadValue&lt;Vector2&gt;, matching the action's expected control type.
            /// </summary>
            public InputAction @CameraMove => m_Wrapper.m_CameraControls_CameraMove;
            /// <summary>
            /// Read with ReadValue&lt;float&gt;, matching the Axis control type.
            /// </summary>
            public InputAction @CameraZoom => m_Wrapper.m_CameraControls_CameraZoom;

            /// <summary>
            /// Returns the CameraControls map cached in the constructor.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_CameraControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(CameraControlsActions set)
            {
                return set.Get();
            }
        }

        public CameraControlsActions @CameraControls => new CameraControlsActions(this);

        // UiControls
        private readonly InputActionMap m_UiControls;
        /// <summary>
        /// Shortcut actions cached at construction.
        /// </summary>
        private readonly InputAction m_UiControls_ClosePanel;
        private readonly InputAction m_UiControls_ResetUIScale;
        private readonly InputAction m_UiControls_OpenSteamPage;
        private readonly InputAction m_UiControls_SwitchLanguage;
        private readonly InputAction m_UiControls_ToggleBindingsShown;
        private readonly InputAction m_UiControls_HideUi;
        private readonly InputAction m_UiControls_HideBottomUi;
        private readonly InputAction m_UiControls_NextTab;
        private readonly InputAction m_UiControls_PreviousTab;
        private readonly InputAction m_UiControls_ShowDebugPanel;
        private readonly InputAction m_UiControls_Skip;

        /// <summary>
        /// View over UiControls. It is enabled and disabled separately from UIEvents, although
        /// ClosePanel and Cancel share their default controls.
        /// </summary>
        public struct UiControlsActions
        {
            private InputActions m_Wrapper;

            public UiControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @ClosePanel => m_Wrapper.m_UiControls_ClosePanel;
            public InputAction @ResetUIScale => m_Wrapper.m_UiControls_ResetUIScale;
            public InputAction @OpenSteamPage => m_Wrapper.m_UiControls_OpenSteamPage;
            public InputAction @SwitchLanguage => m_Wrapper.m_UiControls_SwitchLanguage;
            public InputAction @ToggleBindingsShown => m_Wrapper.m_UiControls_ToggleBindingsShown;
            public InputAction @HideUi => m_Wrapper.m_UiControls_HideUi;
            public InputAction @HideBottomUi => m_Wrapper.m_UiControls_HideBottomUi;
            public InputAction @NextTab => m_Wrapper.m_UiControls_NextTab;
            public InputAction @PreviousTab => m_Wrapper.m_UiControls_PreviousTab;
            public InputAction @ShowDebugPanel => m_Wrapper.m_UiControls_ShowDebugPanel;
            public InputAction @Skip => m_Wrapper.m_UiControls_Skip;

            /// <summary>
            /// Returns the UiControls map cached in the constructor.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_UiControls;
            }

            /// <summary>
            /// Enables only the shortcut actions of this map.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(UiControlsActions set)
            {
                return set.Get();
            }
        }

        public UiControlsActions @UiControls => new UiControlsActions(this);

        // UIEvents
        private readonly InputActionMap m_UIEvents;
        /// <summary>
        /// UI event actions cached at construction.
        /// </summary>
        private readonly InputAction m_UIEvents_Navigate;
        private readonly InputAction m_UIEvents_Submit;
        private readonly InputAction m_UIEvents_Cancel;
        private readonly InputAction m_UIEvents_Click;
        private readonly InputAction m_UIEvents_RightClick;
        private readonly InputAction m_UIEvents_Point;
        private readonly InputAction m_UIEvents_CurrentInteractionPosition;

        /// <summary>
        /// View over UIEvents, whose actions can be handed one by one to a UI input module as
        /// references.
        /// </summary>
        public struct UIEventsActions
        {
            private InputActions m_Wrapper;

            public UIEventsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// Read as a Vector2; the arrow composite and the d-pad both give x and y in -1 to 1.
            /// </summary>
            public InputAction @Navigate => m_Wrapper.m_UIEvents_Navigate;
            public InputAction @Submit => m_Wrapper.m_UIEvents_Submit;
            public InputAction @Cancel => m_Wrapper.m_UIEvents_Cancel;
            public InputAction @Click => m_Wrapper.m_UIEvents_Click;
            public InputAction @RightClick => m_Wrapper.m_UIEvents_RightClick;
            /// <summary>
            /// Gives screen-pixel coordinates while a mouse or virtual mouse is present.
            /// </summary>
            public InputAction @Point => m_Wrapper.m_UIEvents_Point;
            public InputAction @CurrentInteractionPosition => m_Wrapper.m_UIEvents_CurrentInteractionPosition;

            /// <summary>
            /// Returns the UIEvents map cached in the constructor.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_UIEvents;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(UIEventsActions set)
            {
                return set.Get();
            }
        }

        public UIEventsActions @UIEvents => new UIEventsActions(this);

        // ScreenshotControls
        private readonly InputActionMap m_ScreenshotControls;
        /// <summary>
        /// The only screenshot action, cached at construction.
        /// </summary>
        private readonly InputAction m_ScreenshotControls_TakeScreenshot;

        /// <summary>
        /// View over ScreenshotControls. Its map holds a single action, so the map can stay enabled
        /// while the others are switched.
        /// </summary>
        public struct ScreenshotControlsActions
        {
            private InputActions m_Wrapper;

            public ScreenshotControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @TakeScreenshot => m_Wrapper.m_ScreenshotControls_TakeScreenshot;

            /// <summary>
            /// Returns the ScreenshotControls map cached in the constructor.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_ScreenshotControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(ScreenshotControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// New view on each read, like the other map accessors.
        /// </summary>
        public ScreenshotControlsActions @ScreenshotControls => new ScreenshotControlsActions(this);
    }
}
