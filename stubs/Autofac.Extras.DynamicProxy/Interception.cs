// Stand-in for Autofac.Extras.DynamicProxy, which NuGet doesn't serve here: the [Intercept] attribute and
// EnableInterfaceInterceptors() for Autofac registrations, built on Castle.Core's ProxyGenerator.
using Autofac.Builder;
using Autofac.Core.Resolving.Pipeline;
using Castle.DynamicProxy;
using System;
using System.Linq;

namespace Autofac.Extras.DynamicProxy
{
    /// <summary>
    /// Names an interceptor, resolved from the container, for the calls to the class it marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class InterceptAttribute : Attribute
    {
        public InterceptAttribute(Type interceptorService)
        {
            InterceptorService = interceptorService;
        }

        public Type InterceptorService { get; }
    }

    public static class RegistrationExtensions
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>
        /// Each instance the registration makes is handed on as a proxy of its public interfaces whose calls
        /// go through the interceptors its [Intercept] attributes name, in their order.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> EnableInterfaceInterceptors<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            registration.ConfigurePipeline(pipeline => pipeline.Use(PipelinePhase.Activation, (context, next) =>
            {
                next(context);
                var type = context.Instance.GetType();
                var interfaces = type.GetInterfaces().Where(i => i.IsPublic || i.IsNestedPublic).ToArray();
                var interceptors = type.GetCustomAttributes(typeof(InterceptAttribute), true)
                    .Concat(interfaces.SelectMany(i => i.GetCustomAttributes(typeof(InterceptAttribute), true)))
                    .Cast<InterceptAttribute>()
                    .Select(a => (IInterceptor)context.Resolve(a.InterceptorService))
                    .ToArray();
                if (interfaces.Length > 0 && interceptors.Length > 0)
                {
                    context.Instance = Generator.CreateInterfaceProxyWithTarget(interfaces[0], interfaces.Skip(1).ToArray(), context.Instance, interceptors);
                }
            }));
            return registration;
        }
    }
}
