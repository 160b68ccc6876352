/*
 * Names the leaderboard columns, in enum order, for the endless and rush hour modes.
 */
namespace Game.Hud.Score
{
	public enum LeaderboardColumnsEndless
	{
		Position,
		Player,
		Score,
		GreenTraffic,
		RedTraffic,
	}

	public enum LeaderboardColumnsRushHour
	{
		Position,
		Player,
		WaveTime,
		TotalTime,
		Score,
		Seed,
	}
}
