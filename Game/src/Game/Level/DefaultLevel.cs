/*
 * Level built from a given level definition, with a script that adds no behaviour to its base.
 */
using UnityEngine;

namespace Game.Level
{
	public class DefaultLevel : Level
	{
		public DefaultLevel(LevelDefinition levelDefinition)
		{
			LevelDefinition = levelDefinition;

			LevelScript = new DefaultLevelScript();
		}

		private class DefaultLevelScript : LevelScript
		{
		}
	}
}
