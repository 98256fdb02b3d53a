// Stand-in for Nancy's modules and responses (Nancy, Nancy.Responses): routes added with Get/Post,
// the request with its form fields, and the responses WebAdminModule answers with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Nancy
{
    public abstract class NancyModule
    {
        internal readonly List<Route> Routes = new();

        public Request Request { get; internal set; }

        public ResponseFormatter Response { get; } = new();

        public void Get(string path, Func<dynamic, object> action)
        {
            Routes.Add(new Route("GET", path, action));
        }

        public void Post(string path, Func<dynamic, object> action)
        {
            Routes.Add(new Route("POST", path, action));
        }

        internal class Route
        {
            public Route(string method, string path, Func<dynamic, object> action)
            {
                Method = method;
                Path = path;
                Action = action;
            }

            public string Method { get; }
            public string Path { get; }
            public Func<dynamic, object> Action { get; }

            /// <summary>
            /// Paths are compared as whole strings after trimming slashes, so a pattern such as
            /// /client/{id} matches only that literal text, whereas Nancy matches {id} against any
            /// segment.
            /// </summary>
            public bool Matches(Request request) =>
                Method == request.Method && string.Equals(Normalize(Path), Normalize(request.Path), StringComparison.OrdinalIgnoreCase);

            private static string Normalize(string path) => "/" + path.Trim('/');
        }
    }

    public class Request
    {
        public Request(string method, string path, DynamicDictionary form)
        {
            Method = method;
            Path = path;
            Form = form;
        }

        public string Method { get; }

        public string Path { get; }

        public dynamic Form { get; }
    }

    public class DynamicDictionary
    {
        private readonly Dictionary<string, string> _values = new(StringComparer.OrdinalIgnoreCase);

        public dynamic this[string name] =>
            new DynamicDictionaryValue(_values.TryGetValue(name, out var value) ? value : null);

        internal void Add(string name, string value)
        {
            _values[name] = value;
        }
    }

    public class DynamicDictionaryValue
    {
        internal DynamicDictionaryValue(string value)
        {
            Value = value;
        }

        internal string Value { get; }

        public bool HasValue => Value != null;

        public override string ToString() => Value;

        public static implicit operator string(DynamicDictionaryValue value) => value.Value;

        public static implicit operator int(DynamicDictionaryValue value) =>
            value.HasValue ? int.Parse(value.Value, CultureInfo.InvariantCulture) : default;

        public static implicit operator bool(DynamicDictionaryValue value) =>
            value.HasValue && (value.Value.Equals("on", StringComparison.OrdinalIgnoreCase) || bool.Parse(value.Value));

        public static implicit operator Guid(DynamicDictionaryValue value) =>
            value.HasValue ? Guid.Parse(value.Value) : default;
    }

    public class Response
    {
        public int StatusCode { get; set; } = 200;

        public string ContentType { get; set; } = "text/html; charset=utf-8";

        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public Action<Stream> Contents { get; set; } = _ => { };

        internal static Response FromText(string text, string contentType)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            return new Response { ContentType = contentType, Contents = stream => stream.Write(bytes, 0, bytes.Length) };
        }
    }

    public class ResponseFormatter
    {
        public Response AsRedirect(string location, Responses.RedirectResponse.RedirectType type = Responses.RedirectResponse.RedirectType.SeeOther) =>
            new Responses.RedirectResponse(location, type);

        public Response AsText(string contents) => Response.FromText(contents, "text/plain; charset=utf-8");
    }
}

namespace Nancy.Responses
{
    public class RedirectResponse : Response
    {
        public enum RedirectType
        {
            Permanent,
            Temporary,
            SeeOther
        }

        public RedirectResponse(string location, RedirectType type = RedirectType.SeeOther)
        {
            StatusCode = type switch
            {
                RedirectType.Permanent => 301,
                RedirectType.Temporary => 307,
                _ => 303
            };
            Headers["Location"] = location;
        }
    }
}
