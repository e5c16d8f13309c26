/*
 * Declares a contract for loading state from a string and producing one.
 */
namespace WelmeRel.Jalneria.Camera
{
    public interface IOperationState
    {
        void ParseSateString(string strStateString);

        string ReturnStateString();
    }
}
