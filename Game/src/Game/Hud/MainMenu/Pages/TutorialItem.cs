using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.MainMenu.Pages
{
    /// <summary>
    /// Marks an entry of the tutorial list; navigation selects it through its Selectable.
    /// </summary>
    public class TutorialItem : MonoBehaviour
    {
        public Selectable Selectable => GetComponent<Selectable>();
    }
}
