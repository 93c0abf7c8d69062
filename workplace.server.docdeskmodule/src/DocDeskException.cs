using System;
using System.Runtime.Serialization;
using Nornenia;

namespace workplace.server.docdeskmodule {

	/// <summary>Generelle Ausnahme</summary>
	[Serializable]
	public class DocDeskException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public DocDeskException() : base ( )
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public DocDeskException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public DocDeskException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public DocDeskException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public DocDeskException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class DocDeskException

	/// <summary>Ausnahme wenn der Benutzer keine Objektrechte hat</summary>
	[Serializable]
	public class SampleException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public SampleException() : base ( )
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public SampleException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public SampleException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public SampleException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public SampleException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class SampleException

	/// <summary>Ausnahme wenn ein Mitarbeiter keine verantwortliche Gruppe hat oder
	/// wenn seine verantwortliche Gruppen kein Systemarchiv zugeordnet wurde</summary>
	[Serializable]
	public class SystemArchiveNotFoundException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public SystemArchiveNotFoundException() : base ( )
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public SystemArchiveNotFoundException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public SystemArchiveNotFoundException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public SystemArchiveNotFoundException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public SystemArchiveNotFoundException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class SystemArchiveNotFoundException
	////////////////////////////////////////////////////////////////
	/// <summary>Ausnahme für das Auschecken Eines Dokuments</summary>
	[Serializable]
	public class CheckoutException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public CheckoutException() : base ( )
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public CheckoutException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public CheckoutException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public CheckoutException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public CheckoutException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class CheckoutException

	/// <summary>Ausnahme für das Auslesen:übertragen Eines Dokuments</summary>
	[Serializable]
	public class GetEIDforDOCIDException : NorneniaException 
	{
		/// <summary>Standardkonstruktor</summary>
		public GetEIDforDOCIDException() : base ( )
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		public GetEIDforDOCIDException(string msg) : base (msg)
		{}

		/// <summary>Konstruktor</summary>
		/// <param name="msg">Die Fehlermeldung</param>
		/// <param name="inner">Die ursprüngliche Ausnahme als innere Ausnahme</param>
		public GetEIDforDOCIDException(string msg, Exception inner) : base (msg, inner)
		{}
		/// <summary>Konstruktor</summary>
		/// <param name="source">Die Quelle der Ausnahme</param>
		/// <param name="args">Argumente für die Nachricht</param>
		public GetEIDforDOCIDException(object source, object[] args) : base (source, args)
		{}

		/// <summary>Serialisierungskonstruktor</summary>
		/// <param name="info">Serialisierungsinformationen</param>
		/// <param name="context">Serialisierungskontext</param>
		public GetEIDforDOCIDException(SerializationInfo info, StreamingContext context): base (info, context)
		{}
	} // class GetEIDforDOCIDException

}
