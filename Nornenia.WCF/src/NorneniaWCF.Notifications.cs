/*
 * Exposes the notification subsystem and part of the archive search as service operations of the
 * partial NorneniaWCF class. Most notification operations hand straight off to the
 * Ixvavik.Notification Delivery, Factory, Services, User and Message types. Those with a try block
 * log any failure under the operation's name through the shared _log field, then rethrow whatever
 * FaultWrap builds from the exception. Test helpers send sample notifications to an e-mail
 * address, or echo, delay and fail on request. The item, folder and document operations turn
 * incoming search parameters into form search fields with Searcher. They then call
 * HierarchySearchFolders or HierarchySearchDocuments with either a SEARCH or a GET_POSITION action
 * and keep only the output that action is for.
 */
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.Forms.Search;
using Nornenia.Security;
using Nornenia.WCF;
using Ixvavik.Notification;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Claims;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.Web.Security;
using System.Xml.Serialization;
using workplace;
using workplace.AccessControlModule;
using workplace.searchboxmodule;
using workplace.searchenginemodule;

namespace Nornenia.WCF
{
	/// <summary>
	/// Połączenie z usługami
	/// </summary>
	public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
	{
		#region Implementacja interface

		#region Notification

		/// <summary>
		/// Pobiera błędne powiadomienia
		/// </summary>
		/// <returns>lista powiadmieni</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<Ixvavik.Notification.Delivery> NotificationGetErrors()
		{
			// Any exception from the query is logged under this operation's name and then replaced
			// by the fault FaultWrap builds; the same log-then-wrap pattern guards each
			// notification operation below that has a try block.
			try
			{
				// The sequence from GetError is copied into a new List so the operation returns a
				// concrete list type.
				return new List<Ixvavik.Notification.Delivery>(Ixvavik.Notification.Delivery.GetError());
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetErrors", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Pobiera niedostarczalne powiadomienia
		/// </summary>
		/// <returns>lista powiadomień</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<Ixvavik.Notification.Delivery> NotificationGetUnDeliverable()
		{
			try
			{
				return new List<Ixvavik.Notification.Delivery>(Ixvavik.Notification.Delivery.GetUndeliverable());
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetUnDeliverable", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Pobiera powiadomienia użytkownika
		/// </summary>
		/// <param name="userId">identyfikator użytkownika</param>
		/// <returns>lista powiadomień</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<Ixvavik.Notification.Delivery> NotificationGetDeliveryByUserId(string userId)
		{
			try
			{
				// userId is forwarded unchanged; this method does no validation of its own, so how
				// null or empty ids behave is decided by GetByUserId.
				return new List<Ixvavik.Notification.Delivery>(Ixvavik.Notification.Delivery.GetByUserId(userId));
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetDeliveryByUserId", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Pobiera powiadomienia obiektu
		/// </summary>
		/// <param name="objectId">identyfikator obiektu</param>
		/// <returns>lista powiadomień</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<Ixvavik.Notification.Delivery> NotificationGetDeliveriesByObjectId(string objectId)
		{
			try
			{
				return new List<Ixvavik.Notification.Delivery>(Ixvavik.Notification.Delivery.GetByObjectId(objectId));
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetDeliveriesByObjectId", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Pobiera powiadomienia nadchodzące użytkownika
		/// </summary>
		/// <param name="userId">identyfikator użytkownika</param>
		/// <param name="timespanInMinutes">czas w minutach, przyszłość</param>
		/// <returns>lista powiadomień</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<Ixvavik.Notification.Delivery> NotificationGetDeliveriesUpcoming(string userId, int timespanInMinutes)
		{
			// Unlike the neighbouring queries there is no try/catch here, so an exception from
			// GetDeliveriesUpcoming leaves without being logged here or passed through FaultWrap;
			// the minutes value is forwarded as given.
			return Ixvavik.Notification.Services.GetDeliveriesUpcoming(userId, timespanInMinutes);
		}

		/// <summary>
		/// Pobiera powiadomienia powtarzające się użytkownika, w nieskończoność
		/// </summary>
		/// <param name="userId">identyfikator użytkownika</param>
		/// <returns>lista powiadomień</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<Ixvavik.Notification.Delivery> NotificationGetDeliveriesReoccurring(string userId)
		{
			try
			{
				return new List<Ixvavik.Notification.Delivery>(Ixvavik.Notification.Delivery.GetReoccuring(userId));
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetDeliveriesReoccurring", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Pobiera konfigurację użytkownika
		/// </summary>
		/// <param name="userId">identyfikator użytkownika</param>
		/// <returns>użytkownik oraz konfiguracja</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public User NotificationGetUser(string userId)
		{
			try
			{
				// The connection is opened without a transaction, and the using block disposes it
				// on the normal return as well as on an exception.
				using (ConnTR cnTR = ConnTR.ConnTRWithNoTransaction())
				{
					// The Recipient is built with only Id set and serves as the lookup key for
					// User.Get, which also receives the open connection.
					User result = Ixvavik.Notification.User.Get(cnTR, new Ixvavik.Notification.Recipient() { Id = userId });
					return result;
				}
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetUser", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Aktualizuje interwał i priorytet w konfiguracji użytkownika
		/// </summary>
		/// <param name="userId">identyfikator użytkownika</param>
		/// <param name="source">źródło</param>
		/// <param name="priority">priorytet</param>
		/// <param name="interval">interwał</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationSetUserIntervalConfig(string userId, string source, Ixvavik.Notification.Priority priority, Ixvavik.Notification.Interval interval)
		{
			try
			{
				throw new ApplicationException("Ta funkcja nie jest obsługiwana w tej wersji");
			}
			catch (Exception ex)
			{
				_log.Error("NotificationSetUserIntervalConfig", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Pobiera wszystkich użytkowników
		/// </summary>
		/// <returns>użytkownicy</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<User> NotificationGetUsers()
		{
			try
			{
				return Ixvavik.Notification.Factory.GetUsers();
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetUsers", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Wykonuje czyszczenie
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationCleanUp()
		{
			try
			{
				Ixvavik.Notification.Factory.CleanUp();
			}
			catch (Exception ex)
			{
				_log.Error("NotificationCleanUp", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Usuwa powiadomienia zawieszone
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationDeleteUndeliverable()
		{
			try
			{
				Ixvavik.Notification.Factory.DeleteUndeliverable();
			}
			catch (Exception ex)
			{
				_log.Error("NotificationDeleteUndeliverable", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Resetuje stan powiadomień, w przypadku gdy w momencie wstawiania nastąpiła awaria
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationResetRetry()
		{
			try
			{
				Ixvavik.Notification.Factory.ResetRetry();
			}
			catch (Exception ex)
			{
				_log.Error("NotificationResetRetry", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Wykonuje dostarczanie
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationDeliverAll()
		{
			try
			{
				// This uses the parameterless Deliver overload, while the two interval operations
				// below call the overload that takes an IntervalDB and two counters.
				Ixvavik.Notification.Factory.Deliver();
			}
			catch (Exception ex)
			{
				_log.Error("NotificationDeliverAll", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Wykonuje dostarczanie dla zadanego interwału
		/// </summary>
		/// <param name="interval">interwał</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationDeliverInterval(Ixvavik.Notification.Interval interval)
		{
			try
			{
				// The interval record is looked up by the enum member's name (ToString gives the
				// name, not the numeric value) on a short-lived connection that is disposed before
				// delivery starts, so Deliver does not run on that connection.
				IntervalDB intervalDB = null;
				using (Ixvavik.Notification.ConnTR cnTR = Ixvavik.Notification.ConnTR.ConnTRWithNoTransaction())
					intervalDB = Ixvavik.Notification.Factory.GetInterval(cnTR, interval.ToString());
				// Deliver fills these counters by reference; they start at zero and are not read
				// afterwards, so the caller gets no counts back.
				int delivered = 0;
				int exceptioned = 0;
				Ixvavik.Notification.Factory.Deliver(intervalDB, ref delivered, ref exceptioned);
			}
			catch (Exception ex)
			{
				_log.Error("NotificationDeliverInterval", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Wykonuje dostarczanie dla zadanego interwału
		/// </summary>
		/// <param name="interval">interwał</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationDeliverIntervalDB(IntervalDB interval)
		{
			try
			{
				// Same delivery call as NotificationDeliverInterval, but the IntervalDB comes from
				// the caller, so no lookup connection is opened here.
				int delivered = 0;
				int exceptioned = 0;
				Ixvavik.Notification.Factory.Deliver(interval, ref delivered, ref exceptioned);
			}
			catch (Exception ex)
			{
				_log.Error("NotificationDeliverInterval", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Pobiera wszystkie interwały
		/// </summary>
		/// <returns>lista interwałów</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<Ixvavik.Notification.IntervalDB> NotificationGetIntervals()
		{
			try
			{
				return Ixvavik.Notification.Factory.GetIntervals();
			}
			catch (Exception ex)
			{
				_log.Error("NotificationGetIntervals", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Metoda wykorzystywana w Nornenia4TestowaniaAutomatyczne
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void TestException(string message)
		{
			try
			{
				// Throws an Exception carrying the caller's text straight into its own catch, so
				// the client receives whatever FaultWrap makes of that message; nothing is logged.
				throw new Exception(message);
			}
			catch (Exception ex)
			{
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Metoda wykorzystywana w testach.
		/// </summary>
		/// <param name="message">message</param>
		/// <returns>message</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string TestEx(string message)
		{
			try
			{
				// The current user is read up front because both the generic reply and command "1"
				// embed its Name.
				var u = CurrentNorneniaUser;
				if (!String.IsNullOrEmpty(message))
				{
					// Splitting on "||" with RemoveEmptyEntries drops empty pieces: "0||500" gives
					// ["0","500"], while "||" gives an empty array and falls through to the
					// generic reply.
					string[] split = message.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

					if (split.Length >= 2)
					{
						// Command "0" sleeps for the given milliseconds and then carries on; since
						// "0" matches no later branch, "0||500" waits 500 ms and returns the
						// generic reply. A non-numeric delay leaves delay at 0 after TryParse, so
						// the sleep becomes Sleep(0).
						if (split[0] == "0")
						{
							int delay = 0;
							bool b = Int32.TryParse(split[1], out delay);
							_log.DebugFormat($"Sleep({delay})");
							System.Threading.Thread.Sleep(delay);
							_log.DebugFormat($"Work Finished ({delay})");

						}
					}

					if (split.Length >= 2)
					{
						// Command "1" sleeps like "0" and then ends in a fault whose text names
						// the user and echoes the whole message, so "1||200" fails after 200 ms. A
						// bare "1" yields only one piece and does not reach this branch.
						if (split[0] == "1")
						{
							var txt = string.Format("Test od {0} w wątku {1}", u.Name, message);
							int delay = 0;
							bool b = Int32.TryParse(split[1], out delay);
							_log.DebugFormat($"Sleep({delay})");
							System.Threading.Thread.Sleep(delay);
							_log.DebugFormat($"TimeOut Exception({delay})");
							throw FaultWrap(new Exception(txt));
						}

					}

					if (split.Length >= 1)
					{
						// Command "2" needs no second piece. It reports the managed thread id and
						// the Windows identity of the service security context, or "(unknown)"
						// when there is no context or no Windows identity.
						if (split[0] == "2")
						{
							ServiceSecurityContext current = ServiceSecurityContext.Current;
							if (current == null || current.WindowsIdentity == null)
								return String.Format("WCF Test: {0} '{1}' {2} ", System.Threading.Thread.CurrentThread.ManagedThreadId, "(unknown)", message);
							else
								return String.Format("WCF Test: {0} '{1}' {2} ", System.Threading.Thread.CurrentThread.ManagedThreadId, current.WindowsIdentity.Name, message);
						}
					}

					if (split.Length >= 1)
					{
						// Command "-1" returns the original message unchanged, separators
						// included.
						if (split[0] == "-1")
						{
							return message;
						}
					}
				}

				// Reached for null or empty input, for unknown commands, and after command "0"
				// finishes sleeping.
				return String.Format("Test od {0} w wątku {1}", u.Name, message);
			}
			catch (Exception ex)
			{
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Wysyłanie
		/// </summary>
		/// <param name="email">email</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public Guid NotificationTestSend(string email, string delivery, Ixvavik.Notification.Reoccurrence reoccurance, string expires)
		{
			try
			{
				string source = "Nornenia.Archive";
				string textmessage = "Wiadomość o wysłaniu powiadomień";
				string title = "Test z wysyłaniem";

				// Both times must match yyyyMMddHHmmss exactly: 14 digits, four-digit year,
				// 24-hour clock, no separators. The invariant culture keeps parsing independent of
				// the server locale; any other shape throws FormatException, which the catch below
				// logs and wraps.
				DateTime delDate = DateTime.ParseExact(delivery, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);
				DateTime expDate = DateTime.ParseExact(expires, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);

				// The recipient is resolved from the test user registered for this address; see
				// GetTestReceipent.
				Ixvavik.Notification.Recipient rcpt = GetTestReceipent(email);

				string clickableLinkFormat = @"Automatyczny test modułu powiadomień: ";
				// The body is extended with the reoccurrence name and the raw delivery and expiry
				// strings, so the received message shows the inputs of the test.
				textmessage += clickableLinkFormat + " " + Enum.GetName(typeof(Ixvavik.Notification.Reoccurrence), reoccurance) + " " + delivery + " " + expires;

				// One High-priority plain-text message goes to the single recipient, whose name
				// and address are also passed as the sender; the Guid returned by Send is handed
				// back to the caller.
				return Ixvavik.Notification.Factory.Send(rcpt.Name, rcpt.Address, source, new string[] { Nornenia.Notification.LogEvent.DBM_DOC_SHOW }, new Ixvavik.Notification.Recipient[] { rcpt }, textmessage, title, Ixvavik.Notification.MessageFormat.Plain, Ixvavik.Notification.Priority.High, delDate, reoccurance, expDate);
			}
			catch (Exception ex)
			{
				_log.Error("NotificationTestSend", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Wysyłanie na adres e-mail wszystkimi priorytetami
		/// </summary>
		/// <param name="email">email</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationTest(string email)
		{
			try
			{
				string source = "Nornenia.Archive";
				string textmessage = "Wiadomość o wysłaniu powiadomień";
				string title = "Test z wysyłaniem";

				Ixvavik.Notification.Recipient rcpt = GetTestReceipent(email);

				string clickableLinkFormat = @"Automatyczny test modułu powiadomień: ";

				// Four messages go out at Lowest, Low, Medium and High priority, each due now,
				// sent once, with DateTime.MinValue as expiry. Each uses a different event code,
				// and the priority name is appended to the body so the received messages can be
				// told apart.
				Guid res11 = Ixvavik.Notification.Factory.Send(rcpt.Name, rcpt.Address, source, new string[] { Nornenia.Notification.LogEvent.DBM_DOC_CREATE }, new Ixvavik.Notification.Recipient[] { rcpt }, textmessage + clickableLinkFormat + "LowestPriority", title, Ixvavik.Notification.MessageFormat.Plain, Ixvavik.Notification.Priority.Lowest, DateTime.Now, Ixvavik.Notification.Reoccurrence.Once, DateTime.MinValue);

				Guid res21 = Ixvavik.Notification.Factory.Send(rcpt.Name, rcpt.Address, source, new string[] { Nornenia.Notification.LogEvent.DBM_DOC_SHOW }, new Ixvavik.Notification.Recipient[] { rcpt }, textmessage + clickableLinkFormat + "LowPriority", title, Ixvavik.Notification.MessageFormat.Plain, Ixvavik.Notification.Priority.Low, DateTime.Now, Ixvavik.Notification.Reoccurrence.Once, DateTime.MinValue);

				Guid res31 = Ixvavik.Notification.Factory.Send(rcpt.Name, rcpt.Address, source, new string[] { NORNENIA_SERVER_ARCHIVE_EVENT.DBM_DOC_DISPLAY }, new Ixvavik.Notification.Recipient[] { rcpt }, textmessage + clickableLinkFormat + "MediumPriority", title, Ixvavik.Notification.MessageFormat.Plain, Ixvavik.Notification.Priority.Medium, DateTime.Now, Ixvavik.Notification.Reoccurrence.Once, DateTime.MinValue);

				Guid res41 = Ixvavik.Notification.Factory.Send(rcpt.Name, rcpt.Address, source, new string[] { NORNENIA_SERVER_ARCHIVE_EVENT.DBM_DOC_PRINT }, new Ixvavik.Notification.Recipient[] { rcpt }, textmessage + clickableLinkFormat + "HighPriority", title, Ixvavik.Notification.MessageFormat.Plain, Ixvavik.Notification.Priority.High, DateTime.Now, Ixvavik.Notification.Reoccurrence.Once, DateTime.MinValue);
			}
			catch (Exception ex)
			{
				_log.Error("NotificationTest", ex);
				throw FaultWrap(ex);
			}
		}

		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public Ixvavik.Notification.FixInterval NotificationGetImmediateIntervalId()
		{
			// Returns the constant Immediately member without touching the notification store, so
			// there is nothing to catch.
			return Ixvavik.Notification.FixInterval.Immediately;
		}

		#region private
		/// <summary>
		/// Called by GetTestReceipent to obtain the test user for an address.
		/// </summary>
		private Ixvavik.Notification.User GetTestUser(string email)
		{
			return Ixvavik.Notification.Factory.GetTestUser(email);
		}

		private Ixvavik.Notification.Recipient GetTestReceipent(string email)
		{
			Ixvavik.Notification.User usr = GetTestUser(email);
			// The recipient takes the test user's TextId and Name, but its address is the e-mail
			// passed in. If GetTestUser returns null, reading usr.TextId throws
			// NullReferenceException, which the calling operation's catch logs and wraps.
			return new Ixvavik.Notification.Recipient(usr.TextId, usr.Name, email);
		}
		#endregion private

		/// <summary>
		/// Usuwa powiadomienia zakończone błędem
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationDeleteErrors()
		{
			try
			{
				Ixvavik.Notification.Factory.DeleteErrors();
			}
			catch (Exception ex)
			{
				_log.Error("NotificationDeleteErrors", ex);
				throw FaultWrap(ex);
			}
		}

		/// <summary>
		/// Usuwa powiadomienie
		/// </summary>
		/// <param name="messageId">identyfikator powiadomienia</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationDelete(Guid messageId)
		{
			// No try/catch here, so exceptions from Services.Delete reach the caller without
			// logging or FaultWrap; compare NotificationDeleteByMessageId, which takes the id as
			// text.
			Ixvavik.Notification.Services.Delete(messageId);
		}

		/// <summary>
		/// Usuwa powiadomienie o danym identyfikatorze
		/// </summary>
		/// <param name="messageId">identyfikator powiadomienia</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void NotificationDeleteByMessageId(string messageId)
		{
			try
			{
				// new Guid throws ArgumentNullException for null and FormatException for text that
				// is not a Guid, before anything is deleted; the info log line runs only after
				// Delete returns normally.
				Ixvavik.Notification.Message.Delete(new Guid(messageId));
				_log.InfoFormat("Usunięto powiadomienie o identyfikatorze '{0}'", messageId.ToString());
			}
			catch (Exception ex)
			{
				_log.Error("NotificationDeleteByMessageId", ex);
				throw FaultWrap(ex);
			}
		}

		#endregion

		#region Wyszukiwanie plików

		/// <summary>
		/// Metoda udostępnia interfejs wyszukujący dokument po identyfikatorze.
		/// </summary>
		/// <param name="itemUriOrLink">identyfikator pliku lub link</param>
		/// <returns>wynik zapytania</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public ItemResult GetItem(string itemUriOrLink)
		{
			// The current user is needed both for the folder authorization and for the search
			// engine lookup.
			var norneniaUsr = CurrentNorneniaUser;
			// The incoming link or URI text is turned into an item URI first; the operation name
			// is passed along with the two flags.
			var itemUri = CreateItemUri(itemUriOrLink, true, true, "GetItem");

			#region AuthorizeFolder

			List<NameValue> keys = null;
			FolderAcl acc = FolderAcl.Read;
			// Authorization comes before the lookup: AuthorizeFolder is asked for Read access on
			// the item with no keys, and the item is fetched only if that call returns without
			// throwing.
			SecurityManager.AuthorizeFolder(norneniaUsr, acc, itemUri, keys);
			#endregion AuthorizeFolder

			var ss = SearchEngineModule.GetServices();
			ItemResult itemResult = ss.GetItem(norneniaUsr, itemUri);
			return itemResult;
		}

		#endregion

		#region Hierarchia

		/// <summary>
		/// Pobiera elementy hierarchii
		/// </summary>
		/// <param name="itemTextUri">pozycja docelowa</param>
		/// <param name="page">strona</param>
		/// <param name="orderBy">sortuj według</param>
		/// <param name="sortOrder">kierunek sortowania</param>
		/// <returns>wynik zapytania</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public FolderResult GetFolderItems(string itemTextUri, int page, string orderBy, string sortOrder)
		{
			// Page, sort column and direction become simple search options; searchFields is passed
			// as null.
			var options = SearchOptions.CreateSimpleSearchOptions(page, orderBy, sortOrder);
			return HierarchyGetItems(itemTextUri, null, options);
		}

		/// <summary>
		/// Pobiera elementy hierarchii
		/// </summary>
		/// <param name="itemTextUri">pozycja docelowa</param>
		/// <param name="searchParams">parametry wyszukiwania</param>
		/// <param name="searchOptions">opcje wyszukiwania</param>
		/// <returns>wynik zapytania</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public FolderResult GetFilteredFolderItems(string itemTextUri, List<Nornenia.Archive.SearchParam> searchParams, SearchOptions searchOptions)
		{
			// The parameters become form search fields for the target item; false is passed as the
			// third argument here, whereas HierarchyGetDocumentPosition passes true.
			var sParams = Searcher.GetFormControlsForSearchParamsWithData(itemTextUri, searchParams, false);
			return HierarchyGetItems(itemTextUri, sParams, searchOptions);
		}

		/// <summary>
		/// Shared by the two folder-listing operations: runs HierarchySearchFolders with the SEARCH
		/// action and no position criteria, and discards the position and count it outputs.
		/// </summary>
		FolderResult HierarchyGetItems(string itemTextUri, List<IFormSearchField> searchFields, SearchOptions searchOptions)
		{
			ObjectPosition elementPos = null;
			int count = 0;

			var result = HierarchySearchFolders(itemTextUri, searchFields, searchOptions, FolderSearchAction.SEARCH, null, out elementPos, out count);

			return result;
		}
		/// <summary>
		/// Runs the same folder search as HierarchyGetItems, but with GET_POSITION and the element
		/// criteria, and returns only the position output; the FolderResult and count are
		/// discarded.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public ObjectPosition HierarchyGetElementPosition(string itemTextUri, List<Nornenia.Archive.SearchParam> searchParams, List<Nornenia.Archive.SearchParam> elementPositionSearchParams, SearchOptions searchOptions)
		{
			ObjectPosition elementPos = null;
			var formSeachFields = Searcher.GetFormControlsForSearchParamsWithData(itemTextUri, searchParams, false);

			int count = 0;
			var result = HierarchySearchFolders(
				itemTextUri,
				formSeachFields,
				searchOptions,
				FolderSearchAction.GET_POSITION,
				elementPositionSearchParams,
				out elementPos,
				out count);

			return elementPos;
		}
		#endregion

		#region Dokumenty

		/// <summary>
		/// Wyszukuje dokumenty po danych parametrach
		/// </summary>
		/// <param name="itemTextUri">uri dokumentu</param>
		/// <param name="searchFields">pola wyszukiwania</param>
		/// <param name="searchOptions">opcje wyszukiwania</param>
		/// <returns>wynik zapytania</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public DocumentResult HierarchySearchDocuments(string itemTextUri, List<IFormSearchField> searchFields, SearchOptions searchOptions)
		{
			ObjectPosition docPos = null;
			int count = 0;

			// Calls the seven-argument HierarchySearchDocuments overload with the SEARCH action
			// and no position criteria, returning its result and dropping the position and count.
			var result = HierarchySearchDocuments(itemTextUri, searchFields, searchOptions, DocumentSearchAction.SEARCH, null, out docPos, out count);

			return result;
		}

		/// <summary>
		/// Pobiera pozycję dokumentu zdefinowanego parametrami w oparciu o kryteria
		/// </summary>
		/// <param name="itemTextUri">uri dokumentu</param>
		/// <param name="searchParams">parametry wyszukiwania</param>
		/// <param name="docPositionSearchParams">parametry wyszukiwania pozycji dokumentu</param>
		/// <param name="searchOptions">opcje wyszukiwania</param>
		/// <returns>wynik zapytania</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public ObjectPosition HierarchyGetDocumentPosition(string itemTextUri, List<Archive.SearchParam> searchParams, List<Archive.SearchParam> docPositionSearchParams, SearchOptions searchOptions)
		{
			ObjectPosition docPos = null;
			// The document variant passes true as the third argument, unlike the folder
			// operations, before searching with GET_POSITION.
			var formSeachFields = Searcher.GetFormControlsForSearchParamsWithData(
				itemTextUri, searchParams, true);

			int count = 0;

			var result = HierarchySearchDocuments(
				itemTextUri,
				formSeachFields,
				searchOptions,
				DocumentSearchAction.GET_POSITION,
				docPositionSearchParams,
				out docPos,
				out count);

			// Only the position output is returned; the DocumentResult and count are not used.
			return docPos;
		}
		#endregion

		#endregion
	}
}
