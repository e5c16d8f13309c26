/*
 * Looks up component names and descriptors by service type, and the service type by component
 * name. The generic overload takes the service as a type argument instead of a Type.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Ioc
{
    public interface IComponentNameProvider
    {
        IEnumerable<string> GetAllComponentNamesByService<TService>();

        IEnumerable<string> GetAllComponentNamesByService( Type tService );

        Type GetServiceTypeByComponentName( string sComponentName );

        IEnumerable<ComponentDescriptor> GetComponentDescriptorsByService(Type tService);
    }
}
