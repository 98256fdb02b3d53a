// Stand-in for Nancy's bootstrapper (Nancy, Nancy.Bootstrapper, Nancy.Conventions, Nancy.TinyIoc):
// finds the modules in the assembly catalog, builds one per request from the container, and serves
// static content from the directories added to the conventions under the root path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.TinyIoc;

namespace Nancy
{
    public interface IAssemblyCatalog
    {
        IReadOnlyCollection<Assembly> GetAssemblies();
    }

    public interface IRootPathProvider
    {
        string GetRootPath();
    }

    public abstract class DefaultNancyBootstrapper
    {
        private readonly TinyIoCContainer _container = new();
        private readonly NancyConventions _conventions = new();
        private List<Type> _moduleTypes;
        private string _rootPath;

        protected abstract IAssemblyCatalog AssemblyCatalog { get; }

        protected abstract IRootPathProvider RootPathProvider { get; }

        protected virtual void ConfigureConventions(NancyConventions nancyConventions)
        {
        }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
        }

        internal void Initialise()
        {
            _rootPath = RootPathProvider.GetRootPath();
            _moduleTypes = AssemblyCatalog.GetAssemblies()
                .SelectMany(LoadableTypes)
                .Where(x => x != null && !x.IsAbstract && typeof(NancyModule).IsAssignableFrom(x))
                .ToList();
            ConfigureApplicationContainer(_container);
            ConfigureConventions(_conventions);
            ApplicationStartup(_container, new Pipelines());
        }

        internal Response Handle(Request request)
        {
            if (request.Method == "GET" && StaticContent(request.Path) is { } file)
                return file;

            foreach (var moduleType in _moduleTypes)
            {
                var module = (NancyModule)_container.Construct(moduleType);
                var route = module.Routes.FirstOrDefault(x => x.Matches(request));
                if (route == null)
                    continue;

                module.Request = request;
                // The action always gets an empty dictionary here, unlike Nancy, which passes the
                // parameters captured from the route.
                var result = route.Action(new DynamicDictionary());
                return result as Response ?? Response.FromText(result?.ToString(), "text/html; charset=utf-8");
            }

            // When no route matches, null is returned and the OWIN chain goes on to the next
            // middleware, whereas Nancy itself answers such a request with 404.
            return null;
        }

        private Response StaticContent(string path)
        {
            foreach (var directory in _conventions.StaticContentsConventions.Directories)
            {
                var requested = "/" + directory.Key.Trim('/');
                if (!path.StartsWith(requested, StringComparison.OrdinalIgnoreCase))
                    continue;

                var contentRoot = Path.GetFullPath(Path.Combine(_rootPath, directory.Value));
                var file = Path.GetFullPath(Path.Combine(contentRoot, path.Substring(requested.Length).TrimStart('/')));
                if (!file.StartsWith(contentRoot + Path.DirectorySeparatorChar) || !File.Exists(file))
                    continue;

                var bytes = File.ReadAllBytes(file);
                return new Response { ContentType = ContentType(file), Contents = stream => stream.Write(bytes, 0, bytes.Length) };
            }

            return null;
        }

        /// <summary>
        /// Only these extensions get a specific content type here, and Nancy's own MIME table
        /// covers many more.
        /// </summary>
        private static string ContentType(string file) => Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".html" or ".htm" => "text/html; charset=utf-8",
            ".css" => "text/css",
            ".js" => "application/javascript",
            ".png" => "image/png",
            ".ico" => "image/x-icon",
            ".svg" => "image/svg+xml",
            _ => "application/octet-stream"
        };

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types;
            }
        }

        /// <summary>
        /// This Pipelines has no hooks, so ApplicationStartup cannot add before-request or
        /// after-request handlers as it can with Nancy's IPipelines.
        /// </summary>
        private class Pipelines : IPipelines
        {
        }
    }
}

namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
    }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        public StaticContentsConventions StaticContentsConventions { get; } = new();
    }

    public class StaticContentsConventions
    {
        internal readonly List<KeyValuePair<string, string>> Directories = new();

        public void AddDirectory(string requestedPath, string contentPath)
        {
            Directories.Add(new KeyValuePair<string, string>(requestedPath, contentPath));
        }
    }
}

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
        private readonly Dictionary<Type, object> _instances = new();

        public void Register<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        internal object Construct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(x => x.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = parameters.Select(x => Resolve(x.ParameterType)).ToArray();
                if (arguments.All(x => x != null))
                    return constructor.Invoke(arguments);
            }

            throw new InvalidOperationException($"Unable to resolve the constructor arguments of {type.FullName}");
        }

        /// <summary>
        /// Only registered instances are resolved here, falling back to any registered instance of
        /// a compatible type; Nancy's TinyIoC would instead construct unregistered concrete types.
        /// </summary>
        private object Resolve(Type type) =>
            _instances.TryGetValue(type, out var instance) ? instance : _instances.Values.FirstOrDefault(type.IsInstanceOfType);
    }
}
