/*
 * Shared static tuning values for board trains: elevation offset, piece length, direction icon
 * glyphs and alert thresholds in minutes.
 */
using UnityEngine;

namespace Game.Board
{
	public static class TrainMetrics
	{
		public static float Elevation = -2f;
		public static float PieceLength = 40;
		/// <summary>
		/// Set from PieceLength once at type initialisation; later changes to PieceLength do not
		/// update it.
		/// </summary>
		public static float SafetyMargin = TrainMetrics.PieceLength;

		public static Vector3 Elevator = new Vector3(0, 0, Elevation);
		public static Vector3 NonHighlightTextScale = new Vector3(0.5f, 0.5f, 0.5f);

		public static string DirectionEastIcon = "\uF0DA";
		public static string DirectionWestIcon = "\uF0D9";

		public static int MinutesToAlert = 5;
		public static int MinutesToHardAlert = 1;
	}
}
