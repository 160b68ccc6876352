/*
 * Turns a control name, such as a binding's display string, into the set of sprites used to draw
 * its key or button icon. KeybindIcons is a component that holds three tables: one for keyboard
 * and mouse, and two of the same gamepad type. Each table's GetSprites first normalizes the name
 * by removing whitespace and upper-casing the first character. The keyboard version also removes a
 * "Press" that is followed by whitespace. GetSprites then matches the result, case-sensitively,
 * against a fixed list of spellings and returns the matching field. A name that matches nothing
 * logs a warning and returns an all-null set, which IsNullOrEmpty reports as empty. The lookups
 * keep no state between calls.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace UIElements
{
    /// <summary>
    /// Holds one icon table for keyboard and mouse and one for each gamepad family. Each table
    /// turns a control name into the sprites to draw for it.
    /// </summary>
    public class KeybindIcons : MonoBehaviour
    {
        /// <summary>
        /// Nothing on this component picks between the three tables. The caller reads the field for
        /// its device and calls its GetSprites.
        /// </summary>
        public KeyboardMouseIcons KeybindIconsKeyboardMouse;
        /// <summary>
        /// The Xbox and PlayStation fields share one type, so spellings from either family resolve
        /// on either asset. For example, "Cross" and "A" both reach buttonSouth on both. Only the
        /// sprites assigned to each asset tell the two families apart.
        /// </summary>
        public GamepadIcons KeybindIconsXBox;
        public GamepadIcons KeybindIconsPlaystation;

        /// <summary>
        /// Serializable so the sprite slots can be filled in the Inspector. A default instance has
        /// every sprite null.
        /// </summary>
        [System.Serializable]
        public struct KeybindIconSprites
        {
            /// <summary>
            /// Any of the four slots may be left unassigned in the Inspector and then stay null.
            /// Code that draws a set has to check each sprite on its own.
            /// </summary>
            public Sprite keybindBackground;
            public Sprite keybindBorder;
            public Sprite keybindIcon;
            public Sprite keybindIconAlternative;

            /// <summary>
            /// keybindIconAlternative is not checked, so a set with only an alternative sprite
            /// still counts as empty. MissingImage and the AltGr case both return this all-null
            /// value.
            /// </summary>
            public bool IsNullOrEmpty()
            {
                // The result is true only when all three checked sprites are null. A set with just
                // keybindBorder assigned is not empty, even though it has no icon sprite.
                return keybindBackground == null && keybindBorder == null && keybindIcon == null;
            }
        }

        /// <summary>
        /// Both gamepad fields use this one type. Xbox and PlayStation names resolve to the same
        /// four face-button slots, so each asset fills buttonSouth/North/East/West with its own
        /// art. circleButton, crossButton, squareButton and triangleButton are never returned by
        /// GetSprites.
        /// </summary>
        [System.Serializable]
        public struct GamepadIcons
        {
            /// <summary>
            /// The face-button slots are named by position, not by label. The Xbox and PlayStation
            /// names for the same position resolve to the same slot.
            /// </summary>
            public KeybindIconSprites buttonSouth;
            public KeybindIconSprites buttonNorth;
            public KeybindIconSprites buttonEast;
            public KeybindIconSprites buttonWest;

            public KeybindIconSprites circleButton;
            public KeybindIconSprites crossButton;
            public KeybindIconSprites squareButton;
            public KeybindIconSprites triangleButton;

            /// <summary>
            /// Start and Options share startButton, and Select and Share share selectButton. No
            /// other spellings reach these two slots.
            /// </summary>
            public KeybindIconSprites startButton;
            public KeybindIconSprites selectButton;

            /// <summary>
            /// The plain stick slots serve the stick and its four direction names. The Press slots
            /// serve "LS", "RS", "L3", "R3", the slash forms and the Press/Button names.
            /// </summary>
            public KeybindIconSprites leftStick;
            public KeybindIconSprites rightStick;
            public KeybindIconSprites leftStickPress;
            public KeybindIconSprites rightStickPress;
            
            /// <summary>
            /// Triggers accept the long name, the PlayStation "L2"/"R2" and the Xbox "LT"/"RT".
            /// Shoulders follow the same pattern with L1/R1 and LB/RB.
            /// </summary>
            public KeybindIconSprites leftTrigger;
            public KeybindIconSprites rightTrigger;
            
            public KeybindIconSprites leftShoulder;
            public KeybindIconSprites rightShoulder;
            
            public KeybindIconSprites dpadUp;
            public KeybindIconSprites dpadDown;
            public KeybindIconSprites dpadLeft;
            public KeybindIconSprites dpadRight;
            
            /// <summary>
            /// Only the exact normalized name "System" returns this slot.
            /// </summary>
            public KeybindIconSprites systemButton;

            /// <summary>
            /// Logs both the normalized and the raw name, so a mismatch caused by normalization
            /// shows up in the console. Returns an all-null set rather than throwing, so callers
            /// must handle null sprites.
            /// </summary>
            private KeybindIconSprites MissingImage(string controlPath)
            {
                // The name is normalized a second time here, only to build the log text. The
                // warning shows both the string that failed to match and the name as the caller
                // passed it.
                Debug.LogWarning("Missing images for " + ControlPathCapitalizedWithoutSpaces(controlPath) + " (" + controlPath + ")");
                // A default struct has every sprite null, so IsNullOrEmpty on the result returns
                // true.
                return new KeybindIconSprites();
            }

            /// <summary>
            /// Removes all whitespace and upper-cases only the first character. For example, "left
            /// stick press" becomes "Leftstickpress", which matches no case, while "leftStickPress"
            /// becomes "LeftStickPress". Matching is otherwise case-sensitive. An empty string
            /// stays empty, and a null throws inside
            /// Regex.Replace.
            /// </summary>
            private string ControlPathCapitalizedWithoutSpaces(string controlPath)
            {
                // \s matches any whitespace, including tabs and newlines, and each run is removed.
                // Slashes and hyphens stay, so "D-Pad / Up" becomes "D-Pad/Up".
                char[] chars = Regex.Replace(controlPath, @"\s+", "").ToCharArray();
                // The length check keeps an empty or all-whitespace name from indexing an empty
                // array. That input comes back as "", which then falls to the default case.
                if (chars.Length > 0)
                    chars[0] = char.ToUpper(chars[0]);
                
                // Every character after the first keeps its case. "lt" becomes "Lt" and misses
                // case "LT", and "dpad down" becomes "Dpaddown" and misses case "DpadDown".
                return new string(chars);
            }

            /// <summary>
            /// Unlike the keyboard version, "Press" is not stripped here, so the
            /// "PressA"/"PressCross" style names need their own cases. Unknown names log a warning
            /// and return empty sprites.
            /// </summary>
            public KeybindIconSprites GetSprites(string controlPath)
            {
                // Every branch of the switch, including default, assigns this variable before the
                // return.
                KeybindIconSprites sprites;
                
                // C# matches switch strings by ordinal comparison. Each spelling below has to
                // match the normalized name exactly, including its case.
                switch (ControlPathCapitalizedWithoutSpaces(controlPath))
                {
                    // Trace: "Press A" loses its space and becomes "PressA", which lands here. In
                    // the keyboard table the same input would become "A".
                    case "ButtonSouth" :
                    case "AButton" :
                    case "A" :
                    case "PressA" :
                    case "Cross":
                    case "PressCross":
                        sprites = buttonSouth;
                        break;
                    // "y" is upper-cased to "Y" and lands here, and "triangle" becomes "Triangle",
                    // which also matches.
                    case "ButtonNorth" :
                    case "YButton" :
                    case "Y" :
                    case "PressY" :
                    case "Triangle":
                    case "PressTriangle":
                        sprites = buttonNorth;
                        break;
                    // A bare "B" here means the gamepad's east button. The keyboard table maps its
                    // own "B" to the letter key.
                    case "ButtonEast" :
                    case "BButton" :
                    case "B" :
                    case "PressB" :
                    case "Circle":
                    case "PressCircle":
                        sprites = buttonEast;
                        break;
                    // The Xbox "X" label sits in the west slot, while the PlayStation cross symbol
                    // ("Cross") sits in the south slot.
                    case "ButtonWest" :
                    case "XButton" :
                    case "X" :
                    case "PressX" :
                    case "Square":
                    case "PressSquare":
                        sprites = buttonWest;
                        break;
                    // Start and Options are treated as the same physical button.
                    case "Start" :
                    case "Options" :
                        sprites = startButton;
                        break;
                    case "Select" :
                    case "Share" :
                        sprites = selectButton;
                        break;
                    // "l2" normalizes to "L2" and matches, because digits have no case. "lt"
                    // becomes "Lt" and does not match.
                    case "LeftTrigger" :
                    case "L2" :
                    case "LT" :
                        sprites = leftTrigger;
                        break;
                    case "RightTrigger" :
                    case "R2" :
                    case "RT" :
                        sprites = rightTrigger;
                        break;
                    // Shoulder aliases follow the same pattern as the triggers: the long name,
                    // then the PlayStation and Xbox short labels.
                    case "LeftShoulder" :
                    case "L1" :
                    case "LB" :
                        sprites = leftShoulder;
                        break;
                    case "RightShoulder" :
                    case "R1" :
                    case "RB" :
                        sprites = rightShoulder;
                        break;
                    // Slashes are kept by normalization, so both "D-Pad/Up" and "D-PadUp" forms
                    // need their own cases.
                    case "DpadUp" :
                    case "D-Pad/Up" :
                    case "D-PadUp" :
                        sprites = dpadUp;
                        break;
                    // "D-Pad/Down" keeps its slash after normalization. "dpad down" becomes
                    // "Dpaddown", which matches none of these spellings.
                    case "DpadDown" :
                    case "D-Pad/Down" :
                    case "D-PadDown" :
                        sprites = dpadDown;
                        break;
                    case "DpadLeft" :
                    case "D-Pad/Left" :
                    case "D-PadLeft" :
                        sprites = dpadLeft;
                        break;
                    case "DpadRight" :
                    case "D-Pad/Right" :
                    case "D-PadRight" :
                        sprites = dpadRight;
                        break;
                    // Every direction of a stick shares the plain stick icon. Only the press has a
                    // separate sprite.
                    case "LeftStick" :
                    // Direction names are concatenated with no separator, so "LS Up" becomes
                    // "LSUp" and shows the plain left-stick icon.
                    case "LSUp" :
                    case "LSDown" :
                    case "LSRight" :
                    case "LSLeft" :
                        sprites = leftStick;
                        break;
                    case "RightStick" :
                    case "RSUp" :
                    case "RSDown" :
                    case "RSRight" :
                    case "RSLeft" :
                        sprites = rightStick;
                        break;
                    // "LS" and "RS" on their own mean the stick press, not the stick.
                    case "LeftStickPress" :
                    case "LeftStickButton" :
                    // The slash decides the slot. "LSDown" (above) gives the plain stick icon,
                    // while "LS/Down" gives the stick-press icon.
                    case "LS/Down" :
                    case "LS" :
                    case "L3" :
                        sprites = leftStickPress;
                        break;
                    case "RightStickPress" :
                    case "RightStickButton" :
                    case "RS/Down" :
                    case "RS" :
                    case "R3" :
                        sprites = rightStickPress;
                        break;
                    // The match is exact. "system" is upper-cased to "System" and matches, but
                    // "System Button" becomes "SystemButton" and falls to the default.
                    case "System":
                        sprites = systemButton;
                        break;
                    // The raw name is passed on, and MissingImage normalizes it again for the log.
                    default:
                        sprites = MissingImage(controlPath);
                        break;
                }
            
                // The struct is returned by value, so changing the result's fields does not change
                // this table. The Sprite references themselves are shared.
                return sprites;
            }
        }

        /// <summary>
        /// Icon table for keyboard keys and mouse buttons. Field names mostly follow the key names
        /// that GetSprites matches.
        /// </summary>
        [System.Serializable]
        public struct KeyboardMouseIcons
        {
            /// <summary>
            /// The letter fields are reached only by single-character names or by "Press " followed
            /// by a letter.
            /// </summary>
            public KeybindIconSprites A;
            public KeybindIconSprites B;
            public KeybindIconSprites C;
            public KeybindIconSprites D;
            public KeybindIconSprites E;
            public KeybindIconSprites F;
            public KeybindIconSprites G;
            public KeybindIconSprites H;
            public KeybindIconSprites I;
            public KeybindIconSprites J;
            public KeybindIconSprites K;
            public KeybindIconSprites L;
            public KeybindIconSprites M;
            public KeybindIconSprites N;
            public KeybindIconSprites O;
            public KeybindIconSprites P;
            public KeybindIconSprites Q;
            public KeybindIconSprites R;
            public KeybindIconSprites S;
            public KeybindIconSprites T;
            public KeybindIconSprites U;
            public KeybindIconSprites V;
            public KeybindIconSprites W;
            public KeybindIconSprites X;
            public KeybindIconSprites Y;
            public KeybindIconSprites Z;
            
            /// <summary>
            /// Digit fields are reached by "DigitN", "PressN" or the bare character. The Numpad
            /// keys have their own fields below.
            /// </summary>
            public KeybindIconSprites Digit0;
            public KeybindIconSprites Digit1;
            public KeybindIconSprites Digit2;
            public KeybindIconSprites Digit3;
            public KeybindIconSprites Digit4;
            public KeybindIconSprites Digit5;
            public KeybindIconSprites Digit6;
            public KeybindIconSprites Digit7;
            public KeybindIconSprites Digit8;
            public KeybindIconSprites Digit9;

            /// <summary>
            /// F-key names match regardless of the case of the first letter, so "f10" becomes
            /// "F10". "F 1" also works because the space is removed.
            /// </summary>
            public KeybindIconSprites F1;
            public KeybindIconSprites F2;
            public KeybindIconSprites F3;
            public KeybindIconSprites F4;
            public KeybindIconSprites F5;
            public KeybindIconSprites F6;
            public KeybindIconSprites F7;
            public KeybindIconSprites F8;
            public KeybindIconSprites F9;
            public KeybindIconSprites F10;
            public KeybindIconSprites F11;
            public KeybindIconSprites F12;

            public KeybindIconSprites Backquote;
            public KeybindIconSprites Backslash;
            public KeybindIconSprites Backspace;
            public KeybindIconSprites CapsLock;
            public KeybindIconSprites Comma;
            public KeybindIconSprites Delete;
            public KeybindIconSprites End;
            public KeybindIconSprites Enter;
            public KeybindIconSprites EnterLarge;
            public KeybindIconSprites Equals;
            public KeybindIconSprites Escape;
           
            public KeybindIconSprites Home;
            public KeybindIconSprites Insert;
            public KeybindIconSprites PageDown;
            public KeybindIconSprites PageUp;
            public KeybindIconSprites Pause;
            public KeybindIconSprites LeftAlt;
            public KeybindIconSprites RightAlt;
            public KeybindIconSprites LeftCtrl;
            public KeybindIconSprites RightCtrl;
            /// <summary>
            /// Ctrl is a generic control-key sprite, separate from LeftCtrl and RightCtrl.
            /// "Control" and "Ctrl" reach it.
            /// </summary>
            public KeybindIconSprites Ctrl;
            public KeybindIconSprites LeftShift;
            public KeybindIconSprites RightShift;
            public KeybindIconSprites LeftBracket;
            public KeybindIconSprites RightBracket;
            /// <summary>
            /// Only the exact name "LeftCommand" reaches this field.
            /// </summary>
            public KeybindIconSprites LeftCommand;
            public KeybindIconSprites Minus;
            
            /// <summary>
            /// "numpad 7" loses its space and becomes "Numpad7". The symbol forms such as "Numpad/"
            /// have their own cases.
            /// </summary>
            public KeybindIconSprites Numpad0;
            public KeybindIconSprites Numpad1;
            public KeybindIconSprites Numpad2;
            public KeybindIconSprites Numpad3;
            public KeybindIconSprites Numpad4;
            public KeybindIconSprites Numpad5;
            public KeybindIconSprites Numpad6;
            public KeybindIconSprites Numpad7;
            public KeybindIconSprites Numpad8;
            public KeybindIconSprites Numpad9;
            public KeybindIconSprites NumpadDivide;
            public KeybindIconSprites NumpadEnter;
            public KeybindIconSprites NumpadEquals;
            public KeybindIconSprites NumpadMinus;
            public KeybindIconSprites NumpadMultiply;
            public KeybindIconSprites NumpadPeriod;
            public KeybindIconSprites NumpadPlus;
 
            public KeybindIconSprites Period;
            public KeybindIconSprites Quote;
            public KeybindIconSprites Semicolon;
            public KeybindIconSprites Slash;
            public KeybindIconSprites Space;
            public KeybindIconSprites Tab;
            /// <summary>
            /// Both the "+" and "=" characters return this field. "NumpadPlus" and "Equals" go to
            /// their own fields.
            /// </summary>
            public KeybindIconSprites PlusEqualsSmall;

            public KeybindIconSprites LeftArrow;
            public KeybindIconSprites RightArrow;
            public KeybindIconSprites UpArrow;
            public KeybindIconSprites DownArrow;
            
            /// <summary>
            /// Mouse buttons are matched by their three-letter abbreviations, plus "ScrollWheel" or
            /// "Scroll/Y" for the wheel.
            /// </summary>
            public KeybindIconSprites MouseLeftButton;
            public KeybindIconSprites MouseRightButton;
            public KeybindIconSprites MouseMiddleButton;
            public KeybindIconSprites MouseScrollWheel;
            
            /// <summary>
            /// This is the same warning as the gamepad table's, but it logs this struct's own
            /// normalization, where "Press " is also stripped.
            /// </summary>
            private KeybindIconSprites MissingImage(string controlPath)
            {
                Debug.LogWarning("Missing images for " + ControlPathCapitalizedWithoutSpaces(controlPath) + " (" + controlPath + ")");
                return new KeybindIconSprites();
            }

            /// <summary>
            /// The first character is upper-cased as in the gamepad helper. A null name throws in
            /// Regex.Replace before any matching.
            /// </summary>
            private string ControlPathCapitalizedWithoutSpaces(string controlPath)
            {
                // The alternation tries \s+ first, so at a "P" only "Press" followed by whitespace
                // is removed. "Press 0" becomes "0", but "Press0" is left whole, which is why the
                // "PressN" cases exist. A "Press" with no whitespace after it in the middle of a
                // name is also kept.
                char[] chars = Regex.Replace(controlPath, @"(\s+|Press\s+)", "").ToCharArray();
                // "Press " alone normalizes to an empty string, as does a lone space or tab. These
                // inputs skip the upper-casing and fall to the default case with a warning.
                if (chars.Length > 0)
                    chars[0] = char.ToUpper(chars[0]);
                
                // The rest of the name keeps its case. "page down" becomes "Pagedown" and misses
                // case "PageDown", while "pageDown" matches.
                return new string(chars);
            }

            /// <summary>
            /// Single letters map straight to the letter fields. After normalization, "a" and "A"
            /// both reach case "A".
            /// </summary>
            public KeybindIconSprites GetSprites(string controlPath)
            {
                // Every branch assigns this variable before the return, including default and
                // AltGr.
                KeybindIconSprites sprite;
                
                switch (ControlPathCapitalizedWithoutSpaces(controlPath))
                {
                    // Trace: "Press a" loses "Press " to give "a", which is upper-cased to "A" and
                    // lands here. On the gamepad table the same input would become "Pressa" and
                    // miss.
                    case "A":
                        sprite = A;
                        break;
                    case "B":
                        sprite = B;
                        break;
                    case "C":
                        sprite = C;
                        break;
                    case "D":
                        sprite = D;
                        break;
                    case "E":
                        sprite = E;
                        break;
                    case "F":
                        sprite = F;
                        break;
                    case "G":
                        sprite = G;
                        break;
                    case "H":
                        sprite = H;
                        break;
                    case "I":
                        sprite = I;
                        break;
                    case "J":
                        sprite = J;
                        break;
                    case "K":
                        sprite = K;
                        break;
                    case "L":
                        sprite = L;
                        break;
                    case "M":
                        sprite = M;
                        break;
                    case "N":
                        sprite = N;
                        break;
                    case "O":
                        sprite = O;
                        break;
                    case "P":
                        sprite = P;
                        break;
                    case "Q":
                        sprite = Q;
                        break;
                    case "R":
                        sprite = R;
                        break;
                    case "S":
                        sprite = S;
                        break;
                    case "T":
                        sprite = T;
                        break;
                    case "U":
                        sprite = U;
                        break;
                    case "V":
                        sprite = V;
                        break;
                    case "W":
                        sprite = W;
                        break;
                    case "X":
                        sprite = X;
                        break;
                    case "Y":
                        sprite = Y;
                        break;
                    case "Z":
                        sprite = Z;
                        break;
                    // Digits accept three spellings: the key name, a "Press" prefix with no space,
                    // and the bare character.
                    case "Digit0" :
                    // "digit 0" becomes "Digit0" after normalization, so it reaches this group as
                    // well.
                    case "Press0" :
                    case "0":
                        sprite = Digit0;
                        break;
                    case "Digit1" :
                    case "Press1" :
                    case "1":
                        sprite = Digit1;
                        break;
                    case "Digit2" :
                    case "Press2" :
                    case "2":
                        sprite = Digit2;
                        break;
                    case "Digit3" :
                    case "Press3" :
                    case "3":
                        sprite = Digit3;
                        break;
                    case "Digit4" :
                    case "Press4" :
                    case "4":
                        sprite = Digit4;
                        break;
                    case "Digit5" :
                    case "Press5" :
                    case "5":
                        sprite = Digit5;
                        break;
                    case "Digit6" :
                    case "Press6" :
                    case "6":
                        sprite = Digit6;
                        break;
                    case "Digit7" :
                    case "Press7" :
                    case "7":
                        sprite = Digit7;
                        break;
                    case "Digit8" :
                    case "Press8" :
                    case "8":
                        sprite = Digit8;
                        break;
                    case "Digit9" :
                    case "Press9" :
                    case "9":
                        sprite = Digit9;
                        break;
                    // A space inside the name is removed before matching, so "F 12" and "F12" both
                    // reach case "F12".
                    case "F1":
                        sprite = F1;
                        break;
                    case "F2":
                        sprite = F2;
                        break;
                    case "F3":
                        sprite = F3;
                        break;
                    case "F4":
                        sprite = F4;
                        break;
                    case "F5":
                        sprite = F5;
                        break;
                    case "F6":
                        sprite = F6;
                        break;
                    case "F7":
                        sprite = F7;
                        break;
                    case "F8":
                        sprite = F8;
                        break;
                    case "F9":
                        sprite = F9;
                        break;
                    case "F10":
                        sprite = F10;
                        break;
                    case "F11":
                        sprite = F11;
                        break;
                    case "F12":
                        sprite = F12;
                        break;
                    // The bare form "0" reaches Digit0, not Numpad0. Only names that start with
                    // "Numpad" reach these fields.
                    case "Numpad0":
                        sprite = Numpad0;
                        break;
                    case "Numpad1":
                        sprite = Numpad1;
                        break;
                    case "Numpad2":
                        sprite = Numpad2;
                        break;
                    case "Numpad3":
                        sprite = Numpad3;
                        break;
                    case "Numpad4":
                        sprite = Numpad4;
                        break;
                    case "Numpad5":
                        sprite = Numpad5;
                        break;
                    case "Numpad6":
                        sprite = Numpad6;
                        break;
                    case "Numpad7":
                        sprite = Numpad7;
                        break;
                    case "Numpad8":
                        sprite = Numpad8;
                        break;
                    case "Numpad9":
                        sprite = Numpad9;
                        break;
                    // Symbols are unaffected by upper-casing, so "numpad /" becomes "Numpad/" and
                    // matches here.
                    case "Numpad/":
                    case "NumpadDivide":
                        sprite = NumpadDivide;
                        break;
                    case "NumpadEnter":
                        sprite = NumpadEnter;
                        break;
                    case "Numpad=":
                    case "NumpadEquals":
                        sprite = NumpadEquals;
                        break;
                    case "Numpad-":
                    case "NumpadMinus":
                        sprite = NumpadMinus;
                        break;
                    case "Numpad*":
                    case "NumpadMultiply":
                        sprite = NumpadMultiply;
                        break;
                    case "Numpad.":
                    case "NumpadPeriod":
                        sprite = NumpadPeriod;
                        break;
                    case "Numpad+":
                    case "NumpadPlus":
                        sprite = NumpadPlus;
                        break;
                    // Upper-casing leaves "`" unchanged. "grave" becomes "Grave" and matches.
                    case "`" :
                    case "Backquote" :
                    case "Grave":
                        sprite = Backquote;
                        break;
                    case "Backslash":
                        sprite = Backslash;
                        break;
                    case "Backspace":
                        sprite = Backspace;
                        break;
                    case "CapsLock":
                        sprite = CapsLock;
                        break;
                    // Only the listed symbols have cases. Normalization keeps "/", ";", "'" and
                    // "\" as they are, none of them matches, and each falls to the default.
                    case "," :
                    case "Comma":
                        sprite = Comma;
                        break;
                    // "del" is upper-cased to "Del" and matches the short form.
                    case "Delete" :
                    case "Del":
                        sprite = Delete;
                        break;
                    case "End":
                        sprite = End;
                        break;
                    // Both Enter spellings use the EnterLarge sprite. The Enter field is never
                    // returned.
                    case "Enter" :
                    case "Return":
                        sprite = EnterLarge;
                        break;
                    // Only the word "Equals" reaches this field. The "=" character returns
                    // PlusEqualsSmall.
                    case "Equals":
                        sprite = Equals;
                        break;
                    // "esc" becomes "Esc" and matches, so the key name and its short form share
                    // one sprite.
                    case "Escape" :
                    case "Esc":
                        sprite = Escape;
                        break;
                    case "Home":
                        sprite = Home;
                        break;
                    case "Insert":
                        sprite = Insert;
                        break;
                    // A plain "Alt" returns the left-hand Alt sprite.
                    case "LeftAlt" :
                    case "Alt":
                        sprite = LeftAlt;
                        break;
                    case "RightAlt":
                        sprite = RightAlt;
                        break;
                    // Gives no icon on purpose and, unlike unknown names, logs no warning.
                    case "AltGr":
                        // IsNullOrEmpty returns true for this value, so a caller that checks it
                        // treats AltGr the same as an unknown name.
                        sprite = new KeybindIconSprites();
                        break;
                    // The bracket characters pass through normalization unchanged and share fields
                    // with their key names.
                    case "LeftBracket" :
                    case "[":
                        sprite = LeftBracket;
                        break;
                    case "RightBracket" :
                    case "]":
                        sprite = RightBracket;
                        break;
                    // "LeftControl" and "LeftCtrl" are treated as the same key.
                    case "LeftCtrl" :
                    case "LeftControl":
                        sprite = LeftCtrl;
                        break;
                    case "RightCtrl" :
                    case "RightControl":
                        sprite = RightCtrl;
                        break;
                    // "control" becomes "Control" and reaches the generic Ctrl sprite, not
                    // LeftCtrl.
                    case "Control" :
                    case "Ctrl":
                        sprite = Ctrl;
                        break;
                    // A plain "Shift" or "Alt" shows the left-hand key's icon. A plain "Control"
                    // uses the separate Ctrl sprite.
                    case "LeftShift" :
                    case "Shift":
                        sprite = LeftShift;
                        break;
                    case "RightShift":
                        sprite = RightShift;
                        break;
                    // There is no right-hand Command case, so "RightCommand" falls to the default.
                    case "LeftCommand":
                        sprite = LeftCommand;
                        break;
                    // Multi-word names match only when each word after the first is already
                    // capitalized, as in "page Down" → "PageDown".
                    case "PageDown" :
                        sprite = PageDown;
                        break;
                    case "PageUp":
                        sprite = PageUp;
                        break;
                    case "Pause":
                        sprite = Pause;
                        break;
                    // "." and "Period" share one sprite. "Numpad." has a separate case above.
                    case "Period" :
                    case ".":
                        sprite = Period;
                        break;
                    case "Quote":
                        sprite = Quote;
                        break;
                    case "Semicolon":
                        sprite = Semicolon;
                        break;
                    // Only the word matches. A bare "/" has no case and falls to the default.
                    case "Slash":
                        sprite = Slash;
                        break;
                    // The word "Space" is required. A literal space character is stripped to an
                    // empty string and logs a warning.
                    case "Space":
                        sprite = Space;
                        break;
                    // A literal tab character is also whitespace, is removed, and does not reach
                    // this case.
                    case "Tab":
                        sprite = Tab;
                        break;
                    // The "-" character maps to Minus. "Numpad-" has its own case above.
                    case "Minus" :
                    case "-":
                        sprite = Minus;
                        break;
                    // "+" and "=" share one sprite. The word "Equals" uses the Equals field
                    // instead.
                    case "+":
                    case "=":
                        sprite = PlusEqualsSmall;
                        break;
                    // "left arrow" becomes "Leftarrow" and misses. The input must read "leftArrow"
                    // or "LeftArrow".
                    case "LeftArrow":
                        sprite = LeftArrow;
                        break;
                    case "RightArrow":
                        sprite = RightArrow;
                        break;
                    case "UpArrow":
                        sprite = UpArrow;
                        break;
                    case "DownArrow":
                        sprite = DownArrow;
                        break;
                    // Mouse names are matched exactly, so "lmb" normalizes to "Lmb" and falls
                    // through to the missing-image warning.
                    case "PressLMB":
                    // Trace: "Press LMB" loses "Press " and becomes "LMB". "PressLMB", with no
                    // space, reaches the case above.
                    case "LMB":
                        sprite = MouseLeftButton;
                        break;
                    case "PressRMB":
                    case "RMB":
                        sprite = MouseRightButton;
                        break;
                    case "PressMMB":
                    case "MMB":
                        sprite = MouseMiddleButton;
                        break;
                    // The slash is kept, so "scroll/y" becomes "Scroll/y" and misses case
                    // "Scroll/Y".
                    case "ScrollWheel":
                    case "Scroll/Y":
                        sprite = MouseScrollWheel;
                        break;
                    // The default logs a warning and returns empty sprites. The AltGr case returns
                    // the same empty value without a warning.
                    default:
                        sprite = MissingImage(controlPath);
                        break;
                }
            
                // As with the gamepad table, a copy of the struct is returned.
                return sprite;
            }
        }
    }
}
