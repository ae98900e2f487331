// Stands in for PixCraft's contact-us server, which can't be had: PanelContactUs posts a form field "message"
// to it. This one receives each post on this machine, prints it (or hands it to a test) and answers 200 OK.
// Run: dotnet run stubs/ContactServer/ContactServer.cs [PREFIX]   (default http://localhost:53921/)
#if !CONTACT_SERVER_LIBRARY
var prefix = args.Length > 0 ? args[0] : PixCraft.Stubs.ContactServer.DefaultPrefix;
PixCraft.Stubs.ContactServer.Start(prefix, m => System.Console.WriteLine("Message received:" + System.Environment.NewLine + m));
System.Console.WriteLine("Contact server listening on " + prefix + " (Ctrl+C to stop)");
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
#endif

namespace PixCraft.Stubs
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>A tiny HTTP receiver for the contact-us form posts.</summary>
    public static class ContactServer
    {
        public const string DefaultPrefix = "http://localhost:53921/";

        /// <summary>Listens on the prefix; each post's "message" field goes to the action.</summary>
        public static HttpListener Start(string prefix, Action<string> received)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    received(System.Web.HttpUtility.ParseQueryString(body)["message"] ?? body);
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
