-- Repository catalogue tables that RepositoryDB.DataAccess reads and writes on the loader's
-- import path: the repositories (AmsRepository) and their fields (AmsRepositoryField). The code names them
-- unquoted, so PostgreSQL folds the names to lower case. Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.AmsRepository (
    RepositoryID    serial PRIMARY KEY,
    RepositoryName  varchar(255) NOT NULL,
    RepositoryType  varchar(50),
    InternalID      varchar(100),
    ComponentID     varchar(30),
    TenantId        integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS nornenia.AmsRepositoryField (
    RepositoryFieldID  serial PRIMARY KEY,
    RepositoryID       integer NOT NULL,
    ColumnName         varchar(128) NOT NULL,
    IsPrimaryKey       boolean NOT NULL DEFAULT false,
    Tokenize           boolean NOT NULL DEFAULT false,
    ExcludeFromFT      boolean NOT NULL DEFAULT false,
    AclID              integer,
    ArchivingEnabled   integer,                     -- 1: imported by the loader; NULL: made in the product
    ComponentID        varchar(30)
);
CREATE UNIQUE INDEX IF NOT EXISTS amsrepositoryfield_column ON nornenia.AmsRepositoryField (RepositoryID, lower(ColumnName));
