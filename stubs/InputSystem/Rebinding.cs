// Stand-in for the Unity Input System (UnityEngine.InputSystem): binding overrides, their JSON, display strings and interactive rebinding to the control actuated (a candidate). See README.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public sealed class RebindingOperation : IDisposable
        {
            Action<RebindingOperation> onComplete;
            Action<RebindingOperation> onCancel;
            Action<RebindingOperation> onPotentialMatch;
            Action<RebindingOperation, string> onApplyBinding;
            readonly List<(InputControl Control, float Score)> candidateList = new List<(InputControl, float)>();

            public InputAction action { get; private set; }

            public int bindingIndex { get; private set; } = -1;

            public string expectedControlType { get; private set; }

            public bool started { get; private set; }

            public bool completed { get; private set; }

            public bool canceled { get; private set; }

            // The best scored candidate: the control that is bound on completion.
            public InputControl selectedControl => candidateList.Count > 0 ? candidateList[0].Control : null;

            // A control actuated while waiting; the best scored one is bound on completion.
            public RebindingOperation AddCandidate(InputControl control, float score, float magnitude = -1)
            {
                // The magnitude argument is ignored in this stub, while the Input System keeps it
                // beside each candidate.
                var index = candidateList.FindIndex(candidate => candidate.Score < score);
                candidateList.Insert(index < 0 ? candidateList.Count : index, (control, score));
                return this;
            }

            public RebindingOperation WithAction(InputAction action)
            {
                this.action = action;
                expectedControlType = action?.expectedControlType;
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                this.bindingIndex = bindingIndex;
                return this;
            }

            /// <summary>
            /// The value is ignored in this stub; in the Input System, true keeps the input events
            /// that match from reaching the rest of the game while the operation waits.
            /// </summary>
            public RebindingOperation WithMatchingEventsBeingSuppressed(bool value = true)
            {
                return this;
            }

            /// <summary>
            /// The delay is ignored in this stub, unlike the Input System, which after a match
            /// waits that many seconds for a better candidate before it completes.
            /// </summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                onCancel = callback;
                return this;
            }

            /// <summary>
            /// In this stub this only sets the flags. No input is watched, so candidates come only
            /// from AddCandidate, and the operation ends only when Complete or Cancel is called.
            /// The Input System instead listens for actuated controls and completes by itself.
            /// </summary>
            public RebindingOperation Start()
            {
                started = true;
                completed = false;
                canceled = false;
                return this;
            }

            public void Complete()
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                if (candidateList.Count > 0)
                {
                    // The binding names the control by its device's layout: "<Keyboard>/space".
                    var control = candidateList[0].Control;
                    var chosenPath = "<" + control.device.layout + ">" + control.path.Substring(control.device.path.Length);
                    if (onApplyBinding != null)
                    {
                        onApplyBinding(this, chosenPath);
                    }
                    else if (action != null && bindingIndex >= 0)
                    {
                        action.ApplyBindingOverride(bindingIndex, chosenPath);
                    }
                }
                completed = true;
                started = false;
                onComplete?.Invoke(this);
            }

            public void Cancel()
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                canceled = true;
                started = false;
                onCancel?.Invoke(this);
            }

            public void Dispose()
            {
                started = false;
                onComplete = null;
                onCancel = null;
                onPotentialMatch = null;
                onApplyBinding = null;
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            var operation = new RebindingOperation().WithAction(action);
            if (bindingIndex >= 0)
            {
                operation.WithTargetBinding(bindingIndex);
            }
            return operation;
        }

        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask)
        {
            return action.bindingList.FindIndex(bindingMask.Matches);
        }

        public static int GetBindingIndex(this InputAction action, string group = default, string path = default)
        {
            return action.GetBindingIndex(new InputBinding { groups = group, path = path });
        }

        // No device controls exist, so no control has a binding.
        public static int GetBindingIndexForControl(this InputAction action, InputControl control)
        {
            // Always -1 in this stub, unlike the Input System, which returns the index of the
            // binding that resolved to the given control.
            return -1;
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            var binding = action.bindingList[bindingIndex];
            binding.overridePath = bindingOverride.overridePath;
            binding.overrideInteractions = bindingOverride.overrideInteractions ?? bindingOverride.interactions;
            binding.overrideProcessors = bindingOverride.overrideProcessors ?? bindingOverride.processors;
            action.SetBinding(bindingIndex, binding);
            action.BindingsChanged();
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.ApplyBindingOverride(bindingIndex, new InputBinding { overridePath = path });
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            var binding = action.bindingList[bindingIndex];
            binding.overridePath = null;
            binding.overrideInteractions = null;
            binding.overrideProcessors = null;
            action.SetBinding(bindingIndex, binding);
            action.BindingsChanged();
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (var i = 0; i < action.bindingList.Count; i++)
            {
                if (action.bindingList[i].hasOverrides)
                {
                    action.RemoveBindingOverride(i);
                }
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (var action in actions)
            {
                action.RemoveAllBindingOverrides();
            }
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            var list = new JArray();
            foreach (var action in actions)
            {
                foreach (var binding in action.bindingList)
                {
                    if (!binding.hasOverrides)
                    {
                        continue;
                    }
                    list.Add(new JObject
                    {
                        ["action"] = action.ToString(),
                        ["id"] = binding.id.ToString(),
                        ["path"] = binding.overridePath,
                        ["interactions"] = binding.overrideInteractions,
                        ["processors"] = binding.overrideProcessors,
                    });
                }
            }
            return new JObject { ["bindings"] = list }.ToString(Newtonsoft.Json.Formatting.None);
        }

        // Overrides are matched to bindings by binding id; entries for unknown ids are skipped.
        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                actions.RemoveAllBindingOverrides();
            }
            var root = JObject.Parse(json);
            foreach (var entry in root["bindings"] ?? new JArray())
            {
                if (!Guid.TryParse((string)entry["id"], out var id))
                {
                    continue;
                }
                foreach (var action in actions)
                {
                    var index = action.bindingList.FindIndex(b => b.id == id);
                    if (index < 0)
                    {
                        continue;
                    }
                    var binding = action.bindingList[index];
                    binding.overridePath = (string)entry["path"];
                    binding.overrideInteractions = (string)entry["interactions"];
                    binding.overrideProcessors = (string)entry["processors"];
                    action.SetBinding(index, binding);
                    action.BindingsChanged();
                }
            }
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            return action.GetBindingDisplayString(bindingIndex, out _, out _, options);
        }

        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = default, string group = null)
        {
            var parts = new List<string>();
            for (var i = 0; i < action.bindingList.Count; i++)
            {
                var binding = action.bindingList[i];
                if (binding.isPartOfComposite)
                {
                    continue;
                }
                if (group != null && !binding.isComposite && !InputBinding.MaskByGroup(group).Matches(binding))
                {
                    continue;
                }
                var text = action.GetBindingDisplayString(i, options);
                if (!string.IsNullOrEmpty(text))
                {
                    parts.Add(text);
                }
            }
            return string.Join(" | ", parts);
        }

        // A composite shows its parts joined by "/"; a plain binding shows its path in words.
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath, InputBinding.DisplayStringOptions options = default)
        {
            deviceLayoutName = null;
            controlPath = null;
            var binding = action.bindingList[bindingIndex];
            if (binding.isComposite)
            {
                var parts = new List<string>();
                for (var i = bindingIndex + 1; i < action.bindingList.Count && action.bindingList[i].isPartOfComposite; i++)
                {
                    parts.Add(action.GetBindingDisplayString(i, out deviceLayoutName, out controlPath, options));
                }
                return string.Join("/", parts);
            }
            var path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? binding.path : binding.effectivePath;
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            InputControlPath.Split(path, out deviceLayoutName, out controlPath);
            return binding.ToDisplayString(options);
        }
    }
}
