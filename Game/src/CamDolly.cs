/*
 * Plays a scripted camera shot: it spawns a debug train on the track of one fixed grid cell, calls
 * Time25 on the scene's time controller, then starts the attached PlayableDirector.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.Playables;


public class CamDolly : MonoBehaviour
{
    private Game.Board.BoardTrack GetBoardTrackFromGrid(int column, int row)
    {
        return Ctx.Deps.GameGrid.GetGridCell(column, row).GetBoardTrack();
    }

    private void SpawnTrain(int column, int row)
    {
        Game.Board.BoardTrack boardTrack = GetBoardTrackFromGrid(column, row);

        Ctx.Deps.GameControllers.TrainController.SpawnDebugTrain(boardTrack.Track);
    }

    public void PlayCamAnimation()
    {
        SpawnTrain(39, 32);
        FindObjectOfType<Game.Time.TimeController>().Time25();

        GetComponent<PlayableDirector>().Play();
    }
}
