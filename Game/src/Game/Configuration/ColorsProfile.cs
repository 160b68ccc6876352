/*
 * Holds the game's color palette as a Unity asset that can be created from the editor's Create
 * menu under Configuration/Colors. Each public Color field is saved into the asset and edited in
 * the Inspector, where the Header and Space attributes group the fields and each Tooltip shows its
 * hint. There is no logic here, only stored values.
 */
using UnityEngine;

namespace Game.Configuration
{
    /// <summary>
    /// Color profile that represents color configuration for the game in specific game version 
    /// </summary>
    [CreateAssetMenu(fileName = "Color profile", menuName = "Configuration/Colors")]
    public class ColorsProfile: ScriptableObject
    {
        /// <summary>
        /// Header only draws a label above this field in the Inspector and does not change how
        /// values are saved; renaming a field loses the value saved under its old name in existing
        /// assets.
        /// </summary>
        [Header("UI States")] 
        [Tooltip("Default color for text content. Interactable non-plane surface that can change colors")]
        public Color ContentDefault;
        [Tooltip("Default color for text content contrasted.")]
        public Color ContentDefaultContrast;
        [Tooltip("Any highlight of element. Short time highlight of important element")]
        public Color ContentHighlight;
        [Tooltip("Any highlight of toggleable element. Short time highlight of important element")]
        public Color ContentToggleHighlight;
        [Tooltip("Longer time highlight of important element")]
        public Color ContentPressed;
        [Tooltip("Longer time highlight of important element that is pressed")]
        public Color ContentPressedHighlight;
        [Tooltip("Disabled elements")]
        public Color ContentDisabled;
        /// <summary>
        /// Space only adds a vertical gap in the Inspector between groups of fields.
        /// </summary>
        [Space]
        [Tooltip("Highlight of critical elements")]
        public Color ContentCritical;
        [Tooltip("Highlight of error elements")]
        public Color ContentError;
        [Tooltip("Highlight of positive elements")]
        public Color ContentPositive;
        
        [Header("UI element colors")]
        [Tooltip("Front color of all elements. Non interactive surface plane")]
        public Color SurfaceMetal;
        [Tooltip("Variant of surface metal, mostly used to have items on board better visible")]
        public Color SurfaceMetalLight;
        [Tooltip("Default color for elements content. Interactable surface that can change colors")]
        public Color SurfaceContent;
        [Tooltip("Highlighted background or surfaces like button background")]
        public  Color SurfaceHighlight;
        [Tooltip("Semi-transparent panels shown over the game UI")]
        public Color ContentPanel;
        [Tooltip("Non-transparent panels shown over the game UI")]
        public Color ContentPanelSolid;
        [Tooltip("Darker border color for panels")]
        public Color ContentPanelBorder;
        [Tooltip("Shadow parts of content panels when using sprites for shadows")]
        public Color ContentPanelShadow;
        [Tooltip("Panels on top of content panels to separate content")]
        public Color SectionPanel;
        
        [Space]
        [Tooltip("Table items (odd)")]
        public Color TableItemOdd;
        [Tooltip("Table items (even)")]
        public Color TableItemEven;

        [Space] [Tooltip("Highlight to indicate something has been completed or achieved")]
        public Color Completed;

        [Space] [Tooltip("Passenger is expecting to complete itinerary on time")]
        public Color PassengerNeutral;

        /// <summary>
        /// The Tooltip applies only to Upgrade1; Upgrade2 and Upgrade3 below have no hint, and each
        /// pairs with the Alternative field of the same number.
        /// </summary>
        [Space] [Tooltip("Upgrade points colors")]
        public Color Upgrade1;
        public Color Upgrade2;
        public Color Upgrade3;

        [Space] [Tooltip("Upgrade points colors alternative (darker)")]
        public Color Upgrade1Alternative;
        public Color Upgrade2Alternative;
        public Color Upgrade3Alternative;

        /// <summary>
        /// This Tooltip covers only TransportDemandNonDisclosed; the four status colors pair with
        /// the four background colors that have the same suffix.
        /// </summary>
        [Space]
        [Tooltip("Happy Passengers DLC transport demand status")]
        public Color TransportDemandNonDisclosed;
        public Color TransportDemandUnsatisfied;
        public Color TransportDemandFulfilling;
        public Color TransportDemandFulfilled;

        /// <summary>
        /// Background variants, in the same status order as the four colors above.
        /// </summary>
        public Color TransportDemandBackgroundNonDisclosed;
        public Color TransportDemandBackgroundUnsatisfied;
        public Color TransportDemandBackgroundFulfilling;
        public Color TransportDemandBackgroundFulfilled;
    }
}
