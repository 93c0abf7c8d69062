using System;
using System.Runtime.Serialization;
using Nornenia;

namespace workplace.server.docdeskmodule {

	/// <summary>Exception für das Löschen von Dokumenten</summary>
	[Serializable]
	public class DeletingDocumentsException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public DeletingDocumentsException() : base ( )
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public DeletingDocumentsException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public DeletingDocumentsException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public DeletingDocumentsException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public DeletingDocumentsException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class DeletingDocumentsException
}
