-- The module start of the workplace server (workplace.server.Manager.InitializeServer, ModulesManagerLoader):
-- wpcommon.IPVersion.VerifyDBVersion compares the newest 'DB' row of VERSION with the version the libraries are
-- built for (wpcommon.DBVersion.Version "2019.3.0.002" = 2019, 3, 0, 2); IPVersion.WriteVersion adds rows.
-- The group module (workplace.groupmodule.server.Manager.modules4user) reads a user's groups from
-- NORNENIA_USERGROUPREF (the user module writes it). Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.version (
    major          integer      NOT NULL,
    minor          integer      NOT NULL,
    build          integer      NOT NULL,
    revision       integer      NOT NULL,
    "timestamp"    timestamp    NOT NULL DEFAULT now(),
    versioncomment varchar(255),
    versiontype    varchar(10)  NOT NULL
);

INSERT INTO nornenia.version (major, minor, build, revision, "timestamp", versioncomment, versiontype)
SELECT 2019, 3, 0, 2, TIMESTAMP '2019-01-01 00:00:00', 'schema/310_modulestart.sql', 'DB'
WHERE NOT EXISTS (SELECT 1 FROM nornenia.version WHERE versiontype = 'DB');

-- NORNENIA_USERGROUPREF itself is made in 285_adsync.sql, with the AD sync's other tables.
CREATE INDEX IF NOT EXISTS nornenia_usergroupref_user ON nornenia.nornenia_usergroupref (user_id);

-- The hierarchy module's start (DataAccess.GetRepositoryEntries) first reads the custom columns of the
-- repository tables: the columns of each common table (DocumentColumn) that are neither in its link table nor in
-- its permission table (TableDef holds the columns of each table); CommonTables.ci_state 3 = deleted.
CREATE TABLE IF NOT EXISTS nornenia.commontables (
    tableid           integer NOT NULL PRIMARY KEY,
    linkidtable       integer,
    permissiontableid integer,
    ci_state          integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS nornenia.documentcolumn (
    tableid    integer      NOT NULL,
    columnname varchar(128) NOT NULL,
    PRIMARY KEY (tableid, columnname)
);

CREATE TABLE IF NOT EXISTS nornenia.tabledef (
    tableid    integer      NOT NULL,
    columnname varchar(128) NOT NULL,
    PRIMARY KEY (tableid, columnname)
);
