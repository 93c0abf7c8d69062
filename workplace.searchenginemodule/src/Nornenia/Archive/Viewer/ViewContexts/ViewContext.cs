/*
 * Base class for viewer contexts. The constructor reads session, version, title-bar field and
 * content-selection parameters from the current HTTP request, and subclasses decide how the
 * document is found. Retrieve loads by eid, and a positive version selects that exact version.
 * EnsureEid loads only when no document is held yet. Request values are converted with
 * Convert.ChangeType, and failures become RequestMissingOrInvalid exceptions.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Nornenia.Archive;

namespace Nornenia.Archive.Viewer.ViewContexts {
	public abstract class ViewContext {
		protected string sessionID;
		protected EID eid;
		protected PermissionMode permissionMode;
		protected bool viewerOnly;
		protected IDocument document;
		protected int version;
		protected string titlebarDescField;

		protected string selectConId;
		protected String serMatchConIds;
		protected List<string> matchConIds;

		public ViewContext(HttpRequest request) {
			// A missing SessionID yields null rather than an error, because the target type is
			// string.
			GetRequestValue("SessionID", out sessionID);
		
			GetRequestValueOrDefault("Version", out version, 0);

			GetRequestValueOrDefault("TitlebarDescField", out titlebarDescField, "");

			GetRequestValueOrDefault("SelConId", out this.selectConId, "");
			GetRequestValueOrDefault("MatchConIds", out this.serMatchConIds, "");
			matchConIds = new List<string>();
			if (!String.IsNullOrEmpty(this.serMatchConIds))
				matchConIds.AddRange(this.serMatchConIds.Split(new char[] { '|' }));
		}
		
		public EID Eid {
			get {
				return eid;
			}
		}
		
		public PermissionMode PermissionMode {
			get {
				return permissionMode;
			}
		}

		public bool ViewerOnly {
			get {
				return viewerOnly;
			}
		}
		
		public int Version {
			get {
				return version;
			}
		}

		public IDocument Document {
			get {
				return document;
			}
		}

		public string TitlebarDescField {
			get {
				return titlebarDescField;
			}
		}

		public string SelectConId
		{
			get
			{
				return selectConId;
			}
		}

		public List<string> MatchConIds
		{
			get
			{
				return matchConIds;
			}
		}

		public string SerialMatchConIds
		{
			get
			{
				return serMatchConIds;
			}
		}

		protected void GetRequestValueOrDefault<T>(string name, out T variable, T defaultValue) {
			// The default applies only when the key is absent. A value that is present but
			// invalid, such as Version=abc, still throws.
			if (HttpContext.Current.Request[name] == null) 
				variable = defaultValue;
			else
				GetRequestValue(name, out variable);
		}

		protected void GetRequestValue<T>(string name, out T variable) {
			try {
				// Reads HttpContext.Current.Request, so an active HTTP context is needed. The
				// caught exception is replaced by one that names only the key.
				variable = (T)Convert.ChangeType(HttpContext.Current.Request[name], typeof(T));
			} catch (Exception) { 
				throw new Exception("RequestMissingOrInvalid " + name); 
			} 
		}

		protected T GetRequestValue<T>(string name) {
			try
			{
				return (T)Convert.ChangeType(HttpContext.Current.Request[name], typeof(T));
			}
			catch (Exception)
			{
				throw new Exception("RequestMissingOrInvalid " + name);
			}
		}

		protected void ThrowMissingSetting(string setting) {
			throw new ArgumentException("ViewerConfig malformed: Missing setting " + setting + " in ");
		}

		public bool SpecificVersion {
			get {
				// If Version is 0, the default, or negative, Retrieve uses the overload without a
				// version.
				return version > 0;
			}
		}

		public virtual void EnsureEid(INorneniaArchive paa) {
			// Calls the virtual Retrieve, so subclass lookups run here too. A document already
			// held is never reloaded.
			if (document == null)
				Retrieve(paa);
		}

		public virtual void Retrieve(INorneniaArchive paa) {
			if (SpecificVersion) {
				this.document = paa.Retrieve(eid, version);
			} else {
				this.document = paa.Retrieve(eid);
			}
		}
	}
}
