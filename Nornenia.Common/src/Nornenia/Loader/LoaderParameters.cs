/*
 * Serializable settings for a loader run, with export (Exp_) and import (Imp_) values read and
 * written by XmlSerializer. Nullable numbers are serialized through string twin properties, so an
 * absent or empty element leaves them null. Typed views such as Action and AreaCode check the raw
 * integer or text only when they are read. CheckAndCorrectLoaderParameters trims directories,
 * rejects conflicting tenant and archive values and moves a legacy Imp_Schema into
 * Imp_ArchiveDBSchema, which IsArchiveSet then reads. Clone gives a member-wise copy.
 */
namespace Nornenia.Loader
{
    using System;
    using System.Xml.Serialization;

    using HierarchyCommon;

    using static wpcommon.Logger;

    [Serializable]
    public class LoaderParameters : ICloneable
    {
        public LoaderParameters()
        {
        }

        #region Properties

        /// <summary>
        /// Stored as the raw integer under element name "Action", so any number deserializes;
        /// validation happens only when Action is read.
        /// </summary>
        [XmlElement("Action")]
        public int ActionInt { get; set; }

        [XmlIgnore]
        public LoaderAction Action
        {
            get
            {
                // Enum.IsDefined rejects integers with no matching member, and the
                // ArgumentException message includes the value.
                if (!Enum.IsDefined(typeof(LoaderAction), ActionInt))
                {
                    throw new ArgumentException(string.Format("Illegal LoaderAction-integer in status. ({0})", ActionInt));
                }

                return (LoaderAction)ActionInt;
            }
        }

        public int Status { get; set; }

        public DateTime FinishDate { get; set; }

        public string ErrorMessage { get; set; }

        public bool HideConsole { get; set; }

        public string WebConfig { get; set; }

        public string Exp_ComponentIds { get; set; }

        public string Exp_OutputFileDirectory { get; set; }

        public string Exp_OutputLogDirectory { get; set; }

        public bool Exp_IncludeLookUpTableContents { get; set; }

        public string Imp_ComponentIds { get; set; }

        public string Imp_AreaCode { get; set; }

        /// <summary>
        /// Null or empty text gives NotSet. Otherwise the text must parse as an AreaCode,
        /// case-sensitively, or the getter throws ArgumentException.
        /// </summary>
        public AreaCode AreaCode
        {
            get
            {
                if (string.IsNullOrEmpty(this.Imp_AreaCode))
                {
                    return AreaCode.NotSet;
                }

                AreaCode ret = AreaCode.NotSet;
                if (Enum.TryParse(this.Imp_AreaCode, out ret))
                {
                    return ret;
                }

                throw new ArgumentException("Imp_AreaCode given: " + this.Imp_AreaCode + " is not valid (L1-L7)");
            }
        }

        public string Imp_SiteName { get; set; }

        public string Imp_HierarchyName { get; set; }

        public string Imp_ImpersonateDownLevelLogonName { get; set; }

        /// <summary>
        /// Deprecated property. Use <see cref="GetArchiveId"/> method instead.
        /// </summary>
        [XmlIgnore]
        public Int16? Imp_ArchiveId { get; set; }

        /// <summary>
        /// An empty or missing element gives null and "12" gives 12. Text that is not a number
        /// within the Int16 range of -32768 to 32767 makes Int16.Parse throw during
        /// deserialization.
        /// </summary>
        [XmlElement("Imp_ArchiveId")]
        public string Imp_ArchiveIdAsText
        {
            get
            {
                return this.Imp_ArchiveId.HasValue ? this.Imp_ArchiveId.ToString() : null;
            }
            set
            {
                this.Imp_ArchiveId = string.IsNullOrEmpty(value) ? (Int16?)null : Int16.Parse(value);
            }
        }

        /// <summary>
        /// Returns 0 in case the Imp_ArchiveId property we be not set.
        /// </summary>
        /// <returns>Archive Id.</returns>
        public Int16 GetArchiveId()
        {
            return this.Imp_ArchiveId ?? 0;
        }

        public string Imp_ArchiveName { get; set; }

        public string Imp_ArchiveDBConnectionString { get; set; }

        public string Imp_ArchiveDBPassWord { get; set; }

        public string Imp_ArchiveDBSchema { get; set; }

        public string Imp_HybridStoreUrl { get; set; }

        public string Imp_HybridStoreTenant { get; set; }

        [XmlIgnore]
        public int? Imp_HsmSchemeForCont { get; set; }

        /// <summary>
        /// Same pattern as Imp_ArchiveIdAsText but with the int range. The Ext, Temp, TenantId and
        /// HierarchyId twins below work the same way.
        /// </summary>
        [XmlElement("Imp_HsmSchemeForCont")]
        public string Imp_HsmSchemeForContAsText
        {
            get { return this.Imp_HsmSchemeForCont.HasValue ? this.Imp_HsmSchemeForCont.ToString() : null; }
            set { this.Imp_HsmSchemeForCont = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value); }
        }

        [XmlIgnore]
        public int? Imp_HsmSchemeForExt { get; set; }

        [XmlElement("Imp_HsmSchemeForExt")]
        public string Imp_HsmSchemeForExtAsText
        {
            get { return this.Imp_HsmSchemeForExt.HasValue ? this.Imp_HsmSchemeForExt.ToString() : null; }
            set { this.Imp_HsmSchemeForExt = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value); }
        }

        [XmlIgnore]
        public int? Imp_HsmSchemeForTemp { get; set; }

        [XmlElement("Imp_HsmSchemeForTemp")]
        public string Imp_HsmSchemeForTempAsText
        {
            get { return this.Imp_HsmSchemeForTemp.HasValue ? this.Imp_HsmSchemeForTemp.ToString() : null; }
            set { this.Imp_HsmSchemeForTemp = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value); }
        }

        /// <summary>
        /// Deprecated property. Use <see cref="GetTenantId"/> method instead.
        /// </summary>
        [XmlIgnore]
        public int? Imp_TenantId { get; set; }

        [XmlElement("Imp_TenantId")]
        public string Imp_TenantIdAsText
        {
            get { return this.Imp_TenantId.HasValue ? this.Imp_TenantId.ToString() : null; }
            set { this.Imp_TenantId = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value); }
        }

        /// <summary>
        /// Returns 1 in case the Imp_TenantId property we be not set.
        /// </summary>
        /// <returns>Tenant Id.</returns>
        public int GetTenantId()
        {
            return this.Imp_TenantId ?? 1;
        }

        [XmlIgnore]
        public int? Imp_HierarchyId { get; set; }

        [XmlElement("Imp_HierarchyId")]
        public string Imp_HierarchyIdAsText
        {
            get { return this.Imp_HierarchyId.HasValue ? this.Imp_HierarchyId.ToString() : null; }
            set { this.Imp_HierarchyId = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value); }
        }

        public string Imp_TenantName { get; set; }

        public string Imp_InputFileDirectory { get; set; }

        public string Imp_InputLogDirectory { get; set; }

        public string Imp_LogFileName { get; set; }

        public string Imp_Schema { get; set; }

        public bool Imp_Simulate { get; set; }

        /// <summary>
        /// Excluded from XML, so after deserialization it keeps its default of false.
        /// </summary>
        [XmlIgnore]
        public bool VersionCheck { get; set; }

        /// <summary>
        /// Normalises the object in place, then validates it, returning false at the first
        /// conflict. Changes made before a failing check stay applied. firstError is assigned only
        /// on failures that build a message, so callers should give it a starting value.
        /// </summary>
        public bool CheckAndCorrectLoaderParameters(ref string firstError)
        {
            // TrimEnd removes every trailing backslash, so "C:\Logs\\" becomes "C:\Logs" and "C:\"
            // becomes "C:".
            if (!string.IsNullOrEmpty(this.Imp_InputLogDirectory))
            {
                this.Imp_InputLogDirectory = this.Imp_InputLogDirectory.TrimEnd('\\');
            }

            if (!string.IsNullOrEmpty(this.Imp_InputFileDirectory))
            {
                this.Imp_InputFileDirectory = this.Imp_InputFileDirectory.TrimEnd('\\');
            }

            if (!string.IsNullOrEmpty(this.Exp_OutputFileDirectory))
            {
                this.Exp_OutputFileDirectory = this.Exp_OutputFileDirectory.TrimEnd('\\');
            }

            if (!string.IsNullOrEmpty(this.Exp_OutputLogDirectory))
            {
                this.Exp_OutputLogDirectory = this.Exp_OutputLogDirectory.TrimEnd('\\');
            }

            // The test is on the text twin, so an explicitly given tenant ID, even "1", conflicts
            // with a tenant name. This failure only logs and leaves firstError unchanged.
            if (!string.IsNullOrEmpty(this.Imp_TenantIdAsText))
            {
                if (!string.IsNullOrEmpty(this.Imp_TenantName))
                {
                    Log.Error("Cannot set both _Imp_TenantId and _Imp_TenantName");
                    return false;
                }
            }

            // GetTenantId defaults to 1, so this applies only to an explicit ID above 1. For
            // example, Imp_TenantId 3 with Imp_ArchiveDBSchema "X" returns false with firstError
            // set.
            if (GetTenantId() > 1)
            {
                if (!string.IsNullOrEmpty(this.Imp_ArchiveDBConnectionString)
                    || !string.IsNullOrEmpty(this.Imp_ArchiveDBPassWord)
                    || !string.IsNullOrEmpty(this.Imp_ArchiveDBSchema))
                {
                    var errMsg = "For each parameter-file containing actions to do on tenant-integers: _Imp_ArchiveDBConnectionString " +
                                 "and _Imp_ArchiveDBPassWord and _Imp_ArchiveDBSchema must be set.";
                    firstError = errMsg;
                    Log.Error(errMsg);
                    return false;
                }
            }

            // A tenant name needs all three archive-DB values; any one of them empty fails.
            if (!string.IsNullOrEmpty(this.Imp_TenantName))
            {
                if (string.IsNullOrEmpty(this.Imp_ArchiveDBConnectionString)
                    || string.IsNullOrEmpty(this.Imp_ArchiveDBPassWord)
                    || string.IsNullOrEmpty(this.Imp_ArchiveDBSchema))
                {
                    var errMsg = "For each parameter-file containing actions to do with a tenant-area-code: _Imp_ArchiveDBConnectionString " +
                                 "and _Imp_ArchiveDBPassWord and _Imp_ArchiveDBSchema must be set.";

                    firstError = errMsg;
                    Log.Error(errMsg);
                    return false;
                }
            }

            // Runs only when neither the archive schema nor the area code is set. Imp_Schema is
            // moved rather than copied, so afterwards it is null and Imp_ArchiveDBSchema holds its
            // former value, which may be null.
            if (string.IsNullOrEmpty(this.Imp_ArchiveDBSchema) && string.IsNullOrEmpty(this.Imp_AreaCode))
            {
                // Support for legacy parameter file with only the _Imp_Schema set => set only _Imp_ArchiveDBSchema.
                this.Imp_ArchiveDBSchema = this.Imp_Schema;
                this.Imp_Schema = null;
            }

            // The archive ID and archive name exclude each other, and the message shows both given
            // values.
            if (!string.IsNullOrEmpty(this.Imp_ArchiveIdAsText))
            {
                if (!string.IsNullOrEmpty(this.Imp_ArchiveName))
                {
                    var errMsg = string.Format("Both {0} and {1} cannot be set at the same time.", 
                        this.Imp_ArchiveIdAsText, this.Imp_ArchiveName);

                    firstError = errMsg;
                    Log.Error(errMsg);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// After <see cref="CheckAndCorrectLoaderParameters"/> method has been called,
        /// the IsArchiveSet property returns true when multiple archives are supported (for tenants).
        /// </summary>
        public bool IsArchiveSet
        {
            // All three values set gives true, and all three empty gives false. A partial set logs
            // and throws ApplicationException, so reading this property can throw.
            get
            {
                if (!string.IsNullOrEmpty(Imp_ArchiveDBConnectionString)
                    && !string.IsNullOrEmpty(Imp_ArchiveDBPassWord)
                    && !string.IsNullOrEmpty(Imp_ArchiveDBSchema))
                {
                    return true;
                }

                if (string.IsNullOrEmpty(Imp_ArchiveDBConnectionString)
                    && string.IsNullOrEmpty(Imp_ArchiveDBPassWord)
                    && string.IsNullOrEmpty(Imp_ArchiveDBSchema))
                {
                    return false;
                }

                var errMsg = "Cannot set both _Imp_TenantId and _Imp_TenantName";

                Log.Error(errMsg);
                throw new ApplicationException("Illegal parameters: _Imp_ArchiveDBConnectionString and _Imp_ArchiveDBPassWord and _Imp_ArchiveDBSchema");
            }
        }
        
        #endregion

        #region Implemented Interfaces

        #region ICloneable

        /// <summary>
        /// MemberwiseClone copies each field. This class holds only strings, value types and
        /// nullables, so the copy shares no mutable state with the original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #endregion
    }
}
