// Stand-in for the Owin package (Owin.dll), which NuGet does not serve here: only IAppBuilder. As a
// project named Owin at version 1.0.0 it also satisfies the served Microsoft.Owin's dependency at restore.
using System;
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);

        object Build(Type returnType);

        IAppBuilder New();
    }
}
