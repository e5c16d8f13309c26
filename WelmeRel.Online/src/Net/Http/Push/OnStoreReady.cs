/*
 * Callback signature that takes no arguments and returns nothing.
 */
namespace WelmeRel.Online.Net.Http.Push
{
    public delegate void OnStoreReady();
}
