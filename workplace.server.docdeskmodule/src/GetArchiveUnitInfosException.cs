using System;
using System.Runtime.Serialization;
using Nornenia;

namespace workplace.server.docdeskmodule {

	/// <summary>Exception für das Holen von ArchiveUnitInfos</summary>
	[Serializable]
	public class GetArchiveUnitInfosException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public GetArchiveUnitInfosException() : base ( )
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public GetArchiveUnitInfosException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public GetArchiveUnitInfosException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public GetArchiveUnitInfosException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public GetArchiveUnitInfosException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class GetArchiveUnitInfosException
}
