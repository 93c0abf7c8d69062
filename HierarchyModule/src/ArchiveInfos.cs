/*
 * Keeps a fixed snapshot of archive detail records, each an archive with its units, and answers
 * two lookups built from that snapshot. GetArchive finds the archive that owns a unit id, and
 * GetDbSchemes lists the distinct database schemas. Both lookup tables are Lazy, so each is built
 * once, on its first use. Enumeration walks the snapshot in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Archive.Config.Client;
using UnitPair = AppCore.Pair<Nornenia.Archive.Config.Client.Archive, Nornenia.Archive.Config.Client.Archive.Unit>;

namespace HierarchyModule
{
    public class ArchiveInfos : IEnumerable<ArchiveInfos.Details>
    {
        public class Details
        {
            private readonly Archive archive;
            private readonly Archive.Unit[] units;

            /// <summary>
            /// Null arguments and null units are rejected here. The caller's array is stored as it
            /// is, not copied, so later changes to it show through Units.
            /// </summary>
            public Details(Archive archive, Archive.Unit[] units)
            {
                if (archive == null) throw new ArgumentNullException(nameof(archive));
                if (units == null) throw new ArgumentNullException(nameof(units));
                if (units.Any(u => u == null)) throw new ArgumentNullException(nameof(units), "at least one unit was null");
                
                this.archive = archive;
                this.units = units;
            }

            public Archive Archive => archive;
            public Archive.Unit[] Units => units;
        }

        private readonly Details[] infos;
        private readonly Lazy<Dictionary<short,Archive>> unitsById;
        private readonly Lazy<Dictionary<string,Details[]>> infosBySchemes;

        public ArchiveInfos(IEnumerable<Details> details)
        {
            // A null sequence gives an empty collection. ToArray takes the snapshot that both
            // lookups are later built from.
            infos = details?.ToArray() ?? new Details[0];
            if (infos.Any(i => i == null)) throw new ArgumentNullException(nameof(details), "one element was null");

            // Maps every unit id to its owning archive. If a unit id appears twice, within one
            // record or across records, ToDictionary throws ArgumentException on the first
            // GetArchive call.
            unitsById = new Lazy<Dictionary<short,Archive>>(
                () => infos.SelectMany(info => info.Units.Select(u => new UnitPair(info.Archive, u)))
                    .ToDictionary(u => u.Second.Id, u => u.First)
            );
            // Groups records by DBSchema, one key per distinct schema. GetDbSchemes reads only the
            // keys.
            infosBySchemes = new Lazy<Dictionary<string,Details[]>>(
                () => infos.GroupBy(info => info.Archive.DBSchema)
                    .ToDictionary(g => g.Key, g => g.ToArray())
            );
        }

        public IEnumerator<Details> GetEnumerator()
        {
            return ((IEnumerable<Details>)infos).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return infos.GetEnumerator();
        }

        public Archive GetArchive(short archiveUnitId)
        {
            Archive a;
            // An unknown unit id returns null instead of throwing.
            return (unitsById.Value.TryGetValue(archiveUnitId, out a) ? a : null);
        }

        public string[] GetDbSchemes()
        {
            return infosBySchemes.Value.Keys.ToArray();
        }
    }
}
