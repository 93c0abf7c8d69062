/*
 * Answers SOAP 1.1 requests on an HttpListener prefix. After Start, a background thread takes each
 * request and hands it to the thread pool. There Handle reads the body as UTF-8, passes it to
 * Answer and writes back the resulting envelope, or a soap:Server fault with status 500 when
 * anything throws. Answer picks the first child of the Body element by local name and reads its
 * arguments by local name, where a missing parent gives an empty list or null. It queries the
 * shared EngineData and builds the reply with Wrap, in which only the wrapper element carries the
 * service namespace. Field drops null values and writes DateTime values in round-trip form. Log
 * writes share a lock on the listener, so concurrent requests append whole entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Axonivy.Stub
{
    /// <summary>
    /// SOAP 1.1 endpoint of the engine stand-in: reads the operation element of the request body and
    /// writes the wrapped response the generated clients expect (body members and their fields
    /// unqualified, wrapper in the service namespace). Unknown operations get a SOAP fault.
    /// </summary>
    public sealed class EngineServer : IDisposable
    {
        public const string HsNamespace = "http://addon.vendor.example/";
        public const string IvyNamespace = "http://addon.ws.ivy.ch/";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly EngineData data;
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        public EngineServer(EngineData data, string prefix)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            Prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        public string Prefix { get; private set; }

        /// <summary>When set, every request and answer is appended to this file.</summary>
        public string LogFile { get; set; }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "Axonivy.Stub" };
            thread.Start();
        }

        public void Dispose()
        {
            try { listener.Stop(); } catch (ObjectDisposedException) { }
            listener.Close();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string response;
            int status = 200;
            try
            {
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                response = Answer(body);
                if (LogFile != null)
                {
                    lock (listener) File.AppendAllText(LogFile, ctx.Request.Url + "\n" + body + "\n=> " + response + "\n\n");
                }
            }
            catch (Exception ex)
            {
                status = 500;
                response = Fault(ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(response);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }

        /// <summary>Answers one SOAP request envelope; public so tests can call it without HTTP.</summary>
        public string Answer(string requestEnvelope)
        {
            XElement envelope = XElement.Parse(requestEnvelope);
            XElement op = envelope.Elements().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault();
            if (op == null) throw new InvalidOperationException("SOAP body without an operation element");

            switch (op.Name.LocalName)
            {
                case "findTasks":
                    return Wrap(HsNamespace, "findTasksResponse", TaskResult(data.FindTasks(Values(op, "applications"), Value(op, "userName")), "tasks", "startTimeStamp"));
                case "findProcesses":
                    return Wrap(HsNamespace, "findProcessesResponse", ProcessResult(data.FindProcesses(Values(op, "applications"), Value(op, "userName"))));
                case "listWorkflowStarts":
                    return Wrap(HsNamespace, "listWorkflowStartsResponse", data.WebServiceStarts.Select(s => new XElement("workflows", s)).ToArray());
                case "startWorkflow":
                    data.Start(Value(op, "workflowName"), Value(op, "userName"), Values(op, "itemUris").ToArray(),
                        op.Elements("properties").ToDictionary(p => (string)p.Element("name") ?? string.Empty, p => (string)p.Element("value")),
                        Value(op, "extendedProperties"));
                    return Wrap(HsNamespace, "startWorkflowResponse");
                case "findTasksByCriteria":
                {
                    XElement criteria = op.Element("arg3");
                    int start = (int?)op.Element("arg1") ?? 0;
                    int count = (int?)op.Element("arg2") ?? int.MaxValue;
                    List<EngineTask> tasks = data.FindTasks(Values(criteria, "involvedApplications"), Value(criteria, "involvedUsername"));
                    return Wrap(IvyNamespace, "findTasksByCriteriaResponse", TaskResult(tasks.Skip(start).Take(count).ToList(), "ivyTasks", "startTimestamp"));
                }
                case "findProcessesStartsByCriteria":
                {
                    XElement criteria = op.Element("arg2");
                    List<EngineProcess> processes = data.FindProcesses(Values(criteria, "involvedApplications"), Value(criteria, "involvedUsername"));
                    return Wrap(IvyNamespace, "findProcessesStartsByCriteriaResponse", new XElement("result",
                        processes.Select(p => new XElement("processStarts",
                            Field("id", p.Id), Field("name", p.Name), Field("startLink", p.Link),
                            Field("description", p.Description), Field("fullRequestPath", p.FullRequestPath)))));
                }
                default:
                    throw new NotSupportedException("operation " + op.Name + " is not offered by the stand-in");
            }
        }

        private static XElement TaskResult(List<EngineTask> tasks, string elementName, string startName)
        {
            return new XElement("result", tasks.Select(t => new XElement(elementName,
                Field("activatorName", t.ActivatorName), Field("applicationName", t.ApplicationName),
                Field("caseCreatorUserName", t.CaseCreatorUserName), Field("caseDescription", t.CaseDescription),
                Field("caseId", t.CaseId), Field("caseName", t.CaseName), Field("casePriority", t.CasePriority),
                Field("caseStartTimestamp", t.CaseStartTimestamp), Field("caseState", t.CaseState),
                Field("description", t.Description), Field("displayDescriptionTemplate", t.DisplayDescriptionTemplate),
                Field(elementName == "tasks" ? "expiryPriority" : "expirePriority", t.ExpiryPriority),
                elementName == "tasks" ? Field("expiryTimestamp", t.ExpiryTimestamp) : null, Field("fullRequestPath", t.FullRequestPath),
                Field("id", t.Id), Field("name", t.Name), Field("priority", t.Priority),
                Field(startName, t.StartTimestamp), Field("state", t.State),
                Field("workerFullName", t.WorkerFullName), Field("workerUserName", t.WorkerUserName))));
        }

        private static XElement ProcessResult(List<EngineProcess> processes)
        {
            return new XElement("result", processes.Select(p => new XElement("processes",
                Field("id", p.Id), Field("name", p.Name), Field("displayName", p.DisplayName),
                Field("link", p.Link), Field("description", p.Description))));
        }

        private static XElement Field(string name, object value)
        {
            if (value == null) return null;
            if (value is DateTime d) return new XElement(name, XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind));
            return new XElement(name, value);
        }

        private static List<string> Values(XElement parent, string name)
        {
            return parent == null ? new List<string>() : parent.Elements().Where(e => e.Name.LocalName == name).Select(e => e.Value).ToList();
        }

        private static string Value(XElement parent, string name)
        {
            return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        }

        private static string Wrap(string ns, string wrapper, params object[] content)
        {
            XNamespace soap = SoapNamespace;
            XNamespace svc = ns;
            var doc = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapNamespace),
                new XElement(soap + "Body", new XElement(svc + wrapper, content)));
            return doc.ToString(SaveOptions.DisableFormatting);
        }

        private static string Fault(string message)
        {
            XNamespace soap = SoapNamespace;
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapNamespace),
                new XElement(soap + "Body", new XElement(soap + "Fault",
                    new XElement("faultcode", "soap:Server"), new XElement("faultstring", message)))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
