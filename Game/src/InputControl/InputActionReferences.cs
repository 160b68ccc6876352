using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace InputControl
{
	public static class InputActionReferences
	{
		// Input system asserts on property access if the asset is not enabled, and we don't always have the asset enabled
		// wrap actions in references so we can access their properties before they're enabled

		private static readonly Dictionary<InputAction, InputActionReference> references =
			new Dictionary<InputAction, InputActionReference>();

		/// <summary>
		/// Returns one cached reference per action, and returns null for a null action.
		/// </summary>
		public static InputActionReference For(InputAction action)
		{
			if (action == null)
				return null;

			// The stored reference is checked again because a destroyed Unity object compares
			// equal to null and has to be recreated.
			if (references.TryGetValue(action, out var reference) && reference != null)
				return reference;

			reference = InputActionReference.Create(action);
			// The flag keeps the created reference out of saved scenes and hides it from the
			// editor.
			reference.hideFlags = HideFlags.HideAndDontSave;
			references[action] = reference;
			return reference;
		}
	}
}
