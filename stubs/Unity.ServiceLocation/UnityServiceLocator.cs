// Stand-in for the Unity.ServiceLocation package (not served here): a CommonServiceLocator adapter that
// hands every request on to the served Unity container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;

namespace Unity.ServiceLocation
{
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        readonly IUnityContainer container;

        public UnityServiceLocator(IUnityContainer container) => this.container = container;

        protected override object DoGetInstance(Type serviceType, string key) => container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => container.ResolveAll(serviceType);
    }
}
