/*
 * Exposes a file-to-text converter as a WCF service over a named pipe and/or HTTP, and builds the
 * matching client channel factories. FileToTextHost wraps one converter, logs each call, limits
 * Extract to files under its temp folder and turns exceptions into FileToTextFault faults.
 * FileToTextHostWcf collects the endpoint addresses through AddNamedPipe and AddHttp, then
 * StartHosting loads the converter from the config file and opens a ServiceHost on those
 * addresses. When a client calls Shutdown, the host raises ShutDownEvent, and FileToTextHostWcf
 * stops hosting and ends the process.
 */
using inPoint.Fulltext.API;
using inPoint.Fulltext.API.FileToText;
using inPoint.Fulltext.Config;
using log4net;
using static Nornenia.NorneniaStopWatch;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.Text;

using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace inPoint.Fulltext.FileToText
{
    /// <summary>
    /// Single instance with Multiple concurrency means one FileToTextHost object serves every call
    /// at the same time, so its fields are shared by all concurrent requests; this is also what
    /// lets StartHosting pass a ready-made instance to ServiceHost.
    /// </summary>
    [ServiceBehavior(Namespace = "http://www.vendor.example/webservices/inPoint/Fulltext",
                    InstanceContextMode = InstanceContextMode.Single,
                    ConcurrencyMode = ConcurrencyMode.Multiple)]
    class FileToTextHost : IFileToText
    {
        /// <summary>
        /// The converter every operation delegates to; Shutdown sets it to null, so later calls
        /// fail and come back to the client as faults.
        /// </summary>
        IFileToText fullTextConvert;
        // The folder of the files to convert (the configured tempDir); Extract reads no file outside it.
        string tempDir;

        static readonly ILog log = LogManager.GetLogger("inPoint.Fulltext.FileToText.FileToTextHost");
        static readonly SwLog norneniaLog = new SwLog("inPoint.Fulltext.FileToText.FileToTextHost");

        public static NetNamedPipeBinding CreateNamedPipeBinding()
        {
            // No transport security, at most 10 connections, streamed responses, int.MaxValue size
            // limits and a 15-minute send timeout so large extractions are not cut off.
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                MaxConnections = 10,
                Namespace = "http://www.vendor.example/webservices/inPoint/Fulltext",
                TransferMode = TransferMode.StreamedResponse,
                ReaderQuotas =
                {
                    MaxStringContentLength = 2147483647,
                },
                MaxReceivedMessageSize = 2147483647,
                SendTimeout = TimeSpan.FromMinutes(15)
            };
        }

        public static WSHttpBinding CreateWSHttpBinding()
        {
            // The UTF-8 encoder drops characters it cannot encode instead of failing, while
            // decoding invalid bytes throws.
            return new WSHttpBinding(SecurityMode.None)
            {
                TextEncoding = System.Text.Encoding.GetEncoding("utf-8", new System.Text.EncoderReplacementFallback(""), new System.Text.DecoderExceptionFallback()),
                MessageEncoding = WSMessageEncoding.Text,
                ReaderQuotas =
                {
                    MaxStringContentLength = 2147483647,
                },
                MaxReceivedMessageSize = 2147483647,
                SendTimeout = TimeSpan.FromMinutes(15),
            };
        }

        public static System.ServiceModel.ChannelFactory<IFileToText> CreateChannelFactory(string uri)
        {
            return CreateChannelX<IFileToText>(uri);
        }

        public static System.ServiceModel.ChannelFactory<IFileToTextAsync> CreateChannelFactoryAsync(string uri)
        {
            return CreateChannelX<IFileToTextAsync>(uri);
        }

        /// <summary>
        /// Picks the binding from the URI scheme, ignoring case; a URI that starts with neither
        /// "net.pipe" nor "http" yields null.
        /// </summary>
        static System.ServiceModel.ChannelFactory<InterfaceType> CreateChannelX<InterfaceType>(string uri)
        {
            ChannelFactory<InterfaceType> result = null;
            if (uri.StartsWith("net.pipe", StringComparison.InvariantCultureIgnoreCase))
            {
                result = new ChannelFactory<InterfaceType>(CreateNamedPipeBinding(), new EndpointAddress(uri));
            }
            if (uri.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                result = new ChannelFactory<InterfaceType>(CreateWSHttpBinding(), new EndpointAddress(uri));
            }
            return result;
        }

        /// <summary>
        /// tempDir stays null here, so Extract performs no folder check for a converter passed in
        /// this way.
        /// </summary>
        public FileToTextHost(IFileToText converter)
        {
            fullTextConvert = converter;
        }

        public FileToTextHost(FileTypePredefined filterType, string fullQualifiedName, IDictionary<string, string> filterParameter)
        {
            fullTextConvert = FileToTextManager.CreateConverterLocal(filterType, fullQualifiedName, filterParameter);
            // If filterParameter is null or has no TempDir key, tempDir ends up null and the
            // folder check in Extract is off.
            filterParameter?.TryGetValue(KnownArguments.TempDir.ToString(), out tempDir);
        }

        #region IFileToText Members

        public void Init(IDictionary<string, string> arguments)
        {
            log.Info(() => "Init: arguments='" + arguments.ToStringEx() + "'");
            try
            {
                fullTextConvert.Init(arguments);
            }
            catch (Exception ex)
            {
                log.Exception(ex, "Init: arguments='" + arguments.ToStringEx() + "'");
                // Any exception, including one from logging, is rethrown as a fault carrying its
                // HResult, message, full text and the operation name.
                throw FileToTextFault.CreateFaultExMessage(ex.HResult, ex.Message, ex.ToString(), false, "Init");
            }
        }

        public ExtractInfo Extract(string filePath, List<string> supportedExtensions)
        {
            log.Info(() => "Extract: filePath='" + filePath.ToStringEx()
                + "', supportedExtensions='" + supportedExtensions.ToStringEx() + "'");
            try
            {
                // Both paths are made absolute, and a separator is appended to the folder.
                // Example: with tempDir "C:\Temp\", "C:\Temp\a.doc" passes, while "C:\TempX\a.doc"
                // and "C:\Temp\..\a.doc" (which resolves to "C:\a.doc") are rejected. The
                // comparison ignores case.
                if (tempDir != null && !System.IO.Path.GetFullPath(filePath).StartsWith(System.IO.Path.GetFullPath(tempDir).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new UnauthorizedAccessException("The file '" + filePath + "' is not in the folder of the converter.");
                }
                return fullTextConvert.Extract(filePath, supportedExtensions);
            }
            catch (FaultException<FileToTextFault> fault)
            {
                log.Exception(fault, "Extract: filePath='" + filePath.ToStringEx()
                    + "', supportedExtensions='" + supportedExtensions.ToStringEx() + "'");
                // A fault already raised by the converter is passed on unchanged rather than
                // wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                log.Exception(ex, "Extract: filePath='" + filePath.ToStringEx()
                    + "', supportedExtensions='" + supportedExtensions.ToStringEx() + "'");
                // The UnauthorizedAccessException from the folder check also ends up here and
                // reaches the client as a fault.
                throw FileToTextFault.CreateFaultExMessage(ex.HResult, ex.Message, ex.ToString(), false, "Extract");
            }
        }

        public event EventHandler ShutDownEvent;
        public void Shutdown()
        {
            log.Info("Shutdown");
            try
            {
                // Because the field is cleared after the first Shutdown, a repeated Shutdown skips
                // the converter but still raises ShutDownEvent.
                if (fullTextConvert != null)
                {
                    fullTextConvert.Shutdown();
                    fullTextConvert = null;
                }

                if (ShutDownEvent != null)
                {
                    ShutDownEvent(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex, "Shutdown");
                throw FileToTextFault.CreateFaultExMessage(ex.HResult, ex.Message, ex.ToString(), false, "Shutdown");
            }
        }
        #endregion // IFileToText Members
    }


    public partial class FileToTextHostWcf
    {
        public class ConverterSettings
        {
            /// <summary>
            /// Http and Pipe choose which endpoints ConfigureAndStartHosting adds; Name is used
            /// both as the pipe-name suffix and as the HTTP path.
            /// </summary>
            public bool Http;
            public bool Pipe;

            public string Name;
            public int Port;
            public string ConfigFile;
            public string ConverterName;
            public string Extensions;
            public bool KeepTempFiles;
        }

        static readonly ILog log = LogManager.GetLogger("inPoint.Fulltext.FileToText.FileToTextHostWcf");
        const string uriPipeRoot = "net.pipe://localhost/IFileToTextRemote";
        const string uriHttpRoot = "http://localhost/IFileToTextRemote";

        Uri uriPipe;
        Uri uriHttp;
        ServiceHost sh;
        FileToTextHost fth;

        public static Uri CreateNamedPipeUri(string name)
        {
            if (name == null)
            {
                return new Uri(uriPipeRoot);
            }
            return new Uri(uriPipeRoot + "_" + name);
        }

        public static Uri CreateHttpUri(int port, string path)
        {
            UriBuilder result = new UriBuilder(uriHttpRoot);
            result.Port = port;
            if (!string.IsNullOrEmpty(path))
            {
                result.Path += "/" + path;
            }
            return result.Uri;
        }

        /// <summary>
        /// Stores the address for StartHosting to use, so it must be called before StartHosting.
        /// </summary>
        public string AddNamedPipe(string name)
        {
            uriPipe = CreateNamedPipeUri(name);
            return uriPipe.AbsoluteUri;
        }

        public string AddHttp(int port, string path)
        {
            uriHttp = CreateHttpUri(port, path);
            return uriHttp.AbsoluteUri;
        }

        /// <summary>
        /// Records the addresses first because StartHosting reads uriPipe and uriHttp when it
        /// builds the host; returns the absolute URIs in the order pipe, then HTTP.
        /// </summary>
        public string[] ConfigureAndStartHosting(ConverterSettings settings)
        {
            List<string> result = new List<string>();

            // Server
            if (settings.Pipe)
            {
                result.Add(AddNamedPipe(settings.Name));
            }
            if (settings.Http)
            {
                result.Add(AddHttp(settings.Port, settings.Name));
            }

            // Start
            StartHosting(settings.ConfigFile, settings.ConverterName, settings.Extensions, settings.KeepTempFiles);

            return result.ToArray();
        }

        public void StopHosting()
        {
            // Clears the instance before closing the host.
            if ((fth as IDisposable) != null)
                ((IDisposable)fth).Dispose();
            fth = null;

            if (sh != null)
            {
                try
                {
                    // Waits up to 15 seconds for a graceful close and aborts on timeout; any other
                    // exception propagates and leaves sh set.
                    sh.Close(TimeSpan.FromSeconds(15));
                }
                catch (TimeoutException)
                {
                    sh.Abort();
                }
                sh = null;
            }
        }

        public void StartHosting(string configFile, string converterName, string extensions, bool keepTempFiles)
        {
            log.Debug(() => "StartHosting: configFile='" + configFile.ToStringEx() + "', converterName='" + converterName.ToStringEx()
                + "', extensions='" + extensions.ToStringEx() + "'");
            FulltextIndexer config = FulltextIndexer.LoadFromFile(configFile);
            // The converter is chosen from the loaded config by name and extensions, and its
            // filter parameters are built from the config's TempDir and keepTempFiles.
            ConverterSetting converter = config.GetConverterSetting(converterName, extensions);
            log.Debug(() => "StartHosting: converter='" + converter.ToStringEx() + "'");
            fth = new FileToTextHost(converter.FilterType, converter.FullQualifiedName, converter.GetFilterParameter(config.TempDir, keepTempFiles));
            // Links the host's Shutdown operation to the handler below, which stops hosting and
            // exits the process.
            fth.ShutDownEvent += new EventHandler(ShutDownEvent);

            // Open host
            List<Uri> uris = new List<Uri>();
            if (uriPipe != null)
                uris.Add(uriPipe);
            if (uriHttp != null)
                uris.Add(uriHttp);

            sh = new ServiceHost(fth, uris.ToArray());
            if (uris.Count > 0)
            {
                // A metadata behavior is added only when at least one address exists, and
                // SetPolicyVersion15 is applied to it before it is attached.
                ServiceMetadataBehavior smb = sh.Description.Behaviors.Find<ServiceMetadataBehavior>();
                if (smb == null)
                {
                    smb = new ServiceMetadataBehavior();
                }
                SetPolicyVersion15(smb);
                sh.Description.Behaviors.Add(smb);
            }

            if (uriPipe != null)
            {
                sh.AddServiceEndpoint(typeof(IFileToText), FileToTextHost.CreateNamedPipeBinding(), uriPipe);
                // The relative "mex" address resolves against the base address of the same scheme,
                // so each transport gets its own metadata endpoint.
                sh.AddServiceEndpoint("IMetadataExchange",
                                            System.ServiceModel.Description.MetadataExchangeBindings.CreateMexNamedPipeBinding(), "mex");
            }
            if (uriHttp != null)
            {
                sh.AddServiceEndpoint(typeof(IFileToText), FileToTextHost.CreateWSHttpBinding(), uriHttp);
                sh.AddServiceEndpoint("IMetadataExchange",
                                            System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
            }

            sh.Open();
        }

        void ShutDownEvent(object sender, EventArgs e)
        {
            // Runs on a separate task so the Shutdown call that raised the event can return,
            // instead of waiting inside the service while its own host is closed; the process then
            // exits with code 0.
            Task.Run(() =>
                {
                    StopHosting();
                    System.Environment.Exit(0);
                });
        }
    }
}
