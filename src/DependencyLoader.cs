/*
 * Builds a new Autofac container on each Configure call. The user definition factory and the logon
 * requester are created fresh per resolve, while the user definition service is one instance
 * shared within that container and resolvable by its interface or its own type.
 */
using Autofac;

namespace CALRIRIX.Business;

public static class DependencyLoader
{
    private static bool _isLoaded;

    public static IContainer Configure()
    {
        // patch work to resolve several registered types.. must be called first before any registering
        if (!_isLoaded) _isLoaded = true;

        var builder = new ContainerBuilder();

        builder.RegisterType<UserDefinition_ClassFactory>().As<IUserDefinition_ClassFactory>().InstancePerDependency();
        builder.RegisterType<LocalMessageUserDefinitionFixLogonRequester>()
            .As<ILocalMessageUserDefinitionFixLogonRequester>().InstancePerDependency();
        builder.RegisterType<UserDefinitionService>().As<IUserDefinitionService>().AsSelf().SingleInstance();

        return builder.Build();
    }
}
