/*
 * Declares an abstract TagWriter here that adds nothing to Privitix.Directory.TagWriter.
 */
using Privitix.Directory;
using System;

namespace WelmeRel.Online.Directory
{
    [Obsolete("Use: Privitix.Directory.TagWriter")]
    public abstract class TagWriter : Privitix.Directory.TagWriter
    {
        protected TagWriter() { }
    }
}
