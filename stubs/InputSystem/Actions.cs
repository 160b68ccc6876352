// Stand-in for the Unity Input System (UnityEngine.InputSystem): actions, maps, assets, bindings and callbacks kept in memory; code triggers actions (there are no devices). See README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    public enum InputActionChange
    {
        ActionEnabled,
        ActionDisabled,
        ActionMapEnabled,
        ActionMapDisabled,
        ActionStarted,
        ActionPerformed,
        ActionCanceled,
        BoundControlsChanged,
    }

    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3,
        }

        public string name;
        public Guid id;
        public string path;
        public string overridePath;
        public string interactions;
        public string overrideInteractions;
        public string processors;
        public string overrideProcessors;
        public string groups;
        public string action;
        public bool isComposite;
        public bool isPartOfComposite;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this = default;
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
        }

        public string effectivePath => overridePath ?? path;

        public bool hasOverrides => overridePath != null || overrideInteractions != null || overrideProcessors != null;

        public static InputBinding MaskByGroup(string group)
        {
            return new InputBinding { groups = group };
        }

        // A mask matches a binding when every field the mask sets equals the binding's.
        internal bool Matches(InputBinding binding)
        {
            if (path != null && !string.Equals(path, binding.effectivePath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (action != null && action != binding.action)
            {
                return false;
            }
            if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (id != Guid.Empty && id != binding.id)
            {
                return false;
            }
            if (groups != null)
            {
                if (binding.groups == null)
                {
                    return false;
                }
                var bindingGroups = binding.groups.Split(';');
                foreach (var group in groups.Split(';'))
                {
                    if (Array.FindIndex(bindingGroups, g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase)) < 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only IgnoreBindingOverrides and DontOmitDevice are read here, so the short-name and
        /// interaction flags have no effect, unlike in the real method.
        /// </summary>
        public string ToDisplayString(DisplayStringOptions options = default)
        {
            var shown = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            var pathOptions = (options & DisplayStringOptions.DontOmitDevice) != 0
                ? InputControlPath.HumanReadableStringOptions.None
                : InputControlPath.HumanReadableStringOptions.OmitDevice;
            return InputControlPath.ToHumanReadableString(shown, pathOptions);
        }

        public override string ToString()
        {
            var text = (action != null ? action + ":" : string.Empty) + effectivePath;
            return groups != null ? text + "[" + groups + "]" : text;
        }
    }

    public struct InputControlScheme
    {
        // The device layouts the scheme's device requirements name ("<Keyboard>" gives "Keyboard").
        readonly string[] deviceLayouts;

        internal InputControlScheme(string name, string[] deviceLayouts)
        {
            this.name = name;
            this.deviceLayouts = deviceLayouts;
        }

        public string name { get; }

        public bool SupportsDevice(InputDevice device)
        {
            return device != null && Array.Exists(deviceLayouts ?? Array.Empty<string>(), layout => InputSystem.IsFirstLayoutBasedOnSecond(device.layout, layout));
        }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding mask, out InputAction action);
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction Action;
            internal InputActionPhase Phase;
            internal object Value;
            internal double Time;
            internal double StartTime;

            public InputAction action => Action;

            public InputControl control => Action?.activeControl;

            /// <summary>
            /// A stored value of another type reads as default here; the real method throws
            /// InvalidOperationException when the requested type does not match the control's value
            /// type.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct
            {
                return Value is TValue value ? value : default;
            }

            public override string ToString()
            {
                return "{ action=" + Action + " phase=" + Phase + " }";
            }
        }

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        object value;
        double startTime;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.interactions = interactions;
            this.processors = processors;
            this.expectedControlType = expectedControlType;
            id = Guid.NewGuid();
            if (binding != null)
            {
                AddBinding(new InputBinding(binding, name));
            }
        }

        public string name { get; internal set; }

        public InputActionType type { get; internal set; }

        public Guid id { get; internal set; }

        public string expectedControlType { get; set; }

        public string interactions { get; internal set; }

        public string processors { get; internal set; }

        public InputActionMap actionMap { get; internal set; }

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList);

        // No devices exist, so no binding resolves to a control.
        public ReadOnlyArray<InputControl> controls => new ReadOnlyArray<InputControl>(Array.Empty<InputControl>());

        public InputControl activeControl => null;

        public bool enabled { get; private set; }

        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        internal int AddBinding(InputBinding binding)
        {
            if (binding.id == Guid.Empty)
            {
                binding.id = Guid.NewGuid();
            }
            binding.action ??= name;
            bindingList.Add(binding);
            return bindingList.Count - 1;
        }

        internal void SetBinding(int index, InputBinding binding)
        {
            bindingList[index] = binding;
        }

        internal void BindingsChanged()
        {
            InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            phase = InputActionPhase.Waiting;
            InputSystem.NotifyActionChange(this, InputActionChange.ActionEnabled);
        }

        /// <summary>
        /// An action disabled while in progress calls Raise with no handlers, so its own canceled
        /// event does not fire here, though the asset's Triggered and the change notification still
        /// do; the real Input System calls canceled in this case.
        /// </summary>
        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                Raise(InputActionPhase.Canceled, null);
            }
            enabled = false;
            phase = InputActionPhase.Disabled;
            InputSystem.NotifyActionChange(this, InputActionChange.ActionDisabled);
        }

        /// <summary>
        /// As in the context, a value of another type gives default here instead of the real
        /// method's InvalidOperationException.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            return value is TValue v ? v : default;
        }

        /// <summary>
        /// Pressed here means only that the phase is Started or Performed; the real method compares
        /// the bound control's actuation with the press point.
        /// </summary>
        public bool IsPressed()
        {
            return phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        }

        void Raise(InputActionPhase newPhase, Action<CallbackContext> handlers)
        {
            phase = newPhase;
            var context = new CallbackContext
            {
                Action = this,
                Phase = newPhase,
                Value = value,
                Time = UnityEngine.Time.realtimeSinceStartup,
                StartTime = startTime,
            };
            handlers?.Invoke(context);
            actionMap?.asset?.NotifyTriggered(context);
            InputSystem.NotifyActionChange(this, newPhase == InputActionPhase.Started
                ? InputActionChange.ActionStarted
                : newPhase == InputActionPhase.Performed ? InputActionChange.ActionPerformed : InputActionChange.ActionCanceled);
        }

        public override string ToString()
        {
            return actionMap != null ? actionMap.name + "/" + name : name;
        }
    }

    public sealed class InputActionMap : IInputActionCollection2
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
            id = Guid.NewGuid();
        }

        public string name { get; internal set; }

        public Guid id { get; internal set; }

        public InputActionAsset asset { get; internal set; }

        public bool enabled { get; private set; }

        /// <summary>
        /// The mask and the device list are only stored; nothing here filters bindings or controls
        /// by them, unlike the real map, which applies them when it resolves bindings.
        /// </summary>
        public InputBinding? bindingMask { get; set; }

        public ReadOnlyArray<InputDevice>? devices { get; set; }

        public ReadOnlyArray<InputControlScheme> controlSchemes => asset != null ? asset.controlSchemes : default;

        public IEnumerable<InputBinding> bindings
        {
            get
            {
                foreach (var action in actionList)
                {
                    foreach (var binding in action.bindingList)
                    {
                        yield return binding;
                    }
                }
            }
        }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            var action = new InputAction(name, type, null, interactions, processors, expectedControlType) { actionMap = this };
            if (binding != null)
            {
                action.AddBinding(new InputBinding(binding, name, groups));
            }
            actionList.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var isId = Guid.TryParse(actionNameOrId?.Trim('{', '}'), out var wanted);
            foreach (var action in actionList)
            {
                if ((isId && action.id == wanted) || string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'", nameof(actionNameOrId));
            }
            return null;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (var candidate in actionList)
            {
                var index = candidate.bindingList.FindIndex(mask.Matches);
                if (index >= 0)
                {
                    action = candidate;
                    return index;
                }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action)
        {
            return action != null && action.actionMap == this;
        }

        public void Enable()
        {
            foreach (var action in actionList)
            {
                action.Enable();
            }
            enabled = true;
            InputSystem.NotifyActionChange(this, InputActionChange.ActionMapEnabled);
        }

        public void Disable()
        {
            foreach (var action in actionList)
            {
                action.Disable();
            }
            enabled = false;
            InputSystem.NotifyActionChange(this, InputActionChange.ActionMapDisabled);
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return actionList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return asset != null ? asset.name + ":" + name : name;
        }
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();
        readonly List<InputControlScheme> schemes = new List<InputControlScheme>();

        internal event Action<InputAction.CallbackContext> Triggered;

        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(schemes);

        /// <summary>
        /// As on the map, these are only stored and never narrow which bindings count, unlike the
        /// real asset.
        /// </summary>
        public InputBinding? bindingMask { get; set; }

        public ReadOnlyArray<InputDevice>? devices { get; set; }

        public IEnumerable<InputBinding> bindings
        {
            get
            {
                foreach (var map in maps)
                {
                    foreach (var binding in map.bindings)
                    {
                        yield return binding;
                    }
                }
            }
        }

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + this + "'");

        internal void NotifyTriggered(InputAction.CallbackContext context)
        {
            Triggered?.Invoke(context);
        }

        // Reads an asset's JSON form (an .inputactions file, or a generated class's copy): its maps, their actions and
        // the bindings of each action, with the ids they were saved with. A field left out reads as unset.
        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"];
            foreach (var savedMap in root["maps"] ?? new JArray())
            {
                var map = asset.AddActionMap((string)savedMap["name"]);
                map.id = Id(savedMap);
                foreach (var savedAction in savedMap["actions"] ?? new JArray())
                {
                    var type = Enum.Parse<InputActionType>((string)savedAction["type"] ?? nameof(InputActionType.Value));
                    var action = map.AddAction((string)savedAction["name"], type, null, (string)savedAction["interactions"], (string)savedAction["processors"], null, (string)savedAction["expectedControlType"]);
                    action.id = Id(savedAction);
                }
                foreach (var savedBinding in savedMap["bindings"] ?? new JArray())
                {
                    map.FindAction((string)savedBinding["action"])?.AddBinding(new InputBinding((string)savedBinding["path"], (string)savedBinding["action"], (string)savedBinding["groups"],
                        (string)savedBinding["processors"], (string)savedBinding["interactions"], (string)savedBinding["name"])
                    {
                        id = Id(savedBinding),
                        isComposite = (bool?)savedBinding["isComposite"] ?? false,
                        isPartOfComposite = (bool?)savedBinding["isPartOfComposite"] ?? false,
                    });
                }
            }
            foreach (var savedScheme in root["controlSchemes"] ?? new JArray())
            {
                asset.schemes.Add(new InputControlScheme((string)savedScheme["name"],
                    (savedScheme["devices"] ?? new JArray()).Select(device => ((string)device["devicePath"]).Trim('<', '>')).ToArray()));
            }
            return asset;
        }

        public InputControlScheme? FindControlScheme(string name)
        {
            var index = schemes.FindIndex(scheme => string.Equals(scheme.name, name, StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? schemes[index] : (InputControlScheme?)null;
        }

        static Guid Id(JToken saved)
        {
            return Guid.TryParse((string)saved["id"], out var id) ? id : Guid.NewGuid();
        }

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            AddActionMap(map);
            return map;
        }

        public void AddActionMap(InputActionMap map)
        {
            map.asset = this;
            maps.Add(map);
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var isId = Guid.TryParse(nameOrId?.Trim('{', '}'), out var wanted);
            foreach (var map in maps)
            {
                if ((isId && map.id == wanted) || string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase))
                {
                    return map;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in '" + this + "'", nameof(nameOrId));
            }
            return null;
        }

        // Accepts an action id, "Map/Action", or a bare action name (first map that has it).
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            var slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash > 0)
            {
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (var map in maps)
                {
                    found = map.FindAction(actionNameOrId);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in '" + this + "'", nameof(actionNameOrId));
            }
            return found;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (var map in maps)
            {
                var index = map.FindBinding(mask, out action);
                if (index >= 0)
                {
                    return index;
                }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action)
        {
            return action?.actionMap?.asset == this;
        }

        public void Enable()
        {
            foreach (var map in maps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (var map in maps)
            {
                map.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (var map in maps)
            {
                foreach (var action in map.actionList)
                {
                    yield return action;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction referenced;

        public InputAction action => referenced;

        /// <summary>
        /// Any action is accepted here, including one outside any map or asset; the real method
        /// throws InvalidOperationException for an action that is not part of an asset.
        /// </summary>
        public void Set(InputAction action)
        {
            referenced = action;
            name = action == null ? null : action.ToString();
        }

        public static InputActionReference Create(InputAction action)
        {
            if (action == null)
            {
                return null;
            }
            var reference = new InputActionReference();
            reference.Set(action);
            return reference;
        }

        public override string ToString()
        {
            return referenced != null ? referenced.ToString() : base.ToString();
        }
    }
}
