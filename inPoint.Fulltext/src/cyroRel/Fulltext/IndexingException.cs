/*
 * Exception that carries an IndexStatus with its message, and can optionally wrap an inner
 * exception, so catch sites can read the status.
 */
using System;
using System.Runtime.Serialization;

namespace inPoint.Fulltext {
	[Serializable]
	public class IndexingException : Exception {
		public IndexingException(string message, IndexStatus status) : base(message) {
			Status = status;
		}

		public IndexingException(string message, IndexStatus status, Exception inner) : base(message, inner) {
			Status = status;
		}

		protected IndexingException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		/// <summary>
		/// Public setter allows the status to change after construction.
		/// </summary>
		public IndexStatus Status {
			get;
			set;
		}
	}
}
