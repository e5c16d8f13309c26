/*
 * Declares a contract for tracking a picture fetch: a name, a step, requested and last piece
 * indexes, a total piece count and a change time.
 */
using System;



namespace WelmeRel.Jalneria.Camera
{
    public interface IGetPictureState
    {
        string Name { get; set; }

        GetPictureSteps Step { get; set; }

        int LastRequestedIndex { get; set; }

        DateTime LastChange { get; set; }

        int TotalPieces { get; set; }

        int LastIndex  { get; set; }
    }

    public enum GetPictureSteps {NotStarted, Running, Ready, AlreadyExists }
}
