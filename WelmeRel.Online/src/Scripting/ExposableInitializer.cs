/*
 * Parameterless factory delegate that returns an Exposable.
 */
namespace WelmeRel.Online.Scripting
{
    public delegate Exposable ExposableInitializer();
}
