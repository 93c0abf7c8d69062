/*
 * Finds a document by descriptor values from the query string instead of by EID. The constructor
 * treats every query key that is not a known viewer parameter as a descriptor. It then resolves
 * the archive and unit names, falling back to defaults, and throws MissingDescriptorException when
 * no descriptors remain. Retrieve runs the descriptor search once and records the found EID.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Nornenia.Archive;
using Nornenia.Archive.Viewer.ViewContexts;

namespace App.Common
{
    internal class DescriptorViewContext : ViewContext
    {

        public string archiveName, archiveUnitName;
        public List<DescValue> descValues;

        public DescriptorViewContext(HttpRequest request, INorneniaArchive paa)
            : base(request)
        {
            descValues = new List<DescValue>();
            // Each key is read back through request[key], which checks QueryString first. For
            // example, ?Name=Smith&SessionID=1 gives one DescValue, Name=Smith.
            foreach (string key in request.QueryString.AllKeys)
            {
                if (key == "NorneniaC-ObjectID") continue;
                if (key == "NorneniaC-TableID") continue;
                if (key == "ArchiveNames") continue;
                if (key == "UnitIDs") continue;
                if (key == "NorneniaC-ObjectVersionNum") continue;
                if (key == "NorneniaC-CollectionID") continue;
                if (key == "TitlebarDescField") continue;
                if (key == "SessionID") continue;
                if (key == "Version") continue;
                if (key == "SelConId") continue;
                if (key == "MatchConIds") continue;
                // A query part without '=' appears under a null key, so it is skipped.
                if (key == null) continue;

                descValues.Add(new DescValue(key, request[key]));
            }

            if (descValues.Count > 0)
            {
                this.GetRequestValue("ArchiveNames", out archiveName);
                this.GetRequestValue("UnitIDs", out archiveUnitName);
                // The unit falls back from UnitIDs to NorneniaC-TableID and then to the configured
                // system unit. A missing string parameter reads as null, because
                // Convert.ChangeType returns null for a null value.
                if (archiveUnitName == null)
                    this.GetRequestValue("NorneniaC-TableID", out archiveUnitName);
                if (archiveName == null)
                    archiveName = paa.GetArchiveName(paa.DefaultArchive);
                if (archiveUnitName == null)
                    archiveUnitName = wpcommon.ConfigurationFileManager.SystemArchiveUnit;
                if (archiveName == null)
                    ThrowMissingSetting("ArchiveNames");
                if (archiveUnitName == null)
                    ThrowMissingSetting("UnitIDs");
            }
            else
            { // no search attributes given 
                throw new MissingDescriptorException();
            }
        }

        public override void Retrieve(INorneniaArchive paa)
        {
            // The base constructor leaves eid null, so the first call searches by descriptors.
            // Later calls re-fetch through the base by the stored EID, honouring Version.
            if (eid != null) 
                base.Retrieve(paa);
            else
            {
                short archive, unitID;
                paa.GetArchiveAndUnitID(archiveName, archiveUnitName, out archive, out unitID);
                document = paa.RetrieveByDesc(archive, unitID, descValues.ToArray());
                eid = document.Eid;
            }
        }
    }

    internal class MissingDescriptorException : Exception
    {
    }
}
