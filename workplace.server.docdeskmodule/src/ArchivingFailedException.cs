using System;
using System.Runtime.Serialization;
using Nornenia;

namespace workplace.server.docdeskmodule {

	/// <summary>Exception für ein beim Archivieren gescheitertes Dokument (Sammelexception)</summary>
	[Serializable]
	public class ArchivingFailedException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public ArchivingFailedException() : base ( )
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public ArchivingFailedException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public ArchivingFailedException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public ArchivingFailedException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor </summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public ArchivingFailedException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class ArchivingFailedException
}
