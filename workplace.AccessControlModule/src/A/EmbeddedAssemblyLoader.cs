/*
 * Serves assembly and resource lookups that the runtime cannot satisfy from an assembly carried as
 * a manifest resource inside the executing assembly. The static constructor hooks both AppDomain
 * events before it calls Assembly.Load on the embedded name. That load then reaches
 * OnAssemblyResolve, which decodes the resource bytes and loads them. Later resource lookups are
 * answered from the resulting assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace A{
    // Klasa
    internal class EmbeddedAssemblyLoader{
        static readonly Assembly embeddedAssembly;

        // Inicializálási kód
        static EmbeddedAssemblyLoader(){
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string embeddedName = GetEmbeddedName(executingAssembly);
            embeddedAssembly = Assembly.Load(embeddedName);
        }


        // Konstruktor
        public EmbeddedAssemblyLoader(){
        }


        /// <summary>
        /// The body is empty; calling any static member runs the static constructor first, so this
        /// call is enough to install the handlers.
        /// </summary>
        internal static void Initialize(){}
		
		
        // Eseménykezelő az AssemblyResolve eseményhez
        static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args){
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string embeddedName = GetEmbeddedName(executingAssembly);
            // args.Name is a full display name, so a prefix match on the short name plus '&' is
            // used.
            if (args.Name.StartsWith(embeddedName)){
                Stream resourceStream = executingAssembly.GetManifestResourceStream(embeddedName);
                byte[] assemblyBytes = ResourceDecoder.Decode(97, resourceStream);
                return Assembly.Load(assemblyBytes);
            }
            return null;
        }


        // Egy segédfüggvény
        static string GetEmbeddedName(Assembly assembly){
            string embeddedName = assembly.FullName;
            int commaIndex = embeddedName.IndexOf(',');
            if (commaIndex >= 0){
                embeddedName = embeddedName.Substring(0, commaIndex);
            }
            return embeddedName + '&';
        }  

		
        // Eseménykezelő az ResourceResolve eseményhez
        static Assembly OnResourceResolve(object sender, ResolveEventArgs args){
            // Before the static constructor has stored the embedded assembly, the field is null
            // and the handler returns null.
            if (embeddedAssembly != null){
                string[] resourceNames = embeddedAssembly.GetManifestResourceNames();
                foreach(string name in resourceNames){
                    if (name == args.Name){
                        return embeddedAssembly;
                    }
                }
                return null;
            }
            return embeddedAssembly;
        }
		
    }

}
