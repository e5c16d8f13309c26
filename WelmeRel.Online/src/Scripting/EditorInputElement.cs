/*
 * Kinds of editor input control, from None (0) to Checkbox (5).
 */
namespace WelmeRel.Online.Scripting
{
    public enum EditorInputElement
    {
        None = 0,
        Input = 1,
        TextArea = 2,
        Select = 3,
        Extern = 4,
        Checkbox = 5
    }
}
