/*
 * Saves the current game under a new name or over an existing save. Show fills the name field with
 * the level's name and lists that map's saves, with OverwriteExistingSave as the pick callback.
 * While the name field is empty, it flashes and the create button is disabled. Both save paths go
 * through CreateSave, which saves only when the current level allows it and the name is not blank,
 * and then the modal hides.
 */
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using static Game.Level.StorageController;
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UIElements;

namespace Game.Hud.Modals
{
    public class SaveGameModal : AbstractModal
    {
        [SerializeField] private MapListSaves saveList;
        [SerializeField] private TMP_InputField newSaveNameField;
        [SerializeField] private Color erroneousNameColor;
        [SerializeField] private NormalButton createNewSaveButton;

        private Sequence nameErrorSequence;

        protected override void Awake()
        {
            base.Awake();

            // The sequence is built once and kept with SetAutoKill(false) so it can be restarted
            // on each empty name. OnKill nulls the field so OnDestroy's null check skips a
            // sequence that is already killed.
            nameErrorSequence = DOTween.Sequence()
                .Join(newSaveNameField.image.DOColor(erroneousNameColor, 0.2f).SetEase(Ease.Flash, 2, 0)).SetAutoKill(false)
                .OnKill(() => nameErrorSequence = null);
        }

        private void OnDestroy()
        {
            nameErrorSequence?.Kill(false);
        }

        public void Show(LevelDefinition levelToSave, IMapSettings mapStartSettings)
        {
            newSaveNameField.SetTextWithoutNotify(levelToSave.Name);

            Show();
            saveList.ShowForMap(levelToSave, mapStartSettings, false, true, OverwriteExistingSave);
        }

        public void NameFieldChanged()
        {
            // A sequence that is already playing is not restarted, so repeated empty edits do not
            // restart the flash.
            if (string.IsNullOrEmpty(newSaveNameField.text) && nameErrorSequence.IsPlaying() == false)
            {
                nameErrorSequence.Restart(true);

                createNewSaveButton.ButtonState = CustomButtonState.Disabled;
            }
            else if (createNewSaveButton.ButtonState == CustomButtonState.Disabled)
            {
                createNewSaveButton.ButtonState = CustomButtonState.Default;
            }
        }

        public void SaveAsNew()
        {
            // An empty name returns early, so the modal stays open.
            if(string.IsNullOrEmpty(newSaveNameField.text))
            {
                return;
            }

            CreateSave(newSaveNameField.text);
            Hide();
        }

        public void OverwriteExistingSave(SaveFile save)
        {
            Ctx.Deps.StorageController.DeleteSave(save);

            // The new save takes the deleted save's SaveName.
            CreateSave(save.SaveName);
            Hide();
        }

        private void CreateSave(string saveName)
        {
            if (!Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible
                   || string.IsNullOrWhiteSpace(saveName))
            {
                return;
            }

            Ctx.Deps.GameController.SaveGame(saveName, false);
        }
    }
}
