using System;
using System.Runtime.Serialization;
using Nornenia;

namespace workplace.server.docdeskmodule {

	/// <summary>Exception für das Loeschen von Dokumenten (Nutzung von Nornenia)</summary>
	[Serializable]
	public class DeleteNorneniaDocumentsException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public DeleteNorneniaDocumentsException() : base ( )
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public DeleteNorneniaDocumentsException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public DeleteNorneniaDocumentsException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public DeleteNorneniaDocumentsException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public DeleteNorneniaDocumentsException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class DeleteNorneniaDocumentsException
}
