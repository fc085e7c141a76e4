// Stand-in for the Nancy web framework (no registry here serves it), with only what part 004 calls:
// a module's POST routes, binding form fields to a request class, and a self host over
// HttpListener that builds the module for each request and answers the route's object as JSON.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace Nancy
{
    public class Request
    {
        public NameValueCollection Form = new NameValueCollection();
    }

    public class RouteBuilder
    {
        internal readonly Dictionary<string, Func<dynamic, dynamic>> Routes = new Dictionary<string, Func<dynamic, dynamic>>(StringComparer.OrdinalIgnoreCase);
        readonly string modulePath;

        internal RouteBuilder(string modulePath)
        {
            this.modulePath = modulePath;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { Routes[(modulePath + "/" + path).Replace("//", "/").TrimEnd('/')] = value; }
        }
    }

    public abstract class NancyModule
    {
        public Request Request { get; internal set; }
        public RouteBuilder Post { get; }

        protected NancyModule(string modulePath = "")
        {
            Post = new RouteBuilder(modulePath);
        }
    }
}

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        /// <summary>Sets each public property of a new T from the form field of its name, any case.</summary>
        public static T Bind<T>(this NancyModule module) where T : new()
        {
            T model = new T();
            foreach (PropertyInfo p in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                string key = module.Request.Form.AllKeys.FirstOrDefault(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase));
                if (key != null) p.SetValue(model, Convert.ChangeType(module.Request.Form[key], p.PropertyType));
            }
            return model;
        }
    }
}

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Type[] modules = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            })
            .Where(t => t.IsSubclassOf(typeof(NancyModule)) && !t.IsAbstract).ToArray();

        public NancyHost(params Uri[] baseUris)
        {
            foreach (Uri uri in baseUris) listener.Prefixes.Add(uri.ToString());
        }

        public void Start()
        {
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    Task.Run(() => Handle(context));
                }
            });
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                foreach (Type type in modules)
                {
                    NancyModule module = (NancyModule)Activator.CreateInstance(type);
                    Func<dynamic, dynamic> route;
                    if (context.Request.HttpMethod != "POST" || !module.Post.Routes.TryGetValue(path, out route)) continue;
                    module.Request = new Request { Form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd()) };
                    object result = route(null);
                    Write(response, 200, JsonSerializer.Serialize(result, result.GetType()));
                    return;
                }
                Write(response, 404, "{}");
            }
            catch (Exception e)
            {
                Write(response, 500, JsonSerializer.Serialize(e.Message));
            }
        }

        static void Write(HttpListenerResponse response, int status, string json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
