/*
 * Loads a locale resource of type TResource from a file path.
 */
using System;

namespace Privitix.Localization
{
    public interface ILocaleResourceFile<TResource> where TResource : ILocaleResource
    {
        TResource LoadResource(String strFilePath);
    }
}
