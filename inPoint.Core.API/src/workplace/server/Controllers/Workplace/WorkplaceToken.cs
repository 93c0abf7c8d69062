/*
 * Carries a user's request settings as a JSON object with short property names: user id, optional
 * time interval, locale, reminder and share flags, and search-form options. Serialize writes that
 * JSON with Newtonsoft and passes it to Crypto.Encrypt, and Deserialize runs Crypto.Decrypt and
 * parses the result back. Both sides therefore depend on the same property names.
 */
using System;
using System.Globalization;
using inPoint.Web.Secure;
using Newtonsoft.Json;

namespace workplace.server.Controllers.Workplace
{
    internal class WorkplaceToken
    {

        #region CONSTRUCTOR and PROPERTIES

        /// <summary>
        /// The short JSON names are the stored format: after renaming one, strings written under
        /// the old name come back with the property's default, such as 0 for UserId.
        /// </summary>
        [JsonProperty("ui")]
        public int UserId
        {
            get => _userId;
            set => _userId = value;
        }

        [JsonProperty("fr")]
        public DateTime? TimeIntervalFrom
        {
            get => _timeIntervalFrom;
            // Every assignment goes through DateTimeHelper.Normalize, including the one Json.NET
            // makes while deserializing, so the stored value may differ from the one passed in.
            set => _timeIntervalFrom = DateTimeHelper.Normalize(value);
        }

        [JsonProperty("to")]
        public DateTime? TimeIntervalTo
        {
            get => _timeIntervalTo;
            set => _timeIntervalTo = DateTimeHelper.Normalize(value);
        }

        [JsonProperty("l")]
        public string LocaleName
        {
            // Only the culture name travels in JSON; reading it back builds a new CultureInfo, and
            // a null name makes that constructor throw ArgumentNullException.
            get => Culture.Name;
            set => Culture = new CultureInfo(value);
        }
        public CultureInfo Culture
        {
            get => _culture;
            set => _culture = value;
        }

        [JsonProperty("ri")]
        public bool RemindersInclude
        {
            get => _remindersInclude;
            set => _remindersInclude = value;
        }

        [JsonProperty("si")]
        public bool SharesInclude
        {
            get => _sharesInclude;
            set => _sharesInclude = value;
        }

        [JsonProperty("sfi")]
        public int SearchFormId
        {
            get => _searchFormId;
            set => _searchFormId = value;
        }

        [JsonProperty("sfn")]
        public string SearchResultStartCommonName
        {
            get => _searchResultStartCommonName;
            set => _searchResultStartCommonName = value;
        }

        [JsonProperty("sfl")]
        public bool SearchLoadItems
        {
            get => _searchLoadItems;
            set => _searchLoadItems = value;
        }

        #endregion CONSTRUCTOR and PROPERTIES

        #region PUBLIC METHODS

        /// <summary>
        /// Serializes the token object and encrypt it
        /// </summary>
        public string Serialize(string cryptoKey)
        {
            var crypto = new Crypto(cryptoKey);
            var jsonObj = JsonConvert.SerializeObject(this);
            return Crypto.Encrypt(jsonObj);
        }

        /// <summary>
        /// Deserializes the token object and decrypt it
        /// </summary>
        public static WorkplaceToken Deserialize(string token, string cryptoKey)
        {
            var crypto = new Crypto(cryptoKey);
            var message = Crypto.Decrypt(token);
            return JsonConvert.DeserializeObject<WorkplaceToken>(message);
        }

        #endregion PUBLIC METHODS

        #region PRIVATE FIELDS

        private DateTime? _timeIntervalFrom;
        private DateTime? _timeIntervalTo;
        private int _userId;
        private bool _remindersInclude;
        private bool _sharesInclude;
        private int _searchFormId;
        private string _searchResultStartCommonName;
        private bool _searchLoadItems;
        /// <summary>
        /// Starts as the invariant culture, so a token whose JSON has no "l" entry keeps it after
        /// deserializing.
        /// </summary>
        private CultureInfo _culture = CultureInfo.InvariantCulture;

        #endregion PRIVATE FIELDS
    }
}
