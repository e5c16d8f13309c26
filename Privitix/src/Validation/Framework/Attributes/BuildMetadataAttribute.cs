/*
 * An attribute with no members or arguments, which can serve only as a marker.
 */
using System;

namespace Privitix.Validation.Framework.Attributes
{
    public class BuildMetadataAttribute : Attribute  
    {
    }
}
