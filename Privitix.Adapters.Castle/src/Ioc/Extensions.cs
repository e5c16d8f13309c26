/*
 * Translates the library's own lifestyle enum into Castle's LifestyleType, mapping each of the
 * four named members to its same-named Castle counterpart.
 */
using Castle.Core;
using Privitix.Ioc;

namespace Privitix.Adapters.Castle.Ioc
{
    internal static class Extensions
    {
        public static LifestyleType ToCastleLifeStyleType(this LifeStyle lifeStyle)
        {
            switch (lifeStyle)
            {
                case LifeStyle.Undefined:
                    return LifestyleType.Undefined;
                case LifeStyle.Singleton:
                    return LifestyleType.Singleton;
                case LifeStyle.Thread:
                    return LifestyleType.Thread;
                case LifeStyle.Transient:
                    return LifestyleType.Transient;
                // Any value outside those four members, such as an out-of-range integer cast to
                // LifeStyle, falls back to Transient instead of throwing.
                default:
                    return LifestyleType.Transient;
            }
        }
    }
}
